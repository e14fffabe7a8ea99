/*
 * Drives a card reader reached through IPADLib as a Device. detectDevices finds and connects it,
 * resetDeviceStatus ends any session and arms either a swipe or a manual-entry request, and the
 * reader's completion events pass results back to the shared deviceManager. Card reads are written
 * into deviceManager.deviceBuffer as upper-case hex strings: under magnesafe_ keys when an
 * encrypted MagnePrint block is present, otherwise under plain track keys. Amount confirmation
 * shows a modal PinPadDlgBox that the key-press event closes, and signature capture stores a
 * Base64 image. The request and display methods dereference iPadDevice directly, so they expect
 * detectDevices to have connected a device first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using IPADLib;
using USBClassLibrary;

namespace PaymentGatewaySwipe
{
    internal class DeviceIpad : Device
    {
        /// <summary>
        /// Replaced with a new instance on every search in detectDevices and used only to find the
        /// device's port.
        /// </summary>
        private IPADLib.DeviceManager iPadDevManager;

        /// <summary>
        /// Holds the connected device, or null when none is connected. disconnect and a failed
        /// probe set it back to null, which makes detectDevices search again.
        /// </summary>
        private IPAD iPadDevice = null;

        public USBClass USBPort;

        /// <summary>
        /// Set by switchCollectionMode and read by resetDeviceStatus to choose between a swipe
        /// request and a manual key-in request. Defaults to swipe.
        /// </summary>
        private DeviceManager.CollectionMode ipadCollectionMode = DeviceManager.CollectionMode.Swipe;

        public DeviceIpad()
        {
            USBPort = new USBClass();
        }

        public override bool isSignatureCaptureSupported()
        {
            return true;
        }

        public override bool detectDevices()
        {
            // A device kept from an earlier call is probed with GetStatus. If the probe throws,
            // the device is closed, dropped and searched for again.
            if (iPadDevice != null)
            {
                try
                {
                    iPadDevice.GetStatus();
                    isPresent = true;
                }
                catch
                {
                    disconnect();
                    iPadDevice = null;
                }
            }

            // This branch runs on a first call and also after the probe above has cleared
            // iPadDevice.
            if (iPadDevice == null)
            {
                isPresent = false;
                iPadDevManager = new IPADLib.DeviceManager();
                // A null port means no device was found, so isPresent stays false and nothing is
                // connected.
                string devicePort = iPadDevManager.FindIPAD();
                if (devicePort != null)
                {
                    try
                    {
                        iPadDevice = new IPAD();
                        iPadDevice.CardRequestCompleteEvent += iPadDevice_GetMSRCompleteEvent;
                        iPadDevice.GetKeyCompleteEvent += iPadDevice_GetKeyCompleteEvent;
                        iPadDevice.SignatureCaptureCompleteEvent += iPadDevice_SignatureCaptureCompleteEvent;
                        // If Connect throws, the catch drops this instance and reports no device.
                        iPadDevice.Connect(devicePort);
                        isPresent = true;
                        // Arms the first card request as soon as the device is connected.
                        resetDeviceStatus();
                    }
                    catch
                    {
                        isPresent = false;
                        iPadDevice = null;
                    }
                }
            }

            // Encryption simply follows presence: a connected device is reported as encrypted, and
            // no device is reported as not encrypted.
            isEncrypted = isPresent;
            return isPresent;
        }

        public override void OnTransactionApproved()
        {
            // Every method here cancels the pending device request before it shows a message or
            // sends a new request.
            iPadDevice.CancelOperation();
            iPadDevice.Display(Convert.ToByte("0"), DisplayMsg.Approved);
        }

        public override void OnTransactionDeclined()
        {
            iPadDevice.CancelOperation();
            iPadDevice.Display(Convert.ToByte("0"), DisplayMsg.Declined);
        }

        /// <summary>
        /// Ends the current session and arms a new request in the selected collection mode. An
        /// IPADException is logged and triggers disconnect. Any other exception propagates to the
        /// caller.
        /// </summary>
        public override void resetDeviceStatus()
        {
            if (!isPresent || iPadDevice == null)
            {
                return;
            }

            try
            {
                iPadDevice.EndSession();
                if (ipadCollectionMode == DeviceManager.CollectionMode.KeyIn)
                {
                    iPadDevice.RequestManualCardData(0, Buzzer.None);
                }
                else
                {
                    iPadDevice.RequestCard(0, CardMsg.SwipeCard, Buzzer.None);
                }
            }
            catch (IPADException ex)
            {
                Log.Write("Failed to clear IPAD's current session data:" + Environment.NewLine + ex.ToString());
                // Disconnecting clears the device reference and presence, so the next
                // detectDevices searches again.
                disconnect();
            }
        }

        public override void switchCollectionMode(DeviceManager.CollectionMode collectionMode)
        {
            ipadCollectionMode = collectionMode;
            // The new mode takes effect immediately, because the device is re-armed here.
            resetDeviceStatus();
        }

        /// <summary>
        /// EndSession and Close are each attempted separately and their errors are ignored. As a
        /// result, the reference and the presence flag are cleared even when the device is already
        /// gone.
        /// </summary>
        public override void disconnect()
        {
            if (!isPresent || iPadDevice == null)
            {
                return;
            }

            try
            {
                iPadDevice.EndSession();
            }
            catch
            {
            }

            try
            {
                iPadDevice.Close();
            }
            catch
            {
            }

            iPadDevice = null;
            isPresent = false;
        }

        /// <summary>
        /// A user cancel returns silently. Any nonzero operation or card status reports an error
        /// instead, and a read that arrives after disconnect is dropped. Otherwise every non-null
        /// field is hex-encoded into deviceBuffer.
        /// </summary>
        private void iPadDevice_GetMSRCompleteEvent(object sender, CardRequestCompleteEventArgs e)
        {
            if (e.OpStatus == IPADStatus.UserCancel)
            {
                return;
            }

            if (e.OpStatus != 0 || e.CardStatus != 0)
            {
                deviceManager.OnCardRequestError();
                return;
            }

            if (!isPresent)
            {
                return;
            }

            if (e.card.EncMP != null)
            {
                deviceManager.deviceBuffer.Add("magnesafe_magneprint", MakeHex(e.card.EncMP));
            }

            if (e.card.MPSts != null)
            {
                deviceManager.deviceBuffer.Add("magnesafe_magneprint_status", MakeHex(e.card.MPSts));
            }

            if (e.card.KSN != null)
            {
                deviceManager.deviceBuffer.Add("magnesafe_ksn", MakeHex(e.card.KSN));
            }

            // Encrypted track keys are used only when EncMP is non-null and non-empty; an empty
            // EncMP falls back to the clear Track fields. Example: EncMP {0x0A, 0xFF} is stored as
            // "0AFF" and selects the magnesafe_track_1 to 3 keys.
            if (e.card.EncMP != null && e.card.EncMP.Length != 0)
            {
                if (e.card.EncTrack1 != null)
                {
                    deviceManager.deviceBuffer.Add("magnesafe_track_1", MakeHex(e.card.EncTrack1));
                }

                if (e.card.EncTrack2 != null)
                {
                    deviceManager.deviceBuffer.Add("magnesafe_track_2", MakeHex(e.card.EncTrack2));
                }

                if (e.card.EncTrack3 != null)
                {
                    deviceManager.deviceBuffer.Add("magnesafe_track_3", MakeHex(e.card.EncTrack3));
                }
            }
            else
            {
                if (e.card.Track1 != null)
                {
                    deviceManager.deviceBuffer.Add("track_1", MakeHex(e.card.Track1));
                }

                if (e.card.Track2 != null)
                {
                    deviceManager.deviceBuffer.Add("track_2", MakeHex(e.card.Track2));
                }

                if (e.card.Track3 != null)
                {
                    deviceManager.deviceBuffer.Add("track_3", MakeHex(e.card.Track3));
                }
            }

            iPadDevice.CancelOperation();
            iPadDevice.Display(Convert.ToByte("0", 10), DisplayMsg.CardRead);
            // deviceManager is notified last, after the buffer is filled and the device shows its
            // card-read message.
            deviceManager.OnCardDataReceived(this);
        }

        /// <summary>
        /// Sends the total and asks the device to confirm it, then blocks on a modal PinPadDlgBox.
        /// The box stays open until iPadDevice_GetKeyCompleteEvent closes it.
        /// </summary>
        public override void RequestAmountConfirmation(string Amount)
        {
            iPadDevice.CancelOperation();
            iPadDevice.SendAmount(AmountType.AmountTotal, Amount);
            iPadDevice.ConfirmAmount(Convert.ToByte("0", 10), Buzzer.None);
            PinPadDlgBox pinPadDlgBox = new PinPadDlgBox();
            pinPadDlgBox.ShowDialog();
        }

        private void iPadDevice_GetKeyCompleteEvent(object sender, GetKeyCompleteEventArgs e)
        {
            // The matching forms are collected first because closing a form removes it from
            // Application.OpenForms, which cannot change while it is being enumerated.
            List<Form> openForms = new List<Form>();
            foreach (Form f in Application.OpenForms)
            {
                if (f is PinPadDlgBox)
                {
                    openForms.Add(f);
                }
            }

            foreach (Form form in openForms)
            {
                // Invoke runs Close on the thread that owns the form, not on the thread that
                // raised the device event.
                form.Invoke(new MethodInvoker(delegate
                {
                    form.Close();
                }));
            }

            // Only the Enter key confirms the amount. Any other key reports a confirmation error.
            if (e.key == FunctionKey.Enter)
            {
                iPadDevice.CancelOperation();
                iPadDevice.Display(Convert.ToByte("0"), DisplayMsg.AmountConfirmed);
                deviceManager.OnAmountConfirmationComplete();
            }
            else
            {
                deviceManager.OnAmountConfirmationError();
            }
        }

        public override void RequestSignature()
        {
            iPadDevice.CancelOperation();
            iPadDevice.RequestSig(Convert.ToByte("0", 10), Buzzer.None);
            // deviceManager is told about the request as soon as it is sent. The image arrives
            // later through iPadDevice_SignatureCaptureCompleteEvent.
            deviceManager.OnSignatureRequested();
        }

        private void iPadDevice_SignatureCaptureCompleteEvent(object sender, SignatureCaptureCompleteEventArgs e)
        {
            iPadDevice.CancelOperation();
            iPadDevice.Display(Convert.ToByte("5", 10), DisplayMsg.InsertCard);
            // Only an OK status with a non-empty buffer adds the signature entry.
            // OnSignatureRequestComplete is raised either way, so receivers check deviceBuffer to
            // learn whether a signature was captured.
            if (e.OpStatus == IPADStatus.OK && e.buffer.Length != 0)
            {
                deviceManager.deviceBuffer.Add("signature", Signature.ConvertImageToBase64(e.buffer));
            }

            deviceManager.OnSignatureRequestComplete();
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits: {0x1B, 0x05} becomes "1B05", and an empty
        /// array gives an empty string.
        /// </summary>
        private string MakeHex(byte[] b)
        {
            int i = b.Length;
            StringBuilder s = new StringBuilder(i * 2);
            for (int j = 0; j < i; j++)
            {
                s.Append(b[j].ToString("X2"));
            }

            return s.ToString();
        }
    }
}
