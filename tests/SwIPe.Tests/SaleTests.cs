/*
 * Runs whole sales through the signed-in Terminal window on the UI thread. Each test signs in,
 * then makes a swipe by writing card text to the file named in SWIPE_STANDIN_CARD. It types the
 * amount through the terminal's private keypad method, confirms the order window, and reads
 * received.log for what reached the gateway. The static helpers here are also used by
 * SybenoSaleTests and SwipeListenerTests. Windows Forms timers answer the windows that open during
 * a sale, while Pump keeps messages flowing until a condition holds or a time limit passes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    /// <summary>
    /// The "gateway" collection hands each test the shared GatewayStandIn and keeps these classes
    /// from running in parallel under xUnit, which matters because they change process-wide
    /// environment variables and static settings.
    /// </summary>
    [Collection("gateway")]
    public class SaleTests : IDisposable
    {
        /// <summary>
        /// Card text with two tracks; other tests replace the name in it or append extra lines to
        /// it.
        /// </summary>
        internal const string GoodCard = "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30121010000000000000?\n";
        private readonly GatewayStandIn gateway;
        /// <summary>
        /// A new file name for each test instance, so one test's swipe is never left for the next.
        /// </summary>
        private readonly string card = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".card");
        private readonly TestRegistry settings = new TestRegistry();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with the plain-reader
        /// listing and its own card file; Dispose clears both again and drops the test registry.
        /// </summary>
        public SaleTests(GatewayStandIn gateway)
        {
            this.gateway = gateway;
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "0801:0002");
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", card);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", null);
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", null);
            File.Delete(card);
            settings.Dispose();
        }

        [Fact]
        public void SwipedSaleIsApprovedByTheGateway()
        {
            using (Authenticate authenticate = SignInTests.SignedIn("merchant"))
            {
                Terminal terminal = authenticate.FormSwipe;
                Assert.Equal("Swipe Card", Lcd(terminal));
                SwipeAndCharge(terminal, "12.5", orderInfo => { });

                // The Terminal stores the gateway's transaction id in the settings, and the log
                // must show that same id in the gateway's reply.
                string transactionId = Options.ReadKey("last_transaction_id");
                Assert.False(string.IsNullOrEmpty(transactionId));
                string log = File.ReadAllText(Path.Combine(gateway.Folder, "received.log"));
                Assert.Contains("\"amount\":\"12.50\"", log);
                Assert.Contains("\"track_2\":\";4111111111111111=30121010000000000000?\"", log);
                Assert.Contains("transactionid=" + transactionId + "\\u0026response_code=100", log);
                terminal.Dispose();
            }
        }

        [Fact]
        public void AddCustomerPutsTheSwipedCardInTheVault()
        {
            using (Authenticate authenticate = SignInTests.SignedIn("merchant", "Add Customer"))
            {
                Terminal terminal = authenticate.FormSwipe;
                string log = Path.Combine(gateway.Folder, "received.log");
                ConfirmOrderInfo(orderInfo => { }, () =>
                {
                    File.WriteAllText(card, GoodCard.Replace("DOE/JOHN", "ROE/JANE"));
                    Pump(() => File.ReadAllText(log).Contains("Customer\\u002BAdded"));
                });
                Assert.Contains("\"customer_vault\":\"add_customer\",\"track_1\":\"%B4111111111111111^ROE/JANE", File.ReadAllText(log));
                Assert.Contains("Customer\\u002BAdded", File.ReadAllText(log));
                terminal.Dispose();
            }
        }

        [Fact]
        public void ProtectedAccountRefusesThePlainReader()
        {
            using (Authenticate authenticate = SignInTests.SignedIn("protected"))
            {
                Terminal terminal = authenticate.FormSwipe;
                Assert.Equal("Invalid Device", Lcd(terminal));
                File.WriteAllText(card, GoodCard);
                // Pump returns false after 3 seconds, and that is the expected outcome: the swipe
                // must never reach the amount prompt.
                Assert.False(Pump(() => Lcd(terminal) == "Enter Amount", TimeSpan.FromSeconds(3)));
                terminal.Dispose();
            }
        }

        [Fact]
        public void PluggingTheReaderInAndOutChangesTheStatusShown()
        {
            // An empty listing means no reader at sign-in; changing the listing later, while Pump
            // runs the message loop, must flip the status both ways.
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "");
            using (Authenticate authenticate = SignInTests.SignedIn("merchant"))
            {
                Terminal terminal = authenticate.FormSwipe;
                Assert.Equal("Reader Not Found", Lcd(terminal));
                Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "0801:0002");
                Assert.True(Pump(() => Lcd(terminal) == "Swipe Card"));
                Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "");
                Assert.True(Pump(() => Lcd(terminal) == "Reader Not Found"));
                terminal.Dispose();
            }
        }

        [Fact]
        public void OrderInfoAndMerchantDefinedFieldsGoWithTheSale()
        {
            using (Authenticate authenticate = SignInTests.SignedIn("merchant"))
            {
                // Written after sign-in, these turn on the order-info and merchant-defined fields
                // in the order window for this sale.
                Options.WriteKey("check_order_info", CheckState.Checked);
                Options.WriteKey("check_mdf", CheckState.Checked);
                SwipeAndCharge(authenticate.FormSwipe, "3", orderInfo =>
                {
                    StartTests.Field<TextBox>(orderInfo, "textBoxOrderId").Text = "A-17";
                    orderInfo.Controls.Find("merchant_defined_field_1", true)[0].Text = "Sales";
                    ((CheckBox)orderInfo.Controls.Find("merchant_defined_field_2", true)[0]).Checked = true;
                    ((ComboBox)orderInfo.Controls.Find("merchant_defined_field_3", true)[0]).SelectedItem = "South";
                    //  A tax amount the check refuses keeps the window open for the correction
                    TextBox tax = StartTests.Field<TextBox>(orderInfo, "textBoxTaxAmount");
                    tax.Text = "1,25";
                    // The refused amount raises a message box; closing it must leave the order
                    // window open. After fill returns, ConfirmOrderInfo clicks OK again with the
                    // corrected value.
                    ClosingMessageBoxes(() => StartTests.Field<Button>(orderInfo, "buttonOK").PerformClick());
                    Assert.Contains(orderInfo, Application.OpenForms.Cast<Form>());
                    tax.Text = "1.25";
                });
                string log = File.ReadAllText(Path.Combine(gateway.Folder, "received.log"));
                Assert.Contains("\"amount\":\"3.00\"", log);
                Assert.Contains("\"order_id\":\"A-17\"", log);
                Assert.Contains("\"tax\":\"1.25\"", log);
                // A ticked checkbox field is posted as "on".
                Assert.Contains("\"merchant_defined_field_1\":\"Sales\",\"merchant_defined_field_2\":\"on\",\"merchant_defined_field_3\":\"South\"", log);
                authenticate.FormSwipe.Dispose();
            }
        }

        private void SwipeAndCharge(Terminal terminal, string amount, Action<OrderInfo> fill)
        {
            File.WriteAllText(card, GoodCard);
            Assert.True(Pump(() => Lcd(terminal) == "Enter Amount"));
            Charge(terminal, amount, fill);
        }

        //  Types the amount on the keypad, charges it and confirms the order window
        internal static void Charge(Terminal terminal, string amount, Action<OrderInfo> fill)
        {
            // Each character goes through the private TypeAmount as one key press, so "12.5"
            // becomes four presses and the gateway receives 12.50.
            foreach (char key in amount)
            {
                terminal.GetType().GetMethod("TypeAmount", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(terminal, new object[] { key });
            }
            ConfirmOrderInfo(fill, () => StartTests.Field<Button>(terminal, "buttonCharge").PerformClick());
        }

        internal static void ConfirmOrderInfo(Action<OrderInfo> fill, Action action)
        {
            // Runs action while this 100 ms timer looks for a visible OrderInfo window, lets fill
            // change it and clicks its OK. The ticks only run while something processes messages,
            // such as a modal window opened by action or Pump. The timer is disposed once action
            // returns.
            System.Windows.Forms.Timer confirm = new System.Windows.Forms.Timer { Interval = 100 };
            confirm.Tick += (s, e) =>
            {
                // Stopping inside the tick keeps a nested message loop in fill or in the OK click,
                // such as a message box, from running this tick again on the same window; the
                // restart then catches any later window.
                confirm.Stop();
                OrderInfo orderInfo = Application.OpenForms.OfType<OrderInfo>().FirstOrDefault(f => f.Visible);
                if (orderInfo != null)
                {
                    fill(orderInfo);
                    StartTests.Field<Button>(orderInfo, "buttonOK").PerformClick();
                }
                confirm.Start();
            };
            confirm.Start();
            action();
            confirm.Dispose();
        }

        //  Runs the action, closing each message box it shows
        internal static void ClosingMessageBoxes(Action action)
        {
            System.Windows.Forms.Timer dismiss = new System.Windows.Forms.Timer { Interval = 100 };
            // Message boxes are matched by type name. ToList copies the open forms first, because
            // closing one during the enumeration would change Application.OpenForms.
            dismiss.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList().ForEach(f => f.Close());
            dismiss.Start();
            action();
            dismiss.Dispose();
        }

        internal static string Lcd(Terminal terminal)
        {
            // Reads the text of the terminal's private status label.
            return StartTests.Field<Label>(terminal, "labelLCD").Text;
        }

        internal static bool Pump(Func<bool> done, TimeSpan? longest = null)
        {
            Stopwatch waited = Stopwatch.StartNew();
            // Processes pending UI messages every 20 ms until done holds or the limit passes,
            // which is 20 seconds unless given.
            while (!done() && waited.Elapsed < (longest ?? TimeSpan.FromSeconds(20)))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Returns done's final value instead of throwing, so each caller decides whether a
            // timeout is a failure.
            return done();
        }
    }
}
