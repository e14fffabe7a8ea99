/*
 * Supplies the table of supported EMV card devices. It maps each of eight PhysicalDeviceType
 * values to a UsbDevice record holding the display name from the constants above, the USB vendor
 * and product IDs, and the type.
 */
using System;
using System.Collections.Generic;

namespace PaymentGatewaySwipe
{
    class SupportedEmvDevices
    {
        // List of Supported EMV Devices
        const string SybenoIpp320Name = "iPP320";
        const string SybenoIsc250Name = "iSC250";
        const string SybenoIsc480Name = "iSC480";
        const string SybenoLane3000Name = "Lane3000";
        const string SybenoLane5000Name = "Lane5000";
        const string SybenoLane7000Name = "Lane7000";
        const string VerifoneMx915Name = "MX915";
        const string VerifoneVx820Name = "VX820";
        const string UnknownDeviceName = "Unknown";

        /// <summary>
        /// Builds a new dictionary on every call, so a caller that changes it does not affect
        /// others; the indexer throws KeyNotFoundException for a type with no entry.
        /// </summary>
        public static Dictionary<PhysicalDeviceType, UsbDevice> GetSupportedEmvDevices()
        {
            // Sybeno models share vendor ID 0B00 and Verifone models share 11CA; only the
            // product ID tells models apart within a vendor. Each key must match the Type of its
            // entry.
            Dictionary<PhysicalDeviceType, UsbDevice> supportedEmvDevices = new Dictionary<PhysicalDeviceType, UsbDevice>()
            {
                        { PhysicalDeviceType.SybenoIpp320, new UsbDevice() { Name = SybenoIpp320Name, VID = "0B00", PID = "0060", Type = PhysicalDeviceType.SybenoIpp320 } },
                        { PhysicalDeviceType.SybenoIsc250, new UsbDevice() { Name = SybenoIsc250Name, VID = "0B00", PID = "0062", Type = PhysicalDeviceType.SybenoIsc250 } },
                        { PhysicalDeviceType.SybenoIsc480, new UsbDevice() { Name = SybenoIsc480Name, VID = "0B00", PID = "0061", Type = PhysicalDeviceType.SybenoIsc480 } },
                        { PhysicalDeviceType.SybenoLane3000, new UsbDevice() { Name = SybenoLane3000Name, VID = "0B00", PID = "0084", Type = PhysicalDeviceType.SybenoLane3000 } },
                        { PhysicalDeviceType.SybenoLane5000, new UsbDevice() { Name = SybenoLane5000Name, VID = "0B00", PID = "0081", Type = PhysicalDeviceType.SybenoLane5000 } },
                        { PhysicalDeviceType.SybenoLane7000, new UsbDevice() { Name = SybenoLane7000Name, VID = "0B00", PID = "0056", Type = PhysicalDeviceType.SybenoLane7000 } },
                        { PhysicalDeviceType.VerifoneMx915, new UsbDevice() { Name = VerifoneMx915Name, VID = "11CA", PID = "0201", Type = PhysicalDeviceType.VerifoneMx915 } },
                        { PhysicalDeviceType.VerifoneVx820, new UsbDevice() { Name = VerifoneVx820Name, VID = "11CA", PID = "0219", Type = PhysicalDeviceType.VerifoneVx820 } }
            };

            // Every product ID differs within its vendor ID, so each vendor and product pair
            // identifies exactly one entry.
            return supportedEmvDevices;
        }
    }
}
