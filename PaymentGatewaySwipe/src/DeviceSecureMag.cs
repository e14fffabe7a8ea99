/*
 * Drives an OPOS magnetic stripe reader as a legacy Device. Before each open it looks up a
 * matching USB HID device by vendor and product ID and exchanges feature reports with it.
 * Detection then opens and claims the reader through the OPOS control. Each data event copies the
 * encrypted track fields and security information into the manager's shared buffer before
 * reporting the read. Signature capture is not supported, and error events from the control are
 * ignored.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using OposMSR_CCO;
using Microsoft.Win32.SafeHandles;

namespace PaymentGatewaySwipe
{
    class DeviceSecureMag : Device
    {
        /// <summary>
        /// Created once in the constructor and reused across detect and disconnect cycles, so its
        /// event handlers are attached only once.
        /// </summary>
        OposMSR_CCO.OPOSMSRClass USBHID;

        public DeviceSecureMag()
        {
            USBHID = new OposMSR_CCO.OPOSMSRClass();
            USBHID.DataEvent += USBHID_DataEvent;
            USBHID.ErrorEvent += USBHID_ErrorEvent;
        }

        public override bool isSignatureCaptureSupported()
        {
			return false;	
		}

        /// <summary>
        /// A reader that is already enabled and passes the health check is reported present without
        /// reopening; one that fails it is released and closed first. Otherwise the reader is
        /// converted and then opened and claimed, and closed again if it cannot be claimed.
        /// </summary>
        public override bool detectDevices()
        {
            // Flags are cleared first so every failing path reports the reader as absent and
            // unencrypted.
            isPresent = false;
            isEncrypted = false;
            if (USBHID != null && USBHID.DeviceEnabled)
            {
                int result = USBHID.CheckHealth(1);
                if (USBHID.CheckHealth(1) == OposMSR_CCO.Constants.OPOS_SUCCESS)
                {
                    isPresent = true;
                    // An already enabled reader that passes the check is reported encrypted
                    // without consulting CapDataEncryption.
                    isEncrypted = true;
                    return true;
                }
                disconnect();
            }

            //convert USBKB to USBHID
            ConvertUSBKBtoUSBHID();

            // The claim waits up to 1000 ms; when it fails, the control is closed so the next
            // detection can open it again.
            if (USBHID.Open("IDTECH_SECUREMAG_USBHID") == Constants.OPOS_SUCCESS)
            {
                if (USBHID.ClaimDevice(1000) == Constants.OPOS_SUCCESS)
                {
                    USBHID.DeviceEnabled = true;

                    USBHID.DataEventEnabled = true;

                    // Track data is delivered without start and end sentinels.
                    USBHID.TransmitSentinels = false;
                    //set flag
                    isPresent = true;
                    if (USBHID.CapDataEncryption > 0)
                    {
                        isEncrypted = true;
                    }

                    // Clears input queued before the claim; isPresent is already true here, so
                    // resetDeviceStatus does not return early.
                    resetDeviceStatus();

                    return true;
                }
                USBHID.Close();
            }
            return false;
        }

        public override void disconnect()
        {
            USBHID.ReleaseDevice();
            USBHID.Close();
        }

        public override void resetDeviceStatus()
        {
            if (!isPresent)
            {
                return;
            }

            USBHID.ClearInput();
        }

        void USBHID_DataEvent(int Status)
        {
            if (!isPresent)
            {
                return;
            }

            // OPOS disables data events after delivering one, so they are re-enabled for the next
            // swipe.
            USBHID.DataEventEnabled = true;
            // The buffer is cleared first because Dictionary.Add throws on a key that is already
            // present.
            deviceManager.clearDeviceBuffer();

            deviceManager.deviceBuffer.Add("encrypted_ksn", USBHID.AdditionalSecurityInformation);
            deviceManager.deviceBuffer.Add("encrypted_track_1", USBHID.Track1EncryptedData);
            deviceManager.deviceBuffer.Add("encrypted_track_2", USBHID.Track2EncryptedData);
            deviceManager.deviceBuffer.Add("encrypted_track_3", USBHID.Track3EncryptedData);
            USBHID.ClearInput();
            // The manager may still drop this read when encryption is required and this reader is
            // not encrypted.
            deviceManager.OnCardDataReceived(this);
            
        }

        void USBHID_ErrorEvent(int ResultCode, int ResultCodeExtended, int ErrorLocus, ref int pErrorResponse)
        {

        }

        /// Convert USBKB device to USBHID device
		private void ConvertUSBKBtoUSBHID()
        {
            Boolean success = false;
            SafeFileHandle hidHandle = null;
            Guid hidGuid = System.Guid.Empty;
            Hid HID = new Hid();
            DeviceManagement deviceManagement = new DeviceManagement();
            string[] devicePath = new string[128];
            string deviceProductID;

            //--------get HIDGuid
            Hid.HidD_GetHidGuid(ref hidGuid);

            //---------find device path
            if (deviceManagement.FindDeviceFromGuid(hidGuid, ref devicePath) == true)
            {
                int memberIndex = 0;
                success = false;
                do
                {
                    hidHandle = FileIO.CreateFile(devicePath[memberIndex], 0, FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE, IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);

                    if (!(hidHandle.IsInvalid))
                    {

                        HID.DeviceAttributes.Size = Marshal.SizeOf(HID.DeviceAttributes);
                        bool attributesRead = Hid.HidD_GetAttributes(hidHandle, ref HID.DeviceAttributes);

                        if (attributesRead)
                        {
                            if ((HID.DeviceAttributes.VendorID == 0xACD) && (HID.DeviceAttributes.ProductID == 0x2030))
                            {
                                deviceProductID = devicePath[memberIndex];
                                success = true;
                                HID.Capabilities = HID.GetDeviceCapabilities(hidHandle);
                                // The matching handle stays open for the report exchange below;
                                // every non-matching handle is closed.
                                break;
                            }
                            else
                            {
                                hidHandle.Close();
                            }
                        }
                        else
                        {
                            hidHandle.Close();
                        }

                    }
                    memberIndex = memberIndex + 1;
                } while (!((memberIndex == devicePath.Length) || (devicePath[memberIndex] == null)));
            }
            if (success)
            {
                byte[] inFeatureReportBuffer = null;
                byte[] outFeatureReportBuffer = null;
                inFeatureReportBuffer = new byte[HID.Capabilities.FeatureReportByteLength];
                inFeatureReportBuffer[0] = 0x00;
                inFeatureReportBuffer[1] = 0x02;
                inFeatureReportBuffer[2] = 0x53;
                inFeatureReportBuffer[3] = 0x23;
                inFeatureReportBuffer[4] = 0x01;
                inFeatureReportBuffer[5] = 0x30;
                inFeatureReportBuffer[6] = 0x03;
                inFeatureReportBuffer[7] = 0x40;

                HID.SendFeatureReport(hidHandle, inFeatureReportBuffer);

                if (HID.Capabilities.FeatureReportByteLength > 0)
                {
                    outFeatureReportBuffer = new byte[HID.Capabilities.FeatureReportByteLength];
                }
                Byte[] featureReportResult = new Byte[1000];
                for (int fr = 0; fr < 1000; fr++)
                {
                    featureReportResult[fr] = 0x00;
                }
                Thread.Sleep(300);
                bool featureReportRead = false;
                int featureReportResultPoint = 0;
                // Polls 100 times; once any read has returned a nonzero byte, every later attempt
                // appends bytes 1 to 8 of the report, at most 100 × 8 = 800 bytes in the 1000-byte
                // result.
                for (int attempt = 0; attempt < 100; attempt++)
                {
                    for (int byteIndex = 0; byteIndex < 9; byteIndex++)
                    {
                        outFeatureReportBuffer[byteIndex] = 0x00;
                    }

                    success = HID.GetFeatureReport(hidHandle, ref outFeatureReportBuffer);
                    if (success)
                    {
                        for (int byteIndex = 0; byteIndex < HID.Capabilities.FeatureReportByteLength; byteIndex++)
                        {
                            if (outFeatureReportBuffer[byteIndex] != 0x00)
                            {
                                featureReportRead = true;
                            }
                        }
                        Thread.Sleep(10);
                    }
                    if (featureReportRead)
                    {
                        for (int count = 0; count < 8; count++)
                        {
                            featureReportResult[featureReportResultPoint] = outFeatureReportBuffer[count + 1];
                            featureReportResultPoint++;
                        }
                    }
                }
                hidHandle.Close();
                // Only the first collected byte decides whether the user is told the reader is
                // being configured.
                if (featureReportResult[0] == 0x06)
                {
                    System.Windows.Forms.MessageBox.Show("Your device is being configured.  The Gateway Swipe \nApplication should detect it in a few seconds.");
                }
            }
        }
    }
}
