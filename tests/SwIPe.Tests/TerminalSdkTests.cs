/*
 * Runs the terminal class CylelorSybenoDeviceCom end to end against a device mapped to COM5, with
 * no real hardware attached. The constructor sets an environment variable mapping and a
 * per-instance registry key that lists COM5. Dispose disconnects and then undoes each of these
 * settings. Connected initializes, configures and connects a terminal. OnlineWithCard also points
 * SWIPE_STANDIN_CARD at a temp file, attaches handlers, starts a transaction, writes the card
 * contents and takes the terminal online. Tests then poll flags set by those handlers, waiting up
 * to 20 seconds for each.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Track 1 and track 2 on separate lines, each ending in "?"; with no extra line the swipe
        /// test expects entry mode "swiped", and the chip test appends "entry=chip".
        /// </summary>
        private const string Card = "%B4111111111111111^DOE/JOHN^3012101000000000000000000?\n;4111111111111111=30121010000000000000?\n";
        private readonly RegistryKey serialPorts;
        /// <summary>
        /// A fresh temp path per test instance, so card contents written by one test are never read
        /// by another.
        /// </summary>
        private readonly string card = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".card");

        public TerminalSdkTests()
        {
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", "0B00:0060=COM5");
            Options.LocalRegistryKey = Registry.CurrentUser;
            // The GUID suffix gives each instance its own key, so a key left over from an earlier
            // run cannot be read back; Dispose deletes the key and restores both Options values.
            Options.PathToComPorts = "SOFTWARE\\SwIPe tests\\SERIALCOMM " + Guid.NewGuid().ToString("N");
            serialPorts = Registry.CurrentUser.CreateSubKey(Options.PathToComPorts);
            // Lists COM5 under DeviceSybeno's driver value name, the same port later passed to
            // setComPortInfo.
            serialPorts.SetValue(DeviceSybeno.DeviceNameInRegistryWithSybenoDrivers, "COM5");
        }

        public void Dispose()
        {
            // No test disconnects its terminal, so the connection is closed here before the card
            // file and port key it relies on are removed.
            RBA_API.Disconnect();
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", null);
            // File.Delete does not throw when the file is absent, which is the case for tests that
            // never call OnlineWithCard.
            File.Delete(card);
            // Passing false keeps this from throwing if the key is already gone.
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
        public void SwipedCardReachesTheTransactionEncryptedOnceTheAmountIsSet()
        {
            bool waitingOnAmount = false;
            string[] swiped = null;
            CylelorSybenoDeviceCom terminal = OnlineWithCard(Card, sdk =>
            {
                sdk.cardWaitingOnAmount += () => waitingOnAmount = true;
                sdk.swipedAuthRequested += (track1, track2, ksn, masked1, masked2, entryMode) => swiped = new[] { track2, ksn, masked2, entryMode };
            });

            // The amount is set only after the terminal reports that it is waiting for it; the
            // swipe auth request is expected after that.
            Assert.True(SpinWait.SpinUntil(() => waitingOnAmount, TimeSpan.FromSeconds(20)));
            terminal.setAmount("1250");
            Assert.True(SpinWait.SpinUntil(() => swiped != null, TimeSpan.FromSeconds(20)));
            // Track 2 must arrive as upper-case hex of at least 32 characters rather than in
            // clear, and the KSN as exactly 20 characters.
            Assert.Matches("^[0-9A-F]{32,}$", swiped[0]);
            Assert.Equal(20, swiped[1].Length);
            Assert.Equal(new[] { "************1111", "swiped" }, new[] { swiped[2], swiped[3] });
        }

        [Fact]
        public void ChipConfirmsAnAnsweredCryptogramAndAsksForAVoidWhenTheIssuerDataDoesNotAnswerIt()
        {
            string read = null, requestTags = null, confirmTags = null, voidReason = null;
            bool approvedByChip = false;
            CylelorSybenoDeviceCom terminal = OnlineWithCard(Card + "entry=chip\n", sdk =>
            {
                sdk.emvCardInserted += () => { };
                sdk.emvCardRemoved += () => { };
                sdk.showReceipt += () => { };
                sdk.emvCardRead += (pan, expiry, first, last) => read = pan + " " + expiry + " " + first + " " + last;
                sdk.emvAuthRequested += (track2, ksn, cvm, entryMode, tags, pinBlock) => requestTags = tags;
                sdk.updateTransactionRequested += (tags, signature) => confirmTags = tags;
                sdk.transactionApprovedByChipPostAuthRequest += () => approvedByChip = true;
                sdk.voidTransactionRequested += reason => voidReason = reason;
            });
            Assert.True(SpinWait.SpinUntil(() => read != null, TimeSpan.FromSeconds(20)));
            // Expiry "3012" on the track is reported as "301231", and "DOE/JOHN" is split into
            // first name "JOHN" and last name "DOE".
            Assert.Equal("4111111111111111 301231 JOHN DOE", read);
            //  The library clears the SDK's parameters once it has reported the read; the amount comes after
            Thread.Sleep(500);
            terminal.setAmount("1250");
            Assert.True(SpinWait.SpinUntil(() => requestTags != null, TimeSpan.FromSeconds(20)));
            // The amount "1250" must appear as tag 9F02, zero-padded to 12 digits.
            Assert.Contains("9F02:000000001250;", requestTags);
            // The first response carries tag 8A only; the chip is expected to confirm with 9F27:40
            // and to request no void.
            terminal.sendEMVAuthResponse(new Dictionary<string, string> { { "8A", "3030" } }, CylelorSybenoDeviceCom.Approved, "10000001");
            Assert.True(SpinWait.SpinUntil(() => approvedByChip, TimeSpan.FromSeconds(20)));
            Assert.Contains("9F27:40;", confirmTags);
            Assert.Null(voidReason);

            // The second card is presented to the same connected terminal without calling
            // startNewTrans again, so the flags are reset by hand.
            read = requestTags = confirmTags = null;
            approvedByChip = false;
            File.WriteAllText(card, Card.Replace("DOE/JOHN", "ROE/JANE") + "entry=chip\n");
            Assert.True(SpinWait.SpinUntil(() => read != null, TimeSpan.FromSeconds(20)));
            Thread.Sleep(500);
            terminal.setAmount("1250");
            Assert.True(SpinWait.SpinUntil(() => requestTags != null, TimeSpan.FromSeconds(20)));
            // This response carries only tag 91 and no 8A, which must end in an "icc_rejected"
            // void and 9F27:00.
            terminal.sendEMVAuthResponse(new Dictionary<string, string> { { "91", "00000000000000003030" } }, CylelorSybenoDeviceCom.Approved, "10000002");
            // The void and the confirmation are separate events, so the wait covers both.
            Assert.True(SpinWait.SpinUntil(() => voidReason != null && confirmTags != null, TimeSpan.FromSeconds(20)));
            Assert.Equal("icc_rejected", voidReason);
            Assert.Contains("9F27:00;", confirmTags);
            Assert.False(approvedByChip);
        }

        [Fact]
        public void OldProfileFailsTheCompatibilityCheckUntilTheNewOneIsLoaded()
        {
            CylelorSybenoDeviceCom terminal = Connected();

            TerminalSDKCompatibilityException tooOld = Assert.Throws<TerminalSDKCompatibilityException>(() => terminal.isDeviceCompatible());
            // Exactly one configuration error is expected, and it must be the profile version.
            Assert.Equal(TerminalSDKCompatibilityException.ConfigError.WRONG_PROFILE_VERSION, Assert.Single(tooOld.ConfigErrors));

            // Loading the newer profile from the output directory is what lets the same check
            // pass.
            terminal.putFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PGCFG003.TGZ"));
            Assert.True(terminal.isDeviceCompatible());
        }

        private CylelorSybenoDeviceCom OnlineWithCard(string presented, Action<CylelorSybenoDeviceCom> subscribe)
        {
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_CARD", card);
            CylelorSybenoDeviceCom terminal = Connected();
            subscribe(terminal);
            terminal.startNewTrans();
            // The card contents are written only after the handlers are attached and the
            // transaction has started, so the read is presented once everything listening is in
            // place.
            File.WriteAllText(card, presented);
            Assert.True(terminal.setTerminalOnline());
            return terminal;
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
