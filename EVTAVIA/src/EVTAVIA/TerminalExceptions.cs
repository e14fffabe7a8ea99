using System;
using System.Collections.Generic;

namespace EVTAVIA
{
    public class TerminalCommunicationException : Exception
    {
        public TerminalCommunicationException(string message) : base(message)
        {
        }
    }

    public class TerminalDataException : Exception
    {
        public TerminalDataException(string message) : base(message)
        {
        }
    }

    public class GatewayDataException : Exception
    {
        public GatewayDataException(string message) : base(message)
        {
        }
    }

    public class TerminalSDKCompatibilityException : Exception
    {
        public enum ConfigError
        {
            WRONG_PROFILE_VERSION,
            MIN_SDK_VERSION_NOT_MET,
            MIN_RBA_VERSION_NOT_MET
        }

        public List<ConfigError> ConfigErrors { get; private set; }

        public TerminalSDKCompatibilityException(string message, List<ConfigError> configErrors) : base(message)
        {
            ConfigErrors = configErrors;
        }
    }
}
