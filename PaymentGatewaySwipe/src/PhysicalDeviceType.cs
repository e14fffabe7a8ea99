/*
 * Lists reader models plus UnknownDevice; implicit values run from 0 for SybenoIpp320 to 8.
 */
namespace PaymentGatewaySwipe
{
    public enum PhysicalDeviceType
    {
        SybenoIpp320,
        SybenoIsc250,
        SybenoIsc480,
        SybenoLane3000,
        SybenoLane5000,
        SybenoLane7000,
        VerifoneMx915,
        VerifoneVx820,
        UnknownDevice
    }
}
