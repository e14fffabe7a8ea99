/*
 * Exercises DeviceIpad's private handlers against an IPAD subclass that records each feature
 * report sent and answers each feature read with a chosen status. The constructor puts the pad
 * into DeviceIpad's private field and binds the pad's completion events to the private handlers by
 * reflection. Tests feed input reports straight into the IPAD parser and check the DeviceManager
 * events, recorded in order in events, along with deviceBuffer and the commands sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IPADLib;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    /// <summary>
    /// DeviceIpad over an IPAD whose feature reports go to a pad that acknowledges every command; the
    /// pad's answers come in as the reports IPAD.cs parses.
    /// </summary>
    public class DeviceIpadTests
    {
        private readonly AcknowledgingPad pad = new AcknowledgingPad();
        private readonly PaymentGatewaySwipe.DeviceManager deviceManager = new PaymentGatewaySwipe.DeviceManager(new Form());
        private readonly DeviceIpad ipad = new DeviceIpad();
        private readonly List<string> events = new List<string>();

        public DeviceIpadTests()
        {
            ipad.deviceManager = deviceManager;
            // Set directly; the last test shows a failed command clears it again.
            ipad.isPresent = true;
            typeof(DeviceIpad).GetField("iPadDevice", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ipad, pad);
            pad.CardRequestCompleteEvent += Handler<CardRequestCompleteEventHandler>("iPadDevice_GetMSRCompleteEvent");
            pad.GetKeyCompleteEvent += Handler<GetKeyCompleteEventHandler>("iPadDevice_GetKeyCompleteEvent");
            pad.SignatureCaptureCompleteEvent += Handler<SignatureCaptureEventHandler>("iPadDevice_SignatureCaptureCompleteEvent");
            deviceManager.CardDataReceived += (s, e) => events.Add("card");
            deviceManager.AmountConfirmationComplete += (s, e) => events.Add("amount confirmed");
            deviceManager.SignatureRequested += (s, e) => events.Add("signature requested");
            deviceManager.SignatureRequestComplete += (s, e) => events.Add("signature complete");
        }

        [Fact]
        public void SwipedCardFillsTheBufferWithMagneSafeFields()
        {
            pad.Report(0x22, 0, 0, 1);
            // The reply is parsed by IPAD; the test checks only where its fields end up, as hex
            // strings: bytes AA BB become "AABB" and 10 11 12 become "101112".
            pad.Report(0x23, 1, 2, 0x41, 0x42, 1, 0x43, 0, 0, 1, 0xE2, 0, 2, 0xAA, 0xBB, 1, 0x00, 3, 0x10, 0x11, 0x12);

            Assert.Equal(new[] { "card" }, events);
            Assert.Equal("AABB", deviceManager.deviceBuffer["magnesafe_magneprint"]);
            Assert.Equal("101112", deviceManager.deviceBuffer["magnesafe_ksn"]);
            Assert.Equal("E2", deviceManager.deviceBuffer["magnesafe_track_2"]);
            // After the read, the last command sent carries CardRead at index 2.
            Assert.Equal((byte)DisplayMsg.CardRead, pad.Commands.Last()[2]);
        }

        [Fact]
        public void EnterOnThePadConfirmsTheAmount()
        {
            // The key press must arrive while RequestAmountConfirmation is still waiting; a
            // WinForms timer ticks on this thread, so it fires 200 ms later only if the request
            // runs the message loop meanwhile.
            Timer customer = new Timer { Interval = 200 };
            customer.Tick += (s, e) =>
            {
                customer.Stop();
                pad.Report(0x25, 0, (byte)'x');
            };
            customer.Start();
            ipad.RequestAmountConfirmation("12.50");
            customer.Dispose();

            Assert.Equal(new[] { "amount confirmed" }, events);
            // The command starting with 0x0D carries AmountTotal at index 3 and, from index 4, the
            // amount's text, whose first character is '1' of "12.50".
            Assert.Contains(pad.Commands, c => c[0] == 0x0D && c[3] == (byte)AmountType.AmountTotal && c[4] == '1');
            // No PinPadDlgBox may stay open once the amount is confirmed.
            Assert.Empty(Application.OpenForms.OfType<PinPadDlgBox>());
        }

        [Fact]
        public void CapturedSignatureIsKeptAsAnImage()
        {
            ipad.RequestSignature();
            // After the three reports, exactly one request and one completion have been raised and
            // the signature is stored as Base64 under signature.
            pad.Report(0x29, 0, 0, 0, 8, 0);
            pad.Report(0x29, 0, 1, 8, 1, 0, 1, 0, 20, 0, 10, 0);
            pad.Report(0x29, 0, (byte)'c');

            Assert.Equal(new[] { "signature requested", "signature complete" }, events);
            byte[] png = Convert.FromBase64String(deviceManager.deviceBuffer["signature"]);
            // The first four bytes are the PNG file signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        }

        [Fact]
        public void PadThatFailsToStartTheKeyedRequestIsDroppedAndReportedAbsent()
        {
            // A non-zero status in the pad's reply makes the command fail, and the keyed request
            // cannot start.
            pad.Status = 1;
            ipad.switchCollectionMode(PaymentGatewaySwipe.DeviceManager.CollectionMode.KeyIn);
            Assert.False(ipad.isPresent);
        }

        private T Handler<T>(string method) where T : class
        {
            // Binds the private handler to this ipad instance, so the pad's events reach it as
            // they would reach DeviceIpad's own handlers.
            return Delegate.CreateDelegate(typeof(T), ipad, typeof(DeviceIpad).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)) as T;
        }

        private class AcknowledgingPad : IPAD
        {
            public readonly List<byte[]> Commands = new List<byte[]>();
            public byte Status;

            public void Report(params byte[] report)
            {
                HandleAsyncInputReport(report);
            }

            protected override void SendFeature(byte[] data)
            {
                Commands.Add(data);
            }

            protected override void GetFeature(ref byte[] data)
            {
                // The reply is 1, Status and the first byte of the last command sent, so every
                // read answers the latest command.
                data = new byte[] { 1, Status, Commands.Last()[0] };
            }
        }
    }
}
