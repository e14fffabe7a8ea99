/*
 * Starts, queries and stops the SwIPeDeviceServer executable provisioned in the per-user
 * directory. A static Process field holds the instance this class last started; when it is null,
 * running copies are found by process name instead. ExecuteChipDnaServer kills any running copy
 * before launching a new hidden one, and TerminateChipDnaServer kills the tracked copy or else the
 * first one found by name.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    internal class ChipDnaServerProcess
    {
        private static Process chipDnaServerProcess;
        private const string chipDnaServerFileName = "SwIPeDeviceServer.exe";

        private const string chipDnaDirectoryName = "Swipe Device";

        public static bool IsRunning
        {
            get
            { 
                return ( GetRunningChipDnaProcess() != null );
            }
        }

        private static Process GetRunningChipDnaProcess()
        {
            Process[] chipDnaServers = System.Diagnostics.Process.GetProcessesByName(
                System.IO.Path.GetFileNameWithoutExtension( chipDnaServerFileName ));
            // The lookup is by file name without extension; when several copies are running, only
            // the first is returned.
            if ( chipDnaServers.Length == 0 )
            {
                return null;
            }

            return chipDnaServers[0];
        }

        private static void ChipDnaServerProcess_Exited( object sender, EventArgs e )
        {
            Log.Debug( "ChipDNA process has terminated" );
        }

        public static void ExecuteChipDnaServer() 
        {
            if ( IsRunning )
            {
                Log.Debug( "Terminating leftover ChipDNA process prior to restarting" );
                // When no handle is tracked, Terminate falls back to a lookup by name, so a copy
                // this class did not start is also killed.
                TerminateChipDnaServer();
            }

            Log.Debug( "Starting ChipDNA process" );
            // The old handle is released before the field is replaced.
            chipDnaServerProcess?.Dispose();
            chipDnaServerProcess = new Process();
            // Exited is raised only when EnableRaisingEvents is true; its handler here only writes
            // a debug log line.
            chipDnaServerProcess.EnableRaisingEvents = true;
            chipDnaServerProcess.Exited += new EventHandler( ChipDnaServerProcess_Exited );
            // CreateNoWindow takes effect only when UseShellExecute is false, so the server starts
            // without a console window.
            chipDnaServerProcess.StartInfo.UseShellExecute = false;
            chipDnaServerProcess.StartInfo.FileName = ChipDnaDirectory.GetPathToChipDnaFile( chipDnaServerFileName );
            chipDnaServerProcess.StartInfo.CreateNoWindow = true;
            chipDnaServerProcess.Start();
        }

        public static string GetChipDnaServerVersion() 
        {
            string chipDnaServerPath = ChipDnaDirectory.GetPathToChipDnaFile( chipDnaServerFileName );
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo( chipDnaServerPath );

            // GetVersionInfo throws FileNotFoundException when the executable is absent, and
            // ProductVersion is null when the file has no version resource.
            return fileVersionInfo.ProductVersion;
        }

        public static void TerminateChipDnaServer() 
        {
            Log.Debug( "Terminating ChipDNA process" );

            if ( chipDnaServerProcess != null )
            {
                if ( !chipDnaServerProcess.HasExited )
                {
                    chipDnaServerProcess.Kill();
                }
                chipDnaServerProcess.Dispose();
                chipDnaServerProcess = null;
            }
            else
            {
                if ( IsRunning )
                {
                    Process runningProcess = GetRunningChipDnaProcess();
                    runningProcess.Kill();
                }
            }
        }
    }
}
