// Stand-in for the USBClassLibrary that enumerates USB devices on Windows (not served by NuGet).
// What is plugged in comes from the environment variable SWIPE_STANDIN_DEVICES: a comma list of
// VID:PID in hex, each optionally followed by =COMn for a device that brings a serial port.
using System;

namespace USBClassLibrary
{
    public class USBClass
    {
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
            foreach (string entry in (Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") ?? "").Split(','))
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
    }
}
