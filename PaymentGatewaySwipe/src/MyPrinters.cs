/*
 * Exposes the Windows SetDefaultPrinter API; on false, Marshal.GetLastWin32Error gives the error
 * code.
 */
using System;
using System.Runtime.InteropServices;

namespace PaymentGatewaySwipe
{
    public static class myPrinters
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(String Name);
    }
}
