using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    [Collection("gateway")]
    public class SaleTests
    {
        private readonly GatewayStandIn gateway;

        public SaleTests(GatewayStandIn gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void SwipedSaleIsApprovedByTheGateway()
        {
            string card = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".card");
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "0801:0002");
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", card);
            try
            {
                using (new TestRegistry())
                using (Authenticate authenticate = SignInTests.SignedIn("merchant"))
                {
                    Terminal terminal = authenticate.FormSwipe;
                    File.WriteAllText(card, "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30121010000000000000?\n");
                    Assert.True(Pump(() => Lcd(terminal) == "Enter Amount"));

                    foreach (char key in "12.5")
                    {
                        terminal.GetType().GetMethod("TypeAmount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(terminal, new object[] { key });
                    }
                    System.Windows.Forms.Timer confirm = new System.Windows.Forms.Timer { Interval = 100 };
                    confirm.Tick += (s, e) =>
                    {
                        OrderInfo orderInfo = Application.OpenForms.OfType<OrderInfo>().FirstOrDefault(f => f.Visible);
                        if (orderInfo != null)
                        {
                            StartTests.Field<Button>(orderInfo, "buttonOK").PerformClick();
                        }
                    };
                    confirm.Start();
                    StartTests.Field<Button>(terminal, "buttonCharge").PerformClick();
                    confirm.Dispose();

                    string transactionId = Options.ReadKey("last_transaction_id");
                    Assert.False(string.IsNullOrEmpty(transactionId));
                    string log = File.ReadAllText(Path.Combine(gateway.Folder, "received.log"));
                    Assert.Contains("\"amount\":\"12.50\"", log);
                    Assert.Contains("\"track_2\":\";4111111111111111=30121010000000000000?\"", log);
                    Assert.Contains("transactionid=" + transactionId + "\\u0026response_code=100", log);
                    terminal.Dispose();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", null);
                Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", null);
                File.Delete(card);
            }
        }

        internal static string Lcd(Terminal terminal)
        {
            return StartTests.Field<Label>(terminal, "labelLCD").Text;
        }

        internal static bool Pump(Func<bool> done)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!done() && waited.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }
    }
}
