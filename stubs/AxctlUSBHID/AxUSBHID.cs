// Stand-in for the AxctlUSBHID wrapper of the Magtek USBHID ActiveX control (an OCX that cannot be
// had here). Only the members DeviceMagtekSwipe calls. While its port is open it plays a plain
// (unencrypted) reader: each time the file named by SWIPE_STANDIN_CARD is written, its lines are
// read as tracks 1 to 3 of a swiped card and CardDataChanged is raised on the control's thread.
using System;
using System.IO;
using System.Windows.Forms;

namespace AxctlUSBHID
{
    public class AxUSBHID : Control
    {
        private FileSystemWatcher cardWatcher;
        private string[] tracks = new string[0];
        private string lastSwipe;

        public event EventHandler CardDataChanged;
        public event EventHandler CardDataError;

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
            string card;
            try
            {
                card = File.ReadAllText(cardFile);
            }
            catch (IOException)
            {
                return;
            }

            //  One write can raise several change events; a swipe is reported once
            string swipe = card + File.GetLastWriteTimeUtc(cardFile).Ticks;
            if (card.Trim().Length == 0 || swipe == lastSwipe)
            {
                return;
            }
            lastSwipe = swipe;
            BeginInvoke(new MethodInvoker(() =>
            {
                tracks = card.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (CardDataChanged != null)
                {
                    CardDataChanged(this, EventArgs.Empty);
                }
            }));
        }

        public int USBSwipe_CommandWithLength(string command, ref object outdata)
        {
            //  A plain reader answers the security-level query with level 2
            outdata = "02";
            return 0;
        }

        public void ClearBuffer()
        {
            tracks = new string[0];
        }

        public string MagnePrintDataHexString()
        {
            return "";
        }

        public string GetTrack(ref short track)
        {
            return track >= 1 && track <= tracks.Length ? tracks[track - 1] : "";
        }
    }
}
