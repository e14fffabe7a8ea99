using OposMSR_CCO;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Controller for the SecureKey reader, a DUKPT reader driven through OPOS like DeviceSecureMag.
    /// </summary>
    class DeviceSecureKey : Device
    {
        OPOSMSRClass USBHID = new OPOSMSRClass();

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
    }
}
