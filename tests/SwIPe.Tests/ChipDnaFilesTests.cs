/*
 * Checks ChipDNA file handling against real files: how ConfigureChipDnaDevices rewrites the device
 * configuration for an account status, and how ChipDnaDeviceFiles.EnsureProvisioned copies
 * template files into a user folder. The first test works on the real user configuration and puts
 * back its earlier content when done. The second uses two fresh temp folders, deleted at the end.
 * Two helpers load the written XML again to read element text.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using PaymentGatewaySwipe;
using PaymentGatewaySwipe.GatewayCommunication;
using Xunit;

namespace SwIPe.Tests
{
    public class ChipDnaFilesTests
    {
        [Fact]
        public void ConfigurationPointsTestAccountsAtStagingAndOthersAtProduction()
        {
            string config = ChipDnaDirectory.GetPathToChipDnaFile("SwIPeDevice.config.xml");
            Directory.CreateDirectory(ChipDnaDirectory.GetUserDirectory());
            // Saves any existing configuration for the finally block; null means there was none,
            // and then the file copied from the template stays behind.
            string kept = File.Exists(config) ? File.ReadAllText(config) : null;
            try
            {
                File.Copy(Path.Combine(ChipDnaDirectory.GetTemplateDirectory(), "SwIPeDevice.config.xml"), config, true);
                // The address pair follows the account status: Test gives the two test addresses
                // asserted below, Closed with the last argument true gives the live ones.
                ConfigureChipDnaDevices staging = new ConfigureChipDnaDevices("COM7", "Sybeno-Lane-3000-UPP", AccountStatusRequest.AccountStatus.Test, false);
                staging.UpdateDeviceConfigurationFile("123456789");
                Assert.Equal(new[] { "https://testtms.cardeasexml.com", "https://test.cardeasexml.com/gw.cex" }, Urls(config));
                Assert.Equal("COM7", Element(config, "Port"));
                Assert.Equal("123456789", Element(config, "Id"));
                // Server address and port are read back from the same file, as copied from the
                // template.
                Assert.Equal("localhost", staging.GetServerAdressFromConfig());
                Assert.Equal(1869, staging.GetServerPortFromConfig());

                new ConfigureChipDnaDevices("COM7", "Sybeno-Lane-3000-UPP", AccountStatusRequest.AccountStatus.Closed, true).UpdateDeviceConfigurationFile("123456789");
                Assert.Equal(new[] { "https://tms.cardeasexml.com", "https://live.cardeasexml.com/gw.cex" }, Urls(config));

                //  A file already pointing at the development server keeps the addresses it holds
                File.WriteAllText(config, File.ReadAllText(config).Replace("https://tms.cardeasexml.com", "https://dev.cardeasexml.com:22443"));
                // A Test account again, but the first address is kept as the development one
                // written just above, while the second stays live.
                new ConfigureChipDnaDevices("COM7", "Sybeno-Lane-3000-UPP", AccountStatusRequest.AccountStatus.Test, false).UpdateDeviceConfigurationFile("123456789");
                Assert.Equal(new[] { "https://dev.cardeasexml.com:22443", "https://live.cardeasexml.com/gw.cex" }, Urls(config));
            }
            finally
            {
                if (kept != null)
                {
                    File.WriteAllText(config, kept);
                }
            }
        }

        [Fact]
        public void ProvisioningCopiesTheServerAndReplacesOnlyADamagedConfiguration()
        {
            string template = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string user = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(template);
            foreach (string file in new[] { "SwIPeDeviceServer.exe", "SwIPeDeviceServer.exe.config", "ChipDNA.log4net.config", "SwIPeDevice.config.xml" })
            {
                File.WriteAllText(Path.Combine(template, file), "<template/>");
            }

            // An empty list means no warnings; this first call fills the user folder, checked
            // through the server executable's contents.
            Assert.Empty(ChipDnaDeviceFiles.EnsureProvisioned(template, user));
            Assert.Equal("<template/>", File.ReadAllText(Path.Combine(user, "SwIPeDeviceServer.exe")));

            File.WriteAllText(Path.Combine(user, "SwIPeDevice.config.xml"), "<merchant/>");
            // A readable configuration the merchant already has is kept, not overwritten by the
            // template.
            Assert.Empty(ChipDnaDeviceFiles.EnsureProvisioned(template, user));
            Assert.Equal("<merchant/>", File.ReadAllText(Path.Combine(user, "SwIPeDevice.config.xml")));

            // Unparseable XML is what triggers replacement, reported by a warning starting with
            // "Replacing".
            File.WriteAllText(Path.Combine(user, "SwIPeDevice.config.xml"), "<damaged");
            Assert.Contains(ChipDnaDeviceFiles.EnsureProvisioned(template, user), w => w.StartsWith("Replacing"));
            Assert.Equal("<template/>", File.ReadAllText(Path.Combine(user, "SwIPeDevice.config.xml")));

            Directory.Delete(template, true);
            Directory.Delete(user, true);
        }

        private static string[] Urls(string config)
        {
            XmlDocument document = new XmlDocument();
            document.Load(config);
            // Returns every Url element's text in document order, so the assertions also fix which
            // address comes first.
            return document.GetElementsByTagName("Url").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        private static string Element(string config, string name)
        {
            XmlDocument document = new XmlDocument();
            document.Load(config);
            // Takes only the first element of that name and throws if there is none.
            return document.GetElementsByTagName(name)[0].InnerText;
        }
    }
}
