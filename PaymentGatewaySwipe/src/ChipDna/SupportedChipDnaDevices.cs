using System.Collections.Generic;
using PaymentGatewaySwipe;

namespace PaymentGatewaySwipe.ChipDna
{
    class SupportedChipDnaDevices
    {
        /// <summary>
        /// Builds a new dictionary on each call, so callers may change it freely. SybenoIsc480
        /// and UnknownDevice have no entry, so lookups by those keys fail.
        /// </summary>
        public static Dictionary<PhysicalDeviceType, string> GetChipDnaDeviceModelByType()
        {
            return new Dictionary<PhysicalDeviceType, string>
            {
                { PhysicalDeviceType.SybenoIpp320, "Sybeno-iPP320-RBA" },
                { PhysicalDeviceType.SybenoIsc250, "Sybeno-iSC250-RBA" },
                { PhysicalDeviceType.SybenoLane3000, "Sybeno-Lane-3000-UPP" },
                { PhysicalDeviceType.SybenoLane5000, "Sybeno-Lane-5000-UPP" },
                { PhysicalDeviceType.SybenoLane7000, "Sybeno-Lane-7000-UPP" },
                { PhysicalDeviceType.VerifoneMx915, "VeriFone-Mx915-XPI" },
                { PhysicalDeviceType.VerifoneVx820, "VeriFone-Vx820-XPI" }
            };
        }
    }
}
