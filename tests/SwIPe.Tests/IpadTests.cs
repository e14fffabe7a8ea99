/*
 * Drives the pad library's report handling directly. The test class derives from IPAD so it can
 * pass raw input reports to HandleAsyncInputReport and catch the completion events the library
 * raises. Each test subscribes to one event, sends one or more reports, and then checks the
 * event's arguments.
 */
using System;
using System.Linq;
using IPADLib;
using Xunit;

namespace SwIPe.Tests
{
    /// <summary>
    /// The pad's reports go through IPAD's own report handling, as they come from the device.
    /// </summary>
    public class IpadTests : IPAD
    {
        [Fact]
        public void CardReportsGiveTracksMagnePrintAndKsn()
        {
            // Stays null unless the event fires, so a missing event shows up as a
            // NullReferenceException in the assertions below.
            CardRequestCompleteEventArgs read = null;
            CardRequestCompleteEvent += (s, e) => read = e;

            //  A good swipe makes the library ask the pad for the card data, which fails with no pad attached
            Assert.ThrowsAny<Exception>(() => HandleAsyncInputReport(new byte[] { 0x22, 0, 0, 1 }));
            // This card-data report alone fills every field checked below; the assertions fix
            // which of its bytes land in the tracks, the encrypted fields and the KSN.
            HandleAsyncInputReport(new byte[] { 0x23, 1, 2, 0x41, 0x42, 1, 0x43, 0, 0, 1, 0xE2, 0, 2, 0xAA, 0xBB, 1, 0x00, 3, 0x10, 0x11, 0x12 });

            Assert.Equal(IPADStatus.OK, read.OpStatus);
            Assert.Equal(CardStatus.OK, read.CardStatus);
            Assert.Equal(new byte[] { 0x41, 0x42 }, read.card.Track1);
            Assert.Equal(new byte[] { 0x43 }, read.card.Track2);
            Assert.Equal(new byte[] { 0xE2 }, read.card.EncTrack2);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, read.card.EncMP);
            Assert.Equal(new byte[] { 0x10, 0x11, 0x12 }, read.card.KSN);
        }

        [Fact]
        public void CancelledSwipeReportsItsStatus()
        {
            CardRequestCompleteEventArgs read = null;
            CardRequestCompleteEvent += (s, e) => read = e;
            // The status bytes are built from the enums, so the test follows their numeric values.
            HandleAsyncInputReport(new byte[] { 0x22, (byte)IPADStatus.UserCancel, (byte)CardStatus.Err_Trk2, 0 });
            Assert.Equal(IPADStatus.UserCancel, read.OpStatus);
            Assert.Equal(CardStatus.Err_Trk2, read.CardStatus);
        }

        [Fact]
        public void KeyReportNamesTheKey()
        {
            GetKeyCompleteEventArgs pressed = null;
            GetKeyCompleteEvent += (s, e) => pressed = e;
            // The key byte 'x' is expected to come out as FunctionKey.Enter.
            HandleAsyncInputReport(new byte[] { 0x25, 0, (byte)'x' });
            Assert.Equal(FunctionKey.Enter, pressed.key);
        }

        [Fact]
        public void SignatureIsAssembledFromItsPackets()
        {
            SignatureCaptureCompleteEventArgs signed = null;
            SignatureCaptureCompleteEvent += (s, e) => signed = e;
            HandleAsyncInputReport(new byte[] { 0x29, 0, 0, 0, 5, 0 });
            // The middle packets' payloads are joined in arrival order, so {1,2,3} followed by
            // {4,5} gives the five-byte buffer checked below.
            HandleAsyncInputReport(new byte[] { 0x29, 0, 1, 3, 1, 2, 3 });
            HandleAsyncInputReport(new byte[] { 0x29, 0, 2, 2, 4, 5 });
            HandleAsyncInputReport(new byte[] { 0x29, 0, (byte)'c' });
            Assert.Equal(IPADStatus.OK, signed.OpStatus);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, signed.buffer);

            //  A later stream that fails at its start delivers nothing, not the earlier signature again
            signed = null;
            HandleAsyncInputReport(new byte[] { 0x29, 0, 0, 1 });
            HandleAsyncInputReport(new byte[] { 0x29, 0, (byte)'c' });
            Assert.Null(signed);
        }
    }
}
