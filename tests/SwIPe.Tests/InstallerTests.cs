/*
 * Derives from CustomInstaller so the tests can call its protected members directly: the COM port
 * search and the after-install and after-uninstall hooks. The second test copies the built driver
 * setup program into a temp target folder, runs both hooks, and expects one line per run with its
 * arguments in the log next to the program. It then deletes the program to check how each hook
 * copes without it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using AlnoVia;
using Xunit;

namespace SwIPe.Tests
{
    public class InstallerTests : CustomInstaller
    {
        [Fact]
        public void FreePortIsTheLowestFromTenNotInUse()
        {
            // The search starts at 10: with nothing taken it returns 10, with COM10 and COM11
            // taken it returns 12, and ports below 10 are ignored.
            Assert.Equal(10, FindUnusedCompPort(new string[0]));
            Assert.Equal(12, FindUnusedCompPort(new[] { "COM10", "COM11", "COM3" }));
            Assert.Equal(10, FindUnusedCompPort(new[] { "COM1", "COM9" }));
            // The 247 names run from COM10 to COM256 and fill the whole range, so the search
            // throws InstallException.
            string[] allTaken = new string[247];
            for (int i = 0; i < allTaken.Length; i++)
            {
                allTaken[i] = "COM" + (i + 10);
            }
            Assert.Throws<InstallException>(() => FindUnusedCompPort(allTaken));
        }

        [Fact]
        public void InstallAndUninstallRunTheDriverSetupFromTheTargetFolder()
        {
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(target);
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            File.Copy(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "SybenoUSBDrivers", "bin", configuration, "net48", SybenoDriverFileName)), Path.Combine(target, SybenoDriverFileName));

            // Mono's InstallContext keeps the switch prefix in the name, so the parameter is given without it
            Context = new InstallContext(null, new[] { "targetdir=" + target + Path.DirectorySeparatorChar });
            OnAfterInstall(new Hashtable());
            OnAfterUninstall(new Hashtable());

            string[] runs = File.ReadAllLines(Path.Combine(target, "SybenoUSBDrivers.log"));
            // Install passes the chosen ComPortNumber and uninstall runs with /S /U; the lines are
            // in the order the runs happened.
            Assert.Equal(new[] { "/S /PORT=" + ComPortNumber + " /leave_usbser", "/S /U" }, runs);
            Assert.Equal(target, InstallationDirectory);

            // With no driver setup in the folder, install fails for the drivers and uninstall carries on
            File.Delete(Path.Combine(target, SybenoDriverFileName));
            SaleTests.ClosingMessageBoxes(() =>
            {
                // Only install fails for the missing program; uninstall must complete without
                // throwing.
                Assert.Equal("Error: Unable to install Sybeno USB Drivers.", Assert.Throws<InstallException>(() => OnAfterInstall(new Hashtable())).Message);
                OnAfterUninstall(new Hashtable());
            });
            Directory.Delete(target, true);
        }
    }
}
