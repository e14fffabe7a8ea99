namespace PaymentGatewaySwipe
{
    /// <summary>
    /// A supported USB device: its name, vendor and product ids (hex text) and its type.
    /// </summary>
    public class UsbDevice
    {
        public string Name { get; set; }
        public string VID { get; set; }
        public string PID { get; set; }
        public PhysicalDeviceType Type { get; set; }
    }
}
