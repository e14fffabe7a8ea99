// Stand-in for the Sybeno USB driver setup (SybenoUSBDrivers_2.60_setup.exe) that the installer runs.
// It appends the arguments it was started with to SybenoUSBDrivers.log beside it and ends with the
// exit code in the environment variable SWIPE_STANDIN_DRIVER_EXIT (0 when unset).
using System;
using System.IO;

static class Setup
{
    static int Main(string[] args)
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        File.AppendAllText(Path.Combine(folder, "SybenoUSBDrivers.log"), string.Join(" ", args) + Environment.NewLine);
        return Convert.ToInt32(Environment.GetEnvironmentVariable("SWIPE_STANDIN_DRIVER_EXIT") ?? "0");
    }
}
