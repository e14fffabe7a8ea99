using System;
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Only one copy runs: a second start brings the first window forward and exits without
            // showing its own.
            if (!SingleInstance.Start())
            {
                SingleInstance.ShowFirstInstance();
                return;
            }

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Authenticate());
            }
            finally
            {
                SingleInstance.Stop();
            }
        }
    }
}
