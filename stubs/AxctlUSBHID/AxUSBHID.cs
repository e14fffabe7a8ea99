// Stand-in for the AxctlUSBHID wrapper of the Magtek USBHID ActiveX control (an OCX that cannot be
// had here). Only the members DeviceMagtekSwipe calls. While its port is open it plays a reader:
// each time the file named by SWIPE_STANDIN_CARD is written, its lines are read as tracks 1 to 3 of
// a swiped card and CardDataChanged is raised on the control's thread. With the encrypting reader
// (0801:0011) listed in SWIPE_STANDIN_DEVICES it gives MagneSafe data instead: the tracks
// AES-encrypted under a key derived from a fresh KSN, and a MagnePrint made from the card. The
// control's events arrive through the reader's event interface of ctlUSBHID (__USBHID), as the
// wrapper of the real control receives them.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace AxctlUSBHID
{
    public class AxUSBHID : Control
    {
        private FileSystemWatcher cardWatcher;
        private string[] tracks = new string[0];
        private string lastSwipe;
        private readonly object swipeLock = new object();
        private int transactionCounter;

        public event EventHandler CardDataChanged;
        public event EventHandler CardDataError;

        private readonly ctlUSBHID.__USBHID reader;

        public AxUSBHID()
        {
            reader = new EventSink(this);
        }

        //  Receives the reader's events and raises them as the control's
        private class EventSink : ctlUSBHID.__USBHID
        {
            private readonly AxUSBHID control;

            public EventSink(AxUSBHID control)
            {
                this.control = control;
            }

            public void CardDataChanged()
            {
                if (control.CardDataChanged != null)
                {
                    control.CardDataChanged(control, EventArgs.Empty);
                }
            }

            public void CardDataError()
            {
                if (control.CardDataError != null)
                {
                    control.CardDataError(control, EventArgs.Empty);
                }
            }
        }

        public int MPrintStatus { get; private set; }

        public string DUKPTKSN { get; private set; }

        public bool PortOpen
        {
            get { return cardWatcher != null; }
            set
            {
                string cardFile = Environment.GetEnvironmentVariable("SWIPE_STANDIN_CARD");
                if (value && cardWatcher == null && !string.IsNullOrEmpty(cardFile))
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

        private void Swipe(string cardFile)
        {
            string card = CardFile.ReadWhole(cardFile);
            if (card == null)
            {
                return;
            }

            //  One write can raise several change events, on several threads; a swipe is reported once
            string swipe = card + File.GetLastWriteTimeUtc(cardFile).Ticks;
            lock (swipeLock)
            {
                if (card.Trim().Length == 0 || swipe == lastSwipe)
                {
                    return;
                }
                lastSwipe = swipe;
            }
            BeginInvoke(new MethodInvoker(() =>
            {
                tracks = card.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                magnePrint = "";
                if (Encrypting)
                {
                    int counter = ++transactionCounter;
                    byte[] ksn = { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10, (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter };
                    DUKPTKSN = Hex(ksn);
                    MPrintStatus = 0;
                    using (SHA256 sha = SHA256.Create())
                    {
                        magnePrint = Hex(sha.ComputeHash(Encoding.ASCII.GetBytes(card)));
                    }
                    tracks = tracks.Select(track => Encrypt(ksn, track)).ToArray();
                }
                reader.CardDataChanged();
            }));
        }

        private string magnePrint = "";

        //  The encrypting reader is the one whose ids are listed
        private static bool Encrypting
        {
            get { return (Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") ?? "").Split(',').Any(d => d.Trim().Equals("0801:0011", StringComparison.OrdinalIgnoreCase)); }
        }

        public int USBSwipe_CommandWithLength(string command, ref object outdata)
        {
            //  The security-level query: level 3 encrypts, level 2 is plain
            outdata = Encrypting ? "03" : "02";
            return 0;
        }

        public void ClearBuffer()
        {
            tracks = new string[0];
            magnePrint = "";
        }

        public string MagnePrintDataHexString()
        {
            return magnePrint;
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

        public string GetTrack(ref short track)
        {
            return track >= 1 && track <= tracks.Length ? tracks[track - 1] : "";
        }
    }
}
