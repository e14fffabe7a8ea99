using System;
using System.Text;

namespace EVTAVIA
{
    public static class BinaryUtil
    {
        public static string ByteArrayToHexString(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                // Two lowercase digits per byte, e.g. 0x0A gives "0a".
                hex.Append(b.ToString("x2"));
            }
            return hex.ToString();
        }

        public static int GetHexVal(char hex)
        {
            // A non-hex character throws FormatException.
            return Convert.ToInt32(hex.ToString(), 16);
        }
    }
}
