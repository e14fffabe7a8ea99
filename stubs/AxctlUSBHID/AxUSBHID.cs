// Stand-in for the AxctlUSBHID wrapper of the Magtek USBHID ActiveX control (an OCX that cannot be
// had here). Only the members DeviceMagtekSwipe calls.
using System;
using System.Windows.Forms;

namespace AxctlUSBHID
{
    public class AxUSBHID : Control
    {
        public event EventHandler CardDataChanged;
        public event EventHandler CardDataError;

        public bool PortOpen { get; set; }

        public int MPrintStatus { get; private set; }

        public string DUKPTKSN { get; private set; }

        public int USBSwipe_CommandWithLength(string command, ref object outdata)
        {
            outdata = "";
            return 0;
        }

        public void ClearBuffer()
        {
        }

        public string MagnePrintDataHexString()
        {
            return "";
        }

        public string GetTrack(ref short track)
        {
            return "";
        }
    }
}
