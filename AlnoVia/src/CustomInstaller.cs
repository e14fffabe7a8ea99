/*
 * Runs a bundled driver setup program during a Windows Installer install and uninstall. After
 * install, InstallSybenoDrivers resolves the install directory from the "targetdir" parameter and
 * picks a COM port number from 10 to 256 that no current serial port uses. It then starts the
 * setup with that number in its arguments and waits for it to exit, and OnAfterInstall maps the
 * exit code to nothing, a restart notice or a failed install. After uninstall the same setup runs
 * with uninstall arguments, and any nonzero result only shows a message.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace AlnoVia
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find this class and run it as a custom action.
    /// </summary>
    [RunInstaller(true)]
    public class CustomInstaller : Installer
    {
        protected const string SybenoDriverFileName = "SybenoUSBDrivers_2.60_setup.exe";
        /// <summary>
        /// Both bounds of the port search in FindUnusedCompPort are inclusive.
        /// </summary>
        protected const int MinPortNumber = 10;
        protected const int MaxPortNumber = 256;

        private int comPortNumber;
        public int ComPortNumber
        {
            get { return comPortNumber; }
            set { comPortNumber = value; }
        }

        private string installationDirectory;
        public string InstallationDirectory
        {
            get { return installationDirectory; }
            set { installationDirectory = value; }
        }

        private IContainer components;

        public CustomInstaller()
        {
            InitializeComponent();
        }

        #region Installer Methods

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);

            // The call is synchronous: InstallSybenoDrivers waits for the setup to exit before
            // this switch reads its code.
            int driverExitCode = InstallSybenoDrivers();
            switch (driverExitCode)
            {
                case 0:
                    break;
                case -1:
                    break;
                case 1:
                    MessageBox.Show("You must restart your computer to apply these changes");
                    break;
                // Only -2, also given when the setup cannot be started, fails the install. Exit
                // codes 0, -1 and any other value let it finish silently.
                case -2:
                    throw new InstallException("Error: Unable to install Sybeno USB Drivers.");
                default:
                    break;
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);

            // This must be set before UninstallSybenoDrivers runs, because that method reads
            // InstallationDirectory but never sets it.
            string currentDirectory = Context.Parameters["targetdir"];
            InstallationDirectory = Path.GetDirectoryName(currentDirectory);

            int driverExitCode = UninstallSybenoDrivers();
            switch (driverExitCode)
            {
                case 0:
                    break;
                default:
                    MessageBox.Show("Unable to remove the Sybeno USB Drivers");
                    break;
            }
        }

        #endregion


        #region Wrappers

        protected int InstallSybenoDrivers()
        {
            Process sybenoDriversProcess = new Process();

            string currentDirectory = Context.Parameters["targetdir"];
            // GetDirectoryName drops the last path segment, so a targetdir of "C:\App\" yields
            // "C:\App", while a value without a trailing separator would yield its parent folder.
            InstallationDirectory = Path.GetDirectoryName(currentDirectory);

            // The port is chosen outside the try block, so an InstallException from the search is
            // not caught here and fails the install through OnAfterInstall.
            ComPortNumber = FindUnusedCompPort();

            try
            {
                sybenoDriversProcess.StartInfo.UseShellExecute = false;
                sybenoDriversProcess.StartInfo.CreateNoWindow = true;
                sybenoDriversProcess.StartInfo.FileName = Path.Combine(InstallationDirectory, SybenoDriverFileName);
                // With port 12 the arguments become "/S /PORT=12 /leave_usbser".
                sybenoDriversProcess.StartInfo.Arguments = "/S /PORT=" + ComPortNumber + " /leave_usbser";
                sybenoDriversProcess.Start();
                sybenoDriversProcess.WaitForExit();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                // Any exception from setting up, starting or waiting on the process ends up here,
                // after its message has been shown.
                return -2;
            }

            // ExitCode is read only after WaitForExit has returned, since Process has no exit code
            // until the process ends.
            return sybenoDriversProcess.ExitCode;
        }

        /// <summary>
        /// Mirrors InstallSybenoDrivers with uninstall arguments; it relies on the caller having
        /// set InstallationDirectory, and it returns -2 if the process cannot run.
        /// </summary>
        protected int UninstallSybenoDrivers()
        {
            Process sybenoDriversProcess = new Process();

            try
            {
                sybenoDriversProcess.StartInfo.UseShellExecute = false;
                sybenoDriversProcess.StartInfo.CreateNoWindow = true;
                sybenoDriversProcess.StartInfo.FileName = Path.Combine(InstallationDirectory, SybenoDriverFileName);
                sybenoDriversProcess.StartInfo.Arguments = "/S /U";
                sybenoDriversProcess.Start();
                sybenoDriversProcess.WaitForExit();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return -2;
            }

            return sybenoDriversProcess.ExitCode;
        }

        protected int FindUnusedCompPort()
        {
            return FindUnusedCompPort(SerialPort.GetPortNames());
        }

        /// <summary>
        /// It is static and takes the port names as input, so its result depends only on its
        /// argument.
        /// </summary>
        protected static int FindUnusedCompPort(string[] currentPortNames)
        {
            int portNumber = MinPortNumber;
            bool foundUnusedPort = false;

            // With an empty list, 10 is returned without entering the loop.
            if (currentPortNames.Length > 0)
            {
                while (portNumber <= MaxPortNumber)
                {
                    // Each pass scans all names for "COM" plus the candidate number. A match bumps
                    // the candidate and restarts the scan, while reaching the last name without a
                    // match marks the candidate free. For example, {"COM1","COM10","COM11"}
                    // rejects 10 and 11, and the third pass reaches "COM11" unmatched and returns
                    // 12.
                    foreach (string portName in currentPortNames)
                    {
                        if (portName.Equals("COM" + portNumber))
                        {
                            portNumber++;
                            foundUnusedPort = false;
                            break;
                        }
                        else if (portName.Equals(currentPortNames.Last()))
                        {
                            foundUnusedPort = true;
                        }
                    }

                    if (foundUnusedPort == true)
                    {
                        break;
                    }
                }

                // Every candidate from 10 through 256 was taken, so portNumber is 257 here and the
                // install fails.
                if (!foundUnusedPort)
                {
                    throw new InstallException("Error: Unable to find an unused COM Port.");
                }
            }

            return portNumber;
        }

        #endregion


        /// <summary>
        /// This is the standard dispose pattern. The container made in InitializeComponent is
        /// released only on an explicit Dispose, and then the base Installer cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
