// Stand-in for the OPOS MSR common control object (OposMSR_CCO, a Windows COM control; not served
// by NuGet). Only the members the readers call. It plays an encrypting ID TECH reader when the
// reader's USB ids are listed in SWIPE_STANDIN_DEVICES (IDTECH_SECUREMAG_USBHID = 0ACD:2010,
// IDTECH_SECUREKEY_USBHID = 0ACD:2020): while enabled, each write of the file named by
// SWIPE_STANDIN_CARD is a swipe of the card in it (tracks one a line), delivered once by DataEvent
// with the tracks AES-encrypted under a key derived from a fresh DUKPT-style KSN. As the COM control
// does, it raises DataEvent on the thread that created it (through that thread's
// SynchronizationContext; directly where the thread has none).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace OposMSR_CCO
{
    public delegate void DataEventHandler(int Status);

    public delegate void ErrorEventHandler(int ResultCode, int ResultCodeExtended, int ErrorLocus, ref int pErrorResponse);

    public static class Constants
    {
        public const int OPOS_SUCCESS = 0;
        public const int OPOS_E_CLOSED = 101;
        public const int OPOS_E_NOEXIST = 109;
    }

    public class OPOSMSRClass
    {
        private static readonly string[][] devices =
        {
            new[] { "IDTECH_SECUREMAG_USBHID", "0ACD:2010" },
            new[] { "IDTECH_SECUREKEY_USBHID", "0ACD:2020" }
        };

        private string usbIds;
        private FileSystemWatcher cardWatcher;
        private string lastSwipe;
        private readonly object swipeLock = new object();
        private int transactionCounter;
        private readonly SynchronizationContext creatorContext = SynchronizationContext.Current;

        public event DataEventHandler DataEvent;
        public event ErrorEventHandler ErrorEvent;

        public bool DataEventEnabled { get; set; }
        public bool TransmitSentinels { get; set; }
        public int CapDataEncryption { get; private set; }
        public string AdditionalSecurityInformation { get; private set; }
        public string Track1EncryptedData { get; private set; }
        public string Track2EncryptedData { get; private set; }
        public string Track3EncryptedData { get; private set; }

        public bool DeviceEnabled
        {
            get { return cardWatcher != null; }
            set
            {
                string cardFile = Environment.GetEnvironmentVariable("SWIPE_STANDIN_CARD");
                if (value && cardWatcher == null && usbIds != null && !string.IsNullOrEmpty(cardFile))
                {
                    cardWatcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(cardFile)), Path.GetFileName(cardFile));
                    cardWatcher.Changed += (s, e) => Swipe(e.FullPath);
                    cardWatcher.Created += (s, e) => Swipe(e.FullPath);
                    cardWatcher.EnableRaisingEvents = true;
                }
                else if (!value && cardWatcher != null)
                {
                    cardWatcher.Dispose();
                    cardWatcher = null;
                }
            }
        }

        public int Open(string deviceName)
        {
            string[] device = devices.FirstOrDefault(d => d[0] == deviceName);
            string listed = Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") ?? "";
            if (device == null || !listed.Split(',').Any(d => d.Trim().Split('=')[0].Equals(device[1], StringComparison.OrdinalIgnoreCase)))
            {
                return Constants.OPOS_E_NOEXIST;
            }
            usbIds = device[1];
            CapDataEncryption = 1;
            return Constants.OPOS_SUCCESS;
        }

        public int ClaimDevice(int timeout)
        {
            return usbIds != null ? Constants.OPOS_SUCCESS : Constants.OPOS_E_CLOSED;
        }

        public int CheckHealth(int level)
        {
            return usbIds != null ? Constants.OPOS_SUCCESS : Constants.OPOS_E_CLOSED;
        }

        public int ReleaseDevice()
        {
            DeviceEnabled = false;
            return usbIds != null ? Constants.OPOS_SUCCESS : Constants.OPOS_E_CLOSED;
        }

        public int Close()
        {
            DeviceEnabled = false;
            usbIds = null;
            return Constants.OPOS_SUCCESS;
        }

        public int ClearInput()
        {
            Track1EncryptedData = Track2EncryptedData = Track3EncryptedData = AdditionalSecurityInformation = null;
            return usbIds != null ? Constants.OPOS_SUCCESS : Constants.OPOS_E_CLOSED;
        }

        private void Swipe(string cardFile)
        {
            string card = CardFile.ReadWhole(cardFile);
            if (card == null)
            {
                return;
            }

            //  One write can raise several change events, on several threads; a swipe is delivered once,
            //  and only while data events are on
            string swipe = card + File.GetLastWriteTimeUtc(cardFile).Ticks;
            lock (swipeLock)
            {
                if (card.Trim().Length == 0 || swipe == lastSwipe || !DataEventEnabled)
                {
                    return;
                }
                lastSwipe = swipe;
            }

            if (creatorContext != null)
            {
                creatorContext.Post(_ => Deliver(card), null);
            }
            else
            {
                Deliver(card);
            }
        }

        private void Deliver(string card)
        {
            string[] tracks = card.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            int counter = ++transactionCounter;
            byte[] ksn = { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10, (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter };
            AdditionalSecurityInformation = Hex(ksn);
            Track1EncryptedData = Encrypt(ksn, tracks.ElementAtOrDefault(0));
            Track2EncryptedData = Encrypt(ksn, tracks.ElementAtOrDefault(1));
            Track3EncryptedData = Encrypt(ksn, tracks.ElementAtOrDefault(2));
            DataEventEnabled = false;
            if (DataEvent != null)
            {
                DataEvent(0);
            }
        }

        private static string Encrypt(byte[] ksn, string track)
        {
            if (string.IsNullOrEmpty(track))
            {
                return "";
            }
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(ksn).Take(16).ToArray();
                aes.IV = new byte[16];
                byte[] plain = Encoding.ASCII.GetBytes(track);
                return Hex(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
