using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// One running copy per user session: a mutex named from the assembly GUID. A second start asks
    /// the first, by the registered WM_SHOWFIRSTINSTANCE message, to show itself.
    /// </summary>
    public static class SingleInstance
    {
        public static readonly int WM_SHOWFIRSTINSTANCE = RegisterMessage("WM_SHOWFIRSTINSTANCE|" + ProgramInfo.AssemblyGuidExe);

        private static Mutex mutex;

        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        [DllImport("user32")]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        public static string MutexName
        {
            get { return "Local\\" + ProgramInfo.AssemblyGuidExe; }
        }

        //  True when this is the only instance; the mutex is then held until Stop
        public static bool Start()
        {
            bool onlyInstance;
            mutex = new Mutex(true, MutexName, out onlyInstance);
            return onlyInstance;
        }

        public static void ShowFirstInstance()
        {
            try
            {
                PostMessage(HWND_BROADCAST, WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                Log.Write("Another SwIPe is running; it could not be asked to show itself:\r\n" + e.Message);
            }
        }

        public static void Stop()
        {
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex = null;
            }
        }

        //  Where user32 is missing no message is ever registered: 0 (WM_NULL) never carries this request
        private static int RegisterMessage(string message)
        {
            try
            {
                return RegisterWindowMessage(message);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return 0;
            }
        }
    }
}
