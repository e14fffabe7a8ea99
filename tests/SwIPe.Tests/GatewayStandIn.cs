/*
 * Shared by the "gateway" collection, so one gateway process serves every test class in it, and
 * xUnit runs those classes one after another. The constructor finds the gateway built for the same
 * configuration as the tests and deletes its log of received posts. It then starts the gateway
 * with dotnet on a free port, waits until the port accepts connections, adds the gateway's
 * certificate to the user store with cert-sync, and points the three settings that hold the
 * gateway address at it. Dispose kills the process and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PaymentGatewaySwipe;
using Xunit;

namespace SwIPe.Tests
{
    /// <summary>
    /// Starts the gateway stand-in on a free localhost port, makes Mono trust its certificate and
    /// points the program at it.
    /// </summary>
    public sealed class GatewayStandIn : IDisposable
    {
        private readonly Process process;

        public string Folder { get; private set; }
        public string Host { get; private set; }

        public GatewayStandIn()
        {
            // The configuration is the name of the folder above the base directory, so the gateway
            // is taken from the same build configuration.
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "Gateway", "bin", configuration, "net10.0"));
            File.Delete(Path.Combine(Folder, "received.log"));
            int port = FreePort();
            Host = "localhost:" + port;
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(Folder, "Gateway.dll") + "\" --urls https://" + Host) { UseShellExecute = false });

            // Polls every 200 ms, at most 150 times (about 30 s), and carries on after that either
            // way.
            for (int i = 0; i < 150 && !Listening(port); i++)
            {
                Thread.Sleep(200);
            }
            Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + Path.Combine(Folder, "cert.pem") + "\"") { UseShellExecute = false }).WaitForExit();

            GatewayInfo.gatewayUrl = Host;
            Environment.SetEnvironmentVariable("SWIPE_STANDIN_GATEWAY", Host);
            Authenticate.queryUri = "https://" + Host + "/api/query.php";
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped again so the
            // gateway can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Listening(int port)
        {
            try
            {
                // Connecting succeeds only once something accepts on the port; a refused
                // connection throws SocketException.
                using (new TcpClient("localhost", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    [CollectionDefinition("gateway")]
    public class GatewayCollection : ICollectionFixture<GatewayStandIn>
    {
    }
}
