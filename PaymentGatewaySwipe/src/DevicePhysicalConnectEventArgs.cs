using System;

namespace PaymentGatewaySwipe
{
    // An EventArgs subclass to hold information about a physical
    // device that’s been connected
    internal class DevicePhysicalConnectEventArgs : EventArgs
    {
        public PhysicalDeviceType DeviceType
        {
            get;
        }

        public PhysicalConnectionReason ConnectionReason
        {
            get;
        }

        public DevicePhysicalConnectEventArgs( PhysicalDeviceType deviceType, PhysicalConnectionReason reason )
        {
            DeviceType = deviceType;
            ConnectionReason = reason;
        }
    }
}
