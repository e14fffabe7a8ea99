using OposMSR_CCO;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Controller for the SecureKey reader, a DUKPT reader driven through OPOS like DeviceSecureMag.
    /// </summary>
    class DeviceSecureKey : Device
    {
        OPOSMSRClass USBHID = new OPOSMSRClass();

        public DeviceSecureKey()
        {
            USBHID.DataEvent += USBHID_DataEvent;
        }

        public override bool isSignatureCaptureSupported()
        {
            return false;
        }

        public override bool detectDevices()
        {
            isPresent = false;
            isEncrypted = false;
            if (USBHID.DeviceEnabled && USBHID.CheckHealth(1) == Constants.OPOS_SUCCESS)
            {
                isPresent = true;
                isEncrypted = true;
                return true;
            }

            if (USBHID.DeviceEnabled)
            {
                disconnect();
            }

            if (USBHID.Open("IDTECH_SECUREKEY_USBHID") == Constants.OPOS_SUCCESS
                && USBHID.ClaimDevice(1000) == Constants.OPOS_SUCCESS)
            {
                USBHID.DeviceEnabled = true;
                USBHID.DataEventEnabled = true;
                USBHID.TransmitSentinels = false;
                isPresent = true;
                isEncrypted = USBHID.CapDataEncryption > 0;
                resetDeviceStatus();
            }
            else
            {
                USBHID.Close();
            }
            return isPresent;
        }

        public override void disconnect()
        {
            USBHID.ReleaseDevice();
            USBHID.Close();
        }

        public override void resetDeviceStatus()
        {
            if (isPresent)
            {
                USBHID.ClearInput();
            }
        }

        //  The encrypted tracks and KSN of a swipe, as DeviceSecureMag takes them
        void USBHID_DataEvent(int Status)
        {
            if (!isPresent)
            {
                return;
            }

            USBHID.DataEventEnabled = true;
            deviceManager.clearDeviceBuffer();
            deviceManager.deviceBuffer.Add("encrypted_ksn", USBHID.AdditionalSecurityInformation);
            deviceManager.deviceBuffer.Add("encrypted_track_1", USBHID.Track1EncryptedData);
            deviceManager.deviceBuffer.Add("encrypted_track_2", USBHID.Track2EncryptedData);
            deviceManager.deviceBuffer.Add("encrypted_track_3", USBHID.Track3EncryptedData);
            USBHID.ClearInput();
            deviceManager.OnCardDataReceived(this);
        }
    }
}
