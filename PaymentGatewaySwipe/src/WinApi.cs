/*
 * Asks the Desktop Window Manager for the rectangle around a window's caption buttons and returns
 * its width; for example, Left 900 and Right 1038 give 138.
 */
using System;
using System.Runtime.InteropServices;

namespace PaymentGatewaySwipe
{
    public static class WinApi
    {
        private const int DWMWA_CAPTION_BUTTON_BOUNDS = 5;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attribute, out RECT value, int size);

        //  Width of the title bar's buttons, or null where the window manager cannot tell
        public static int? CaptionButtonsWidth(IntPtr hwnd)
        {
            try
            {
                RECT bounds;
                // The call returns zero on success; any other result, or a missing dwmapi.dll or
                // entry point caught below, ends in null.
                if (DwmGetWindowAttribute(hwnd, DWMWA_CAPTION_BUTTON_BOUNDS, out bounds, Marshal.SizeOf(typeof(RECT))) == 0)
                {
                    return bounds.Right - bounds.Left;
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
            }

            return null;
        }
    }
}
