using System;

namespace PaymentGatewaySwipe
{
    // An EventArgs subclass to hold information about a physical
    // device that’s been disconnected
    internal class DevicePhysicalDisconnectEventArgs : EventArgs
    {
        public PhysicalDeviceType DeviceType
        {
            get;
        }

        public DevicePhysicalDisconnectEventArgs( PhysicalDeviceType deviceType )
        {
            DeviceType = deviceType;
        }
    }
}
