/*
 * Decides which SDK should drive the attached Sybeno reader. It opens a serial connection through
 * the gateway SDK library, reads the reader's configuration versions and compares the description
 * entry with two known values. The port is configured only when the library is not already
 * connected, using the COM port from the registry and the fixed line settings below. The reader is
 * put to sleep as soon as the versions are read, and a failure to connect or to match yields
 * Unknown.
 */
using EVTAVIA;
using RBA_SDK;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Asks a connected Sybeno reader which SDK its configuration belongs to, by reading the
    /// configuration description over the serial port.
    /// </summary>
    class SybenoDeviceClassifier
    {
        /// <summary>
        /// Serial line settings passed unchanged to setComPortInfo: 115200 baud, 8 data bits and 1
        /// stop bit, with parity and flow-control values of 0.
        /// </summary>
        private const uint ComBaudRate = 115200;
        private const uint ComDatabits = 8;
        private const uint ComParity = 0;
        private const uint ComStpBits = 1;
        private const uint ComFlowControl = 0;

        /// <summary>
        /// Descriptions are compared by exact string equality, case and spacing included.
        /// </summary>
        private const string GatewaySdkTerminalConfigDescription = "DEFAULT CONFIG";
        private const string ChipDnaTerminalConfigDescription = "";

        public SdkVersion GetSdkToUseForConnectedDevice()
        {
            Log.Debug("Connecting to GW SDK to check device config.");
            CylelorSybenoDeviceCom comLibrary = new CylelorSybenoDeviceCom();

            if ( comLibrary.getCommState() != termState.connected )
            {
                setComPortConfigurations( comLibrary );
            }

            if ( comLibrary.connect() )
            {
                Log.Debug("Connected to GW SDK.");
                var configVersions = comLibrary.getConfigVersions();           

                Log.Debug("Disconnecting GW SDK");
                // The reader is put to sleep on every successful connect, before the comparison
                // and whatever it gives.
                comLibrary.sleepTerm();

                if ( configVersions.Count > 0 )
                {
                    configVersions.TryGetValue(
                        CylelorSybenoDeviceCom.CYLELOR_DEVICE_CONFIG_VAR.DESCRIPTION,
                        out string configDescription );

                    // A missing description entry, or a description matching neither constant,
                    // falls through to Unknown.
                    if ( configDescription == GatewaySdkTerminalConfigDescription )
                    {
                        Log.Debug("Card reader configured for GW");
                        return SdkVersion.Legacy;
                    }
                    else if ( configDescription == ChipDnaTerminalConfigDescription )
                    {
                        Log.Debug("Card reader configured for ChipDNA");
                        return SdkVersion.ChipDna;
                    }
                }
            }

            return SdkVersion.Unknown;
        }

        protected string findComPort()
        {
            return DeviceSybeno.GetComPortFromRegistry();
        }

        /// <summary>
        /// Returns true only when a COM port was found and initializeDevice reported ERROR_ID.NONE.
        /// The port settings are applied only after that initialization succeeds.
        /// </summary>
        protected bool setComPortConfigurations(CylelorSybenoDeviceCom cylelorComLibrary)
        {
            var comPort = findComPort();
            if (comPort != null)
            {
                ERROR_ID errorId = cylelorComLibrary.initializeDevice(null, null);
                if (errorId == ERROR_ID.NONE)
                {
                    cylelorComLibrary.setComPortInfo(comPort, ComBaudRate, ComDatabits, ComParity, ComStpBits, ComFlowControl);
                    return true;
                }
            }

            return false;
        }
    }
}
