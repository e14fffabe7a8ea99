using PaymentGatewaySwipe.GatewayCommunication;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Class to handle the SwIPe device's configuration file.
    /// </summary>
    class ConfigureChipDnaDevices
    {
        #region Nested Enum

        /// <summary>
        /// These Nodes are located in the SWIPE device configuration settings file.
        /// </summary>
        private enum ConfigurationNodes
        {
            /// <summary>
            /// Each name is written with ToString() as the XML element name, so renaming a member
            /// changes which element is read or written.
            /// </summary>
            ApplicationIdentifier,
            Id,
            Socket,
            TerminalId,
            Model,
            Port,
            Baudrate
        }

        #endregion

        #region Constants

        // About the Configuration file
        private const string configurationFileName = "SwIPeDevice.config.xml";
        private const string applicationIdentifier = "SWIPE";
        /// <summary>
        /// Written to the Baudrate element as its decimal text, "115200".
        /// </summary>
        private const uint comBaudRate = 115200;

        private const string developmentServerUrlTms = "https://dev.cardeasexml.com:22443";
        private const string productionServerUrlTms = "https://tms.cardeasexml.com";
        private const string stagingServerUrlTms = "https://testtms.cardeasexml.com";

        private const string developmentServerUrlRegistration = "https://dev.cardeasexml.com:44302/gw.cex";
        private const string productionServerUrlRegistration = "https://live.cardeasexml.com/gw.cex";
        private const string stagingServerUrlRegistration = "https://test.cardeasexml.com/gw.cex";

        #endregion

        #region Variables

        private readonly string comPortNumber;
        private readonly string deviceModel;
        private string serverUrlTms;
        private string serverUrlRegistration;

        private ConfigFileParser configFileParser;

        private readonly string configurationFilePath;
        private readonly AccountStatusRequest.AccountStatus accountStatus;

        private readonly bool isTestModeEnabled;

        #endregion

        /// <summary>
        /// Constructor. Initializes application configurations.
        /// </summary>
        public ConfigureChipDnaDevices(
            string comPortNumber,
            string deviceModel,
            AccountStatusRequest.AccountStatus accountStatus,
            bool isTestModeEnabled)
        {
            this.comPortNumber = comPortNumber;
            this.deviceModel = deviceModel;
            this.accountStatus = accountStatus;
            this.isTestModeEnabled = isTestModeEnabled;

            // Production is the default; only SetServerToStagingWhenInTestMode moves these to
            // staging, and only when the file is not already on a development server.
            serverUrlTms = productionServerUrlTms;
            serverUrlRegistration = productionServerUrlRegistration;

            configurationFilePath = ChipDnaDirectory.GetPathToChipDnaFile(configurationFileName);

            // The file is parsed once here, so the development-server check reads the state at
            // construction, not any later edits made by another process.
            configFileParser = new ConfigFileParser(configurationFilePath);
        }

        /// <summary>
        /// Updates the configuration values in the SwIPe configuration file.
        /// </summary>
        public void UpdateDeviceConfigurationFile(string deviceSerialNumber)
        {
            configFileParser.SetElementValueByName(ConfigurationNodes.ApplicationIdentifier.ToString(), applicationIdentifier);
            configFileParser.SetElementValueByName(ConfigurationNodes.Model.ToString(), deviceModel);
            configFileParser.SetElementValueByName(ConfigurationNodes.Id.ToString(), deviceSerialNumber);
            configFileParser.SetElementValueByName(ConfigurationNodes.Port.ToString(), comPortNumber);
            configFileParser.SetElementValueByName(ConfigurationNodes.Baudrate.ToString(), comBaudRate.ToString());

            // A development server URL already in the file (either the TMS or registration one) is
            // kept: the staging switch is skipped and the fields take the values read from the
            // file, so SetServerInConfig writes them back unchanged.
            if (!IsConfigSetToDevServerUrl())
            {
                SetServerToStagingWhenInTestMode();
            }
            else
            {
                serverUrlTms = GetServerUrlTms();
                serverUrlRegistration = GetServerUrlRegistration();
            }

            configFileParser.SetServerInConfig(serverUrlTms, serverUrlRegistration);

            // Nothing reaches disk until this save; the element writes above only change the
            // in-memory document.
            configFileParser.XmlDocument.Save(configurationFilePath);
        }

        /// <summary>
        /// Returns true if currently using dev server url tms or registration.
        /// </summary>
        private bool IsConfigSetToDevServerUrl()
        {
            return (string.Equals(GetServerUrlTms(), developmentServerUrlTms) || string.Equals(GetServerUrlRegistration(), developmentServerUrlRegistration));
        }

        /// <summary>
        /// Set the server Url variable to staging server if account status is test or test mode is enabled.
        /// </summary>
        private void SetServerToStagingWhenInTestMode()
        {
            bool isProductionUrlServer = true;

            // A Closed account never goes to staging, even with a Test status or test mode on; it
            // stays on production.
            if (accountStatus == AccountStatusRequest.AccountStatus.Test || isTestModeEnabled)
            {
                // Controls server that is used for testing an account that has a test status.
                if (accountStatus != AccountStatusRequest.AccountStatus.Closed)
                {
                    isProductionUrlServer = false;
                }
            }

            if (!isProductionUrlServer)
            {
                serverUrlTms = stagingServerUrlTms;
                serverUrlRegistration = stagingServerUrlRegistration;
            }
        }

        /// <summary>
        /// Returns the terminal Id, read from a config file.
        /// </summary>
        public string GetTerminalIdFromConfig()
        {
            return configFileParser.TerminalId;
        }

        public string GetServerAdressFromConfig()
        {
            return configFileParser.ConnectAddress;
        }

        public string GetDeviceSerialNumberFromConfig()
        {
            return configFileParser.DeviceSerialNumber;
        }

        public int GetServerPortFromConfig()
        {
            // A missing or non-numeric port yields 0 rather than an exception, so callers must
            // treat 0 as "no port configured".
            int.TryParse(configFileParser.ConnectionPort, out var port);
            return port;
        }

        public string GetPosIdFromConfig()
        {
            return configFileParser.PosId;
        }

        public string GetServerUrlTms()
        {
            return configFileParser.ServerUrlTms;
        }

        public string GetServerUrlRegistration()
        {
            return configFileParser.ServerUrlRegistration;
        }
    }
}
