// Stand-in for the OPOS MSR common control object (OposMSR_CCO, a Windows COM control; not served
// by NuGet). Only the members DeviceSecureMag calls. No OPOS service is installed here, so Open
// reports that the named device does not exist.
namespace OposMSR_CCO
{
    public static class Constants
    {
        public const int OPOS_SUCCESS = 0;
        public const int OPOS_E_CLOSED = 101;
        public const int OPOS_E_NOEXIST = 109;
    }

    public class OPOSMSRClass
    {
        private bool opened;

        public bool DeviceEnabled { get; set; }
        public bool DataEventEnabled { get; set; }
        public bool TransmitSentinels { get; set; }
        public int CapDataEncryption { get; private set; }
        public string AdditionalSecurityInformation { get; private set; }
        public string Track1EncryptedData { get; private set; }
        public string Track2EncryptedData { get; private set; }
        public string Track3EncryptedData { get; private set; }

        public int Open(string deviceName)
        {
            return Constants.OPOS_E_NOEXIST;
        }

        public int ClaimDevice(int timeout)
        {
            return opened ? Constants.OPOS_SUCCESS : Constants.OPOS_E_CLOSED;
        }

        public int CheckHealth(int level)
        {
            return opened ? Constants.OPOS_SUCCESS : Constants.OPOS_E_CLOSED;
        }

        public int ReleaseDevice()
        {
            DeviceEnabled = false;
            return opened ? Constants.OPOS_SUCCESS : Constants.OPOS_E_CLOSED;
        }

        public int Close()
        {
            opened = false;
            return Constants.OPOS_SUCCESS;
        }

        public int ClearInput()
        {
            Track1EncryptedData = Track2EncryptedData = Track3EncryptedData = AdditionalSecurityInformation = null;
            return opened ? Constants.OPOS_SUCCESS : Constants.OPOS_E_CLOSED;
        }
    }
}
