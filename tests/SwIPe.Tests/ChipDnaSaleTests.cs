/*
 * Drives sales end to end through the signed-in Terminal window with a ChipDNA terminal listed as
 * plugged in, while the gateway process from GatewayStandIn records each post in received.log. The
 * constructor sets the environment variables for the device list and the card file, deletes the
 * device configuration so it is rebuilt from the template, and clears DevicePhysicalConnections'
 * handlers. Dispose stops the device server and undoes those settings. Tests wait on the LCD text,
 * charge, then check the log, the settings or the server process. The last test calls the private
 * finished-transaction handler directly to check how results are mapped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Creditcall.ChipDna;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    /// <summary>
    /// Sales on a ChipDNA terminal (a Lane 3000) through ChipDnaOmniDevice and ChipDnaTransactionFlow,
    /// the server and its terminal played by the SwIPeDeviceServer stand-in.
    /// </summary>
    [Collection("gateway")]
    public class ChipDnaSaleTests : IDisposable
    {
        private readonly GatewayStandIn gateway;
        /// <summary>
        /// Unique per test instance; passed on through SWIPE_STANDIN_CARD and written by each test
        /// that needs a particular card before it charges.
        /// </summary>
        private readonly string card = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".card");
        private readonly TestRegistry settings = new TestRegistry();

        public ChipDnaSaleTests(GatewayStandIn gateway)
        {
            this.gateway = gateway;
            // One device in the USBClass format, VID:PID in hex, with no serial port.
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "0B00:0084");
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", card);
            //  The terminal set up from the template (id 999999999) until the server corrects its id
            File.Delete(ChipDnaDirectory.GetPathToChipDnaFile("SwIPeDevice.config.xml"));
            foreach (string change in new[] { "DevicePhysicallyConnected", "DevicePhysicallyDisconnected" })
            {
                // DevicePhysicalConnections is a single shared instance; nulling its private event
                // fields drops handlers left by earlier tests' windows, which would otherwise
                // still run on each attach or removal.
                typeof(DevicePhysicalConnections).GetField(change, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(DevicePhysicalConnections.Instance, null);
            }
        }

        public void Dispose()
        {
            // Stops the device server started during sign-in, so the next test starts its own.
            ChipDnaServerProcess.TerminateChipDnaServer();
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", null);
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", null);
            File.Delete(card);
            settings.Dispose();
        }

        [Fact]
        public void SaleOnACorrectedTerminalIsApprovedWithTheSignatureAndOrderPostedAndUnpluggingStopsTheServer()
        {
            // Two track lines followed by cvm=signature; the signature_image check below depends
            // on the signature being collected.
            File.WriteAllText(card, "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30122010000000000000?\ncvm=signature\n");
            using (Authenticate authenticate = SignInTests.SignedIn("merchant"))
            {
                Terminal window = authenticate.FormSwipe;
                // Pumps the message loop until the LCD reads Enter Amount, allowing up to a minute
                // for the server to start and the terminal to connect.
                Assert.True(SaleTests.Pump(() => SaleTests.Lcd(window) == "Enter Amount", TimeSpan.FromSeconds(60)));
                // Makes the sale open the order information dialog, which Charge's callback fills
                // in.
                Options.WriteKey("check_order_info", CheckState.Checked);
                // The configuration must already hold the corrected id, not the template's, before
                // the sale starts.
                Assert.Contains("<Id>184549508</Id>", File.ReadAllText(ChipDnaDirectory.GetPathToChipDnaFile("SwIPeDevice.config.xml")));
                SaleTests.Charge(window, "7.25", orderInfo => StartTests.Field<TextBox>(orderInfo, "textBoxOrderDesc").Text = "Two mugs");
                string log = Path.Combine(gateway.Folder, "received.log");
                // Done once two update posts carry the stored last transaction id; only then are
                // all posts of this sale in the log.
                Assert.True(SaleTests.Pump(() => File.ReadAllLines(log).Count(l => l.Contains("\"type\":\"update\"") && l.Contains("\"transaction_id\":\"" + Options.ReadKey("last_transaction_id") + "\"")) == 2));

                string[] posted = File.ReadAllLines(log);
                Assert.Contains(posted, l => l.Contains("\"type\":\"sale\",\"amount\":\"7.25\""));
                Assert.Contains(posted, l => l.Contains("\"order_description\":\"Two mugs\""));
                // Base64-encoded PNG data starts with iVBOR, so the signature is posted as an
                // image.
                Assert.Contains(posted, l => l.Contains("\"signature_image\":\"iVBOR"));

                //  Unplugged, the terminal's server is stopped after the removal delay
                Assert.True(ChipDnaServerProcess.IsRunning);
                // An empty list makes the USBClass timer, polling every 500 ms, report a removal.
                Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "");
                Assert.True(SaleTests.Pump(() => !ChipDnaServerProcess.IsRunning));
                window.Dispose();
            }
        }

        [Fact]
        public void ServerOutlivesAQuickReplugAndOnceItHasEndedItStopsCleanlyAndASaleThatCannotStartIsGivenUp()
        {
            using (Authenticate authenticate = SignInTests.SignedIn("merchant"))
            {
                Terminal window = authenticate.FormSwipe;
                Assert.True(SaleTests.Pump(() => SaleTests.Lcd(window) == "Enter Amount", TimeSpan.FromSeconds(60)));
                // Keeps the Process held in ChipDnaServerProcess's private static field, so the
                // check later concerns this very process and not a restarted one.
                Process started = (Process)typeof(ChipDnaServerProcess).GetField("chipDnaServerProcess", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "");
                // A predicate that is never true makes Pump just run the message loop for the
                // whole time, so the 500 ms device polls fire; 0.8 s takes in at least one of
                // them, so the removal is seen before the device returns.
                SaleTests.Pump(() => false, TimeSpan.FromSeconds(0.8));
                Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "0B00:0084");
                SaleTests.Pump(() => false, TimeSpan.FromSeconds(3));
                // Three seconds after the replug, the server started before the unplug must still
                // be running.
                Assert.False(started.HasExited);

                //  The server ends by itself; stopping it afterwards still succeeds
                foreach (Process server in Process.GetProcessesByName("SwIPeDeviceServer"))
                {
                    // Kills every process with the server's name, so from the program's side the
                    // server has ended without being asked.
                    server.Kill();
                }
                Assert.True(started.WaitForExit(10000));
                // Runs after the process has already exited and must return without throwing.
                ChipDnaServerProcess.TerminateChipDnaServer();
                //  The sale goes unanswered (a minute) and the Terminal leaves "Processing....."
                SaleTests.Charge(window, "3", orderInfo => { });
                Assert.NotEqual("Processing.....", SaleTests.Lcd(window));
                window.Dispose();
            }
        }

        [Fact]
        public void CardKeyedInOnTheTerminalIsSentAsKeyed()
        {
            // SaleTests.GoodCard with a cvv line added, sent when the card is keyed in.
            File.WriteAllText(card, SaleTests.GoodCard + "cvv=123\n");
            using (Authenticate authenticate = SignInTests.SignedIn("merchant"))
            {
                Terminal window = authenticate.FormSwipe;
                Assert.True(SaleTests.Pump(() => SaleTests.Lcd(window) == "Enter Amount", TimeSpan.FromSeconds(60)));
                // Key-in mode: the gateway receives ccnumber, ccexp and cvv instead of track data.
                StartTests.Field<CheckBox>(window, "checkBoxKeyIn").Checked = true;
                SaleTests.Charge(window, "3", orderInfo => { });
                // A stored transaction id shows the sale has come back from the gateway, so the
                // log can be read.
                Assert.True(SaleTests.Pump(() => !string.IsNullOrEmpty(Options.ReadKey("last_transaction_id"))));
                Assert.Contains("\"ccnumber\":\"4111111111111111\",\"ccexp\":\"1230\",\"cvv\":\"123\"", File.ReadAllText(Path.Combine(gateway.Folder, "received.log")));
                window.Dispose();
            }
        }

        [Fact]
        public void KeyInIsNotOfferedOnATerminalThatCannotKeyCardsAndTheSaleGoesWithTheCardRead()
        {
            // A different VID:PID, a terminal for which key-in is turned off, as the next
            // assertions show.
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "11CA:0201");
            File.WriteAllText(card, SaleTests.GoodCard + "cvv=123\n");
            using (Authenticate authenticate = SignInTests.SignedIn("merchant"))
            {
                Terminal window = authenticate.FormSwipe;
                Assert.True(SaleTests.Pump(() => SaleTests.Lcd(window) == "Enter Amount", TimeSpan.FromSeconds(60)));
                CheckBox keyIn = StartTests.Field<CheckBox>(window, "checkBoxKeyIn");
                Assert.False(keyIn.Enabled);
                // Setting Checked directly on the disabled box does not stick, so code cannot
                // switch key-in on here.
                keyIn.Checked = true;
                Assert.False(keyIn.Checked);
                SaleTests.Charge(window, "13.40", orderInfo => { });
                string log = Path.Combine(gateway.Folder, "received.log");
                Assert.True(SaleTests.Pump(() => File.ReadAllLines(log).Any(l => l.Contains("\"amount\":\"13.40\""))));
                // Single also requires exactly one post with this amount; it must carry track_2
                // and no card number.
                string sale = File.ReadAllLines(log).Single(l => l.Contains("\"amount\":\"13.40\""));
                Assert.Contains("\"track_2\":", sale);
                Assert.DoesNotContain("ccnumber", sale);
                window.Dispose();
            }
        }

        [Fact]
        public void FinishedTransactionsMapToTheResultTheFlowShows()
        {
            // The device is tied to no running server; the test only calls its handler directly.
            ChipDnaOmniDevice device = new ChipDnaOmniDevice(new ClientHelper("SWIPE", "localhost", 1, "", "key"), new DeviceManager(new Form()), PhysicalDeviceType.SybenoLane3000);
            List<ChipDnaTransactionCompleteEventArgs> completed = new List<ChipDnaTransactionCompleteEventArgs>();
            bool rejected = false;
            device.TransactionCompleted += (s, e) => completed.Add(e);
            device.CredentialsRejected += (s, e) => rejected = true;
            // The private handler is invoked by reflection with a null sender, standing in for the
            // client library's finished event.
            MethodInfo finished = typeof(ChipDnaOmniDevice).GetMethod("ChipDnaClientLib_TransactionFinishedEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            // Each call clears earlier results, builds parameters from one key and value plus a
            // fixed TRANSACTION_ID, runs the handler and returns the results of the
            // TransactionCompleted events it raised.
            Func<string, string, TransactionResultCode[]> finish = (key, value) =>
            {
                completed.Clear();
                EventParameters parameters = new EventParameters();
                parameters.Add(key, value);
                parameters.Add("TRANSACTION_ID", "10000001");
                finished.Invoke(device, new object[] { null, parameters });
                return completed.Select(c => c.Result).ToArray();
            };

            Assert.Equal(new[] { TransactionResultCode.Terminated }, finish("ERRORS", "OperationCancelled"));
            Assert.Equal(new[] { TransactionResultCode.TmsUpdateNeeded }, finish("ERRORS", "InvalidTerminalInitialization"));
            // A comma list in ERRORS gives one completed event per error, in the same order.
            Assert.Equal(new[] { TransactionResultCode.AmountRejected, TransactionResultCode.ChipCardUnexpectedlyRemoved }, finish("ERRORS", "CustomerRejectedAmount,CardRemoved"));
            // An error name with no mapping falls back to Error.
            Assert.Equal(new[] { TransactionResultCode.Error }, finish("ERRORS", "NoSuchError"));
            // RetryFailedRequest as the result maps to Declined, with "Retry" as the error
            // message.
            Assert.Equal(new[] { TransactionResultCode.Declined }, finish("TRANSACTION_RESULT", "RetryFailedRequest"));
            Assert.Equal("Retry", completed[0].ErrorMessage);
            // Approved results carry the TRANSACTION_ID parameter as the gateway transaction id.
            Assert.Equal(new[] { TransactionResultCode.Approved }, finish("TRANSACTION_RESULT", "APPROVED"));
            Assert.Equal("10000001", completed[0].GatewayTransactionId);
            Assert.Equal(new[] { TransactionResultCode.Error }, finish("TRANSACTION_RESULT", "Pending"));
            Assert.False(rejected);
            // Only this error among those tried also raises CredentialsRejected and leaves the
            // device unavailable.
            Assert.Equal(new[] { TransactionResultCode.CredentialsRejected }, finish("ERRORS", "MerchantVerificationFailed"));
            Assert.True(rejected);
            Assert.False(device.IsAvailable);

            //  A device set up with no terminal type keys no cards
            Assert.False(new ChipDnaOmniDevice(new ClientHelper("SWIPE", "localhost", 1, "", "key"), new DeviceManager(new Form()), null).IsCardKeyInSupported());
        }
    }
}
