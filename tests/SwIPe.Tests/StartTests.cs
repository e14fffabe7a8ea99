/*
 * Covers program start. It checks the single-instance guard, and a first run with no stored
 * settings, where showing the sign-in window first opens the options window and its OK stores a
 * default for each required setting. Field, which reads a private field of a form, is shared with
 * the other test classes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    public class StartTests
    {
        [Fact]
        public void SecondInstanceIsRefusedWhileTheFirstHoldsTheMutex()
        {
            Assert.True(SingleInstance.Start());
            try
            {
                // Starts as true, so the assertion passes only if the second Start really returns
                // false.
                bool secondStarted = true;
                // The second attempt runs on a thread of its own, because the thread that already
                // holds a mutex would be granted it again.
                Thread second = new Thread(() => secondStarted = SingleInstance.Start());
                second.Start();
                second.Join();
                Assert.False(secondStarted);
            }
            finally
            {
                // Released even when an assertion fails, so later tests can start an instance.
                SingleInstance.Stop();
            }
        }

        [Fact]
        public void FirstRunAsksForTheSettingsAndOkWritesEveryRequiredOne()
        {
            using (new TestRegistry())
            {
                int optionsShown = 0;
                // Answers the options window while Show is waiting on it, counting each time it
                // appears.
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 };
                answer.Tick += (s, e) =>
                {
                    Options options = Application.OpenForms.OfType<Options>().FirstOrDefault();
                    if (options != null && options.Visible)
                    {
                        optionsShown++;
                        Field<TextBox>(options, "textBoxUsername").Text = "merchant";
                        Field<Button>(options, "buttonOk").PerformClick();
                    }
                };
                answer.Start();

                using (Authenticate authenticate = new Authenticate())
                {
                    authenticate.Show();
                    answer.Stop();
                    Assert.Equal("merchant", authenticate.userName);
                }

                // The options window must appear exactly once, and its OK must have written the
                // defaults checked below.
                Assert.Equal(1, optionsShown);
                Assert.Equal("merchant", Options.ReadKey("user_name"));
                Assert.Equal("1", Options.ReadKey("number_of_receipts"));
                Assert.Equal("Sale", Options.ReadKey("type_of_trans"));
                Assert.Equal("Unchecked", Options.ReadKey("check_ESign"));
                Assert.Equal("Unchecked", Options.ReadKey("check_mdf"));
                Assert.Equal("Unchecked", Options.ReadKey("check_order_info"));
                Assert.Equal("False", Options.ReadKey("require_level_2_fields"));
                Assert.Equal("False", Options.ReadKey("check_accept_emv"));
                Assert.False(string.IsNullOrEmpty(Options.ReadKey("nickname")));
            }
        }

        internal static T Field<T>(object form, string name)
        {
            // Reads a private instance field by name on the object's runtime type. Private fields
            // declared on a base class aren't found this way, and an unknown name ends in a
            // NullReferenceException.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }
    }
}
