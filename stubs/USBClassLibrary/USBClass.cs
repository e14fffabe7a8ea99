// Stand-in for the USBClassLibrary that enumerates USB devices on Windows (not served by NuGet).
// What is plugged in comes from the environment variable SWIPE_STANDIN_DEVICES: a comma list of
// VID:PID in hex, each optionally followed by =COMn for a device that brings a serial port. Once a
// window has registered for device changes, a change of that list (in this process) is reported as
// an attach or a removal, on the window's thread, as the window's WM_DEVICECHANGE would be.
using System;
using System.Windows.Forms;

namespace USBClassLibrary
{
    public class USBClass
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        private Timer deviceWatch;
        private string listedDevices;

        public class DeviceProperties
        {
            public string COMPort;
        }

        public class USBDeviceEventArgs : EventArgs
        {
        }

        public event EventHandler<USBDeviceEventArgs> USBDeviceAttached;
        public event EventHandler<USBDeviceEventArgs> USBDeviceRemoved;

        public static bool GetUSBDevice(uint VID, uint PID, ref DeviceProperties properties, bool getComPort)
        {
            foreach (string entry in Listed().Split(','))
            {
                string[] deviceAndPort = entry.Trim().Split('=');
                string[] ids = deviceAndPort[0].Split(':');
                if (ids.Length == 2 && Convert.ToUInt32(ids[0], 16) == VID && Convert.ToUInt32(ids[1], 16) == PID)
                {
                    if (getComPort && deviceAndPort.Length > 1)
                    {
                        properties.COMPort = deviceAndPort[1];
                    }
                    return true;
                }
            }
            return false;
        }

        public bool RegisterForDeviceChange(bool register, Form form)
        {
            if (deviceWatch != null)
            {
                deviceWatch.Dispose();
                deviceWatch = null;
            }
            if (register)
            {
                listedDevices = Listed();
                deviceWatch = new Timer { Interval = 500 };
                deviceWatch.Tick += (s, e) => WatchDevices();
                deviceWatch.Start();
            }
            return true;
        }

        public bool ProcessWindowsMessage(int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE && (wParam.ToInt32() == DBT_DEVICEARRIVAL || wParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE))
            {
                EventHandler<USBDeviceEventArgs> changed = wParam.ToInt32() == DBT_DEVICEARRIVAL ? USBDeviceAttached : USBDeviceRemoved;
                if (changed != null)
                {
                    changed(this, new USBDeviceEventArgs());
                }
                handled = true;
            }
            return handled;
        }

        private void WatchDevices()
        {
            string now = Listed();
            if (now == listedDevices)
            {
                return;
            }
            bool removed = Array.Exists(listedDevices.Split(','), d => d.Length > 0 && Array.IndexOf(now.Split(','), d) < 0);
            bool attached = Array.Exists(now.Split(','), d => d.Length > 0 && Array.IndexOf(listedDevices.Split(','), d) < 0);
            listedDevices = now;
            bool handled = false;
            if (removed)
            {
                ProcessWindowsMessage(WM_DEVICECHANGE, new IntPtr(DBT_DEVICEREMOVECOMPLETE), IntPtr.Zero, ref handled);
            }
            if (attached)
            {
                ProcessWindowsMessage(WM_DEVICECHANGE, new IntPtr(DBT_DEVICEARRIVAL), IntPtr.Zero, ref handled);
            }
        }

        private static string Listed()
        {
            return (Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") ?? "").Replace(" ", "");
        }
    }
}
