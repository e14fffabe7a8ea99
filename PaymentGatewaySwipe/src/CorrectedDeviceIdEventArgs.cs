using System;

namespace PaymentGatewaySwipe
{
    // An EventArgs subclass to hold information about an
    // EMV device that has had it's incorrect Device ID corrected
    internal class CorrectedDeviceIdEventArgs : EventArgs
    {
        public string DeviceId
        {
            get;
        }

        public CorrectedDeviceIdEventArgs( string deviceId )
        {
            DeviceId = deviceId;
        }
    }
}
