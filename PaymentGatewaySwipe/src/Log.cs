/*
 * Appends error entries to error.log under the user's local application data folder. Each entry
 * starts with a header giving the time, app version, user, device server version and OS version.
 * Write creates the folder when needed and swallows any failure, so logging never throws to its
 * callers.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Diagnostics;

namespace PaymentGatewaySwipe
{
	internal class Log
	{
		static string logFile = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "Gateway Services/Payment Gateway Swipe/error.log" );

		/// <summary>
		/// Discards every message, so Debug calls leave no trace in the log.
		/// </summary>
		public static void Debug( String message )
        {
            return;
        }

		public static void Write(String message)
		{
			try
			{
				DirectorySecurity securitySettings = new DirectorySecurity();

				Directory.CreateDirectory( Path.GetDirectoryName( logFile ) );

				using ( StreamWriter file = new StreamWriter( logFile, true ) )
				{
					file.WriteLine( "---" + DateTime.Now.ToString() + "---" );
					file.WriteLine( "SwIPe Version: " + new AboutBox().AssemblyVersion );
					file.WriteLine( "Current User: " + TerminalInfo.username );
					file.WriteLine( "DeviceServer Version: " + GetChipDnaServerVersion() );
					file.WriteLine( "OS Version: " + Terminal.GetOSVersion() );
					file.WriteLine( message);
					file.WriteLine();
				}
			}
			catch
			{
				// very bad,
				// if the logging cannot save a log - it should not crash the application
			}
		}

		/// <summary>
		/// Falls back to unknown, so a failing version lookup does not cost the whole entry.
		/// </summary>
		private static string GetChipDnaServerVersion()
		{
			try
			{
				return ChipDnaServerProcess.GetChipDnaServerVersion();
			}
			catch
			{
				return "unknown";
			}
		}
	}
}
