/*
 * Runs sales and device checks for Sybeno terminals. The SWIPE_STANDIN_DEVICES listing pairs a
 * terminal with a COM port, and the tests also write that port into a serial-port key under the
 * test registry. ChipSale and the keyed-in test sign in, wait for the terminal to leave and come
 * back, then charge and watch received.log for the post that settles the sale. Two tests build
 * DeviceSybenoIpp320 and DeviceSybenoIsc250 objects directly and reach private members by
 * reflection, to check connection detection and the order of approvals. The constructor and
 * Dispose swap the registry root and port path and disconnect RBA_API around each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    /// <summary>
    /// Sales on Sybeno terminals through DeviceSybenoIpp320 / DeviceSybenoIsc250 and 005, the
    /// terminal played by the RBA_SDK stand-in; each test's terminal starts with the old profile.
    /// </summary>
    [Collection("gateway")]
    public class SybenoSaleTests : IDisposable
    {
        private const string ChipCard = "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30122010000000000000?\nentry=chip\n";
        private readonly GatewayStandIn gateway;
        private readonly string card = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".card");
        private readonly TestRegistry settings = new TestRegistry();

        public SybenoSaleTests(GatewayStandIn gateway)
        {
            this.gateway = gateway;
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", card);
            // During these tests, settings and the serial-port listing are read under the current
            // user's key; Dispose puts back the machine key and the standard SERIALCOMM path.
            Options.LocalRegistryKey = Registry.CurrentUser;
            Options.PathToComPorts = Options.subKey + "\\SERIALCOMM";
            // Starts from a disconnected RBA_API, so a connection left by another test doesn't
            // carry over.
            RBA_SDK.RBA_API.Disconnect();
            //  Only this test's Terminal hears the terminal come and go, as in a program of its own
            foreach (string change in new[] { "DevicePhysicallyConnected", "DevicePhysicallyDisconnected" })
            {
                typeof(DevicePhysicalConnections).GetField(change, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(DevicePhysicalConnections.Instance, null);
            }
        }

        public void Dispose()
        {
            RBA_SDK.RBA_API.Disconnect();
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", null);
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", null);
            File.Delete(card);
            Options.LocalRegistryKey = Registry.LocalMachine;
            Options.PathToComPorts = @"HARDWARE\DEVICEMAP\SERIALCOMM";
            settings.Dispose();
        }

        [Fact]
        public void ChipSaleOnTheIpp320IsApprovedOnceTheChipConfirmsTheGatewaysAnswer()
        {
            // The update posted once the chip confirms must carry the chip's authorization data.
            string update = ChipSale("0B00:0060=COM9", ChipCard, "\"type\":\"update\"");
            Assert.Contains("\"emv_auth_request_data\":\"8A:3030;9F27:40;", update);
        }

        [Fact]
        public void ChipRejectingAnApprovedSaleHasTheSaleVoided()
        {
            // A second-stage decline from the chip must turn the approved sale into a void with
            // the reason icc_rejected.
            ChipSale("0B00:0060=COM7", ChipCard + "second_stage=decline\n", "\"type\":\"void\",\"void_reason\":\"icc_rejected\"");
        }

        [Fact]
        public void SignatureTakenOnTheIsc250GoesWithTheUpdate()
        {
            string update = ChipSale("0B00:0062=COM8", ChipCard + "cvm=signature\n", "\"type\":\"update\"");
            Assert.Contains("\"signature_image\":\"iVBOR", update);
        }

        [Fact]
        public void CardKeyedInOnTheIpp320IsSentAsKeyed()
        {
            using (Authenticate authenticate = SignedInOnceTheTerminalIsBack("0B00:0060=COM6"))
            {
                Terminal window = authenticate.FormSwipe;
                StartTests.Field<CheckBox>(window, "checkBoxKeyIn").Checked = true;
                Assert.True(SaleTests.Pump(() => SaleTests.Lcd(window) == "Key In Card"));
                File.WriteAllText(card, SaleTests.GoodCard + "cvv=123\n");
                Assert.True(SaleTests.Pump(() => SaleTests.Lcd(window) == "Enter Amount"));
                SaleTests.Charge(window, "4", orderInfo => { });
                // Waits for the sale to store its transaction id before looking in the log for the
                // keyed post.
                Assert.True(SaleTests.Pump(() => !string.IsNullOrEmpty(Options.ReadKey("last_transaction_id"))));
                Assert.Contains(File.ReadAllLines(Log), l => l.Contains("\"amount\":\"4.00\"") && l.Contains("\"txtEntryMode\":\"keyed\""));
                //  Unticked, the terminal (which keeps its configuration) swipes again
                StartTests.Field<CheckBox>(window, "checkBoxKeyIn").Checked = false;
                // Checked without Pump, so the status must change as soon as the box is unticked.
                Assert.Equal("Swipe Card", SaleTests.Lcd(window));
                // Disconnects the device manager before disposing, so the terminal connection
                // doesn't outlive the window.
                StartTests.Field<DeviceManager>(window, "deviceManager").Disconnect();
                window.Dispose();
            }
        }

        [Fact]
        public void TerminalWhosePortWasNotYetListedConnectsOncePluggedInAgain()
        {
            // A DeviceManager on a bare Form is enough to receive the connection event.
            DeviceSybenoIpp320 device = new DeviceSybenoIpp320 { deviceManager = new DeviceManager(new Form()) };
            bool connected = false;
            device.deviceManager.SybenoConnectionCompleted += (s, e) => connected = e.IsConnected;
            //  As for a merchant whose gateway takes chip cards, so the terminal keeps its chip reader on
            typeof(DeviceSybenoIpp320).GetField("emvSupported", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
            DeviceSybeno.IsDeviceDetectionEnabled = true;
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "0B00:0060=COM4");
            // Two calls in a row must both see the terminal, and an empty listing must report it
            // gone.
            Assert.True(device.IsDeviceConnected());
            Assert.True(device.IsDeviceConnected());
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "");
            Assert.False(device.IsDeviceConnected());

            // Only now is the port written to the registry under
            // DeviceNameInRegistryWithSybenoDrivers. Listing the terminal again must then report
            // it connected and lead to a completed connection within 30 seconds.
            Registry.CurrentUser.CreateSubKey(Options.PathToComPorts).SetValue(DeviceSybeno.DeviceNameInRegistryWithSybenoDrivers, "COM4");
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "0B00:0060=COM4");
            Assert.True(device.IsDeviceConnected());
            Assert.True(SaleTests.Pump(() => connected, TimeSpan.FromSeconds(30)));
            device.disconnect();
            DeviceSybenoIpp320.ResetEmvSupportCache();
        }

        [Fact]
        public void Isc250ReportsAChipSaleOnlyOnceBothHostAndChipApprovedInEitherOrder()
        {
            foreach (bool hostFirst in new[] { true, false })
            {
                DeviceSybenoIsc250 device = new DeviceSybenoIsc250 { deviceManager = new DeviceManager(new Form()) };
                int approvals = 0;
                device.deviceManager.SybenoTransactionApproved += (s, e) => approvals++;
                Call(device, "ClearTransactionVars");
                // Looked up on DeviceSybenoIpp320 rather than on the device's own type, since a
                // search on a derived type doesn't return private fields of a base class.
                typeof(DeviceSybenoIpp320).GetField("emvTransaction", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(device, true);

                // The host approval and the chip's confirmation run in both orders; the event must
                // fire only after the second of them, and only once.
                Action host = device.OnTransactionApproved, chip = () => Call(device, "transApprovedAfterAuth");
                (hostFirst ? host : chip)();
                Assert.Equal(0, approvals);
                (hostFirst ? chip : host)();
                Assert.Equal(1, approvals);
            }
        }

        //  Signs in with the terminal listed and waits for the profile to be pushed and the terminal to
        //  come back
        private static Authenticate SignedInOnceTheTerminalIsBack(string listing)
        {
            // The port is the part after '='; for "0B00:0060=COM9" that is COM9.
            string port = listing.Split('=')[1];
            Registry.CurrentUser.CreateSubKey(Options.PathToComPorts).SetValue(DeviceSybeno.DeviceNameInRegistryWithSybenoDrivers, port);
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", listing);
            Authenticate authenticate = SignInTests.SignedIn("merchant");
            Terminal window = authenticate.FormSwipe;
            // The listing first goes away and then comes back, as the terminal drops out and
            // returns after sign-in; the second wait starts only after the first one has passed.
            Assert.True(SaleTests.Pump(() => Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") == null, TimeSpan.FromSeconds(40)));
            Assert.True(SaleTests.Pump(() => Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") == listing));
            // The condition never holds, so this is a fixed six-second wait before the status is
            // checked.
            SaleTests.Pump(() => false, TimeSpan.FromSeconds(6));
            Assert.True(SaleTests.Pump(() => SaleTests.Lcd(window) == "Swipe Card", TimeSpan.FromSeconds(40)));
            return authenticate;
        }

        //  Inserts the card on the terminal once it is back, charges 12.50 and returns what the chip's
        //  answer posted for the sale; an approved sale (one the chip updates) ends with the Terminal in
        //  the tray
        private string ChipSale(string listing, string chipCard, string awaited)
        {
            using (Authenticate authenticate = SignedInOnceTheTerminalIsBack(listing))
            {
                Terminal window = authenticate.FormSwipe;
                File.WriteAllText(card, chipCard);
                Assert.True(SaleTests.Pump(() => SaleTests.Lcd(window) == "Enter Amount"));
                foreach (char key in "12.5")
                {
                    window.GetType().GetMethod("TypeAmount", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { key });
                }
                // Keeps confirming order windows and closing message boxes on every tick until it
                // is disposed after the sale.
                Timer confirm = new Timer { Interval = 100 };
                confirm.Tick += (s, e) =>
                {
                    OrderInfo orderInfo = Application.OpenForms.OfType<OrderInfo>().FirstOrDefault(f => f.Visible);
                    if (orderInfo != null)
                    {
                        StartTests.Field<Button>(orderInfo, "buttonOK").PerformClick();
                    }
                    //  The warning the card-initiated void shows from the terminal's thread
                    foreach (Form message in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // BeginInvoke posts Close to the thread that owns the message box instead
                        // of closing it from this one.
                        message.BeginInvoke(new MethodInvoker(message.Close));
                    }
                };
                confirm.Start();
                StartTests.Field<Button>(window, "buttonCharge").PerformClick();
                // The transaction id is read each time the predicate runs, so it matches the id
                // the current sale has stored.
                Func<string, bool> posted = l => l.Contains(awaited) && l.Contains("\"transaction_id\":\"" + Options.ReadKey("last_transaction_id") + "\"");
                Assert.True(SaleTests.Pump(() => File.ReadAllLines(Log).Any(posted)));
                // An approved sale must hide the window within 20 seconds. After a void the window
                // must still be visible at 3 seconds, so Pump returning false is the expected
                // outcome there.
                bool approved = awaited.Contains("update");
                Assert.Equal(approved, SaleTests.Pump(() => !window.Visible, TimeSpan.FromSeconds(approved ? 20 : 3)));
                confirm.Dispose();
                StartTests.Field<DeviceManager>(window, "deviceManager").Disconnect();
                window.Dispose();
                // Returns the last matching line, which is the most recent post for this sale.
                return File.ReadAllLines(Log).Last(posted);
            }
        }

        private string Log
        {
            get { return Path.Combine(gateway.Folder, "received.log"); }
        }

        private static void Call(DeviceSybenoIpp320 device, string method)
        {
            // Invokes a parameterless non-public method found on the device's runtime type. With
            // these flags that finds the type's own private methods and inherited non-private
            // ones, but not private methods of a base class.
            device.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(device, null);
        }
    }
}
