using System;
using System.IO;
using System.Threading;
using EVTAVIA;
using Microsoft.Win32;
using PaymentGatewaySwipe;
using RBA_SDK;
using Xunit;

namespace SwIPe.Tests
{
    /// <summary>
    /// 005's terminal library over the RBA_SDK stand-in playing an iPP320 on COM5.
    /// </summary>
    public class TerminalSdkTests : IDisposable
    {
        private readonly RegistryKey serialPorts;

        public TerminalSdkTests()
        {
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "0B00:0060=COM5");
            Options.LocalRegistryKey = Registry.CurrentUser;
            Options.PathToComPorts = "SOFTWARE\\SwIPe tests\\SERIALCOMM " + Guid.NewGuid().ToString("N");
            serialPorts = Registry.CurrentUser.CreateSubKey(Options.PathToComPorts);
            serialPorts.SetValue(DeviceSybeno.DeviceNameInRegistryWithSybenoDrivers, "COM5");
        }

        public void Dispose()
        {
            RBA_API.Disconnect();
            Registry.CurrentUser.DeleteSubKeyTree(Options.PathToComPorts, false);
            Options.LocalRegistryKey = Registry.LocalMachine;
            Options.PathToComPorts = @"HARDWARE\DEVICEMAP\SERIALCOMM";
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", null);
        }

        [Fact]
        public void TerminalWithTheGatewayProfileIsClassifiedForTheGatewaySdk()
        {
            Assert.Equal(SdkVersion.Legacy, new SybenoDeviceClassifier().GetSdkToUseForConnectedDevice());
        }

        [Fact]
        public void SwipedCardReachesTheTransactionAsTracks()
        {
            string card = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".card");
            File.WriteAllText(card, "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30121010000000000000?\n");
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", card);
            try
            {
                CylelorSybenoDeviceCom terminal = Connected();
                Assert.True(terminal.setTerminalOnline());
                string[] swiped = null;
                terminal.unencryptedSwipedAuthRequested += (track1, track2, entryMode) => swiped = new[] { track1, track2, entryMode };
                terminal.startNewTrans();
                terminal.setAmount("1250");

                Assert.True(SpinWait.SpinUntil(() => swiped != null, TimeSpan.FromSeconds(20)));
                Assert.Equal(new[] { "%B4111111111111111^DOE/JOHN^3012101000000000000000000?", ";4111111111111111=30121010000000000000?", "swiped" }, swiped);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", null);
                File.Delete(card);
            }
        }

        [Fact]
        public void OldProfileFailsTheCompatibilityCheckUntilTheNewOneIsLoaded()
        {
            CylelorSybenoDeviceCom terminal = Connected();

            TerminalSDKCompatibilityException tooOld = Assert.Throws<TerminalSDKCompatibilityException>(() => terminal.isDeviceCompatible());
            Assert.Equal(TerminalSDKCompatibilityException.ConfigError.WRONG_PROFILE_VERSION, Assert.Single(tooOld.ConfigErrors));

            terminal.putFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PGCFG003.TGZ"));
            Assert.True(terminal.isDeviceCompatible());
        }

        private static CylelorSybenoDeviceCom Connected()
        {
            CylelorSybenoDeviceCom terminal = new CylelorSybenoDeviceCom();
            Assert.Equal(ERROR_ID.NONE, terminal.initializeDevice(null, null));
            terminal.setComPortInfo("COM5", 115200, 8, 0, 1, 0);
            Assert.True(terminal.connect());
            return terminal;
        }
    }
}
