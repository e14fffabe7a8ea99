// Stand-in for the ChipDNA client library (Creditcall.ChipDna, not served by NuGet) that talks to
// the local ChipDNA server process. Only the members ChipDnaOmniDevice and DeviceManager call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Creditcall.ChipDna
{
    public class Parameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class ParameterSet
    {
        private readonly List<Parameter> parameters = new List<Parameter>();

        public void Add(string key, string value)
        {
            parameters.Add(new Parameter { Key = key, Value = value });
        }

        public void Add(ParameterSet set)
        {
            parameters.AddRange(set.parameters);
        }

        public bool GetValue(string key, out string value)
        {
            Parameter found = parameters.FirstOrDefault(p => p.Key == key);
            value = found == null ? null : found.Value;
            return found != null;
        }

        public List<Parameter> ToList()
        {
            return new List<Parameter>(parameters);
        }
    }

    public class Response : ParameterSet
    {
    }

    public class EventParameters : EventArgs
    {
        private readonly ParameterSet parameters = new ParameterSet();

        public void Add(string key, string value)
        {
            parameters.Add(key, value);
        }

        public bool GetValue(string key, out string value)
        {
            return parameters.GetValue(key, out value);
        }

        public List<Parameter> ToList()
        {
            return parameters.ToList();
        }
    }

    public class ClientHelperErrorEventArgs : EventArgs
    {
        public ClientHelperErrorEventArgs(Exception raisedException)
        {
            RaisedException = raisedException;
        }

        public Exception RaisedException { get; private set; }
    }

    public enum ValidationErrorCode
    {
        DuplicateOrderId
    }

    public enum PaymentEngineErrorCode
    {
        InvalidMerchantPemKey,
        MerchantVerificationFailed,
        InvalidTerminalInitialization,
        TransactionRejectedByMerchant,
        TransactionConfirmationFailed,
        OperationCancelled
    }

    public enum PaymentDeviceErrorCode
    {
        PinProcessingFailure,
        VoiceReference,
        CustomerRejectedAmount,
        CustomerCanceled,
        UserCancel,
        CardRemoved,
        CardCompletionError,
        TransactionTimeout
    }

    public class ClientHelper : IDisposable
    {
        private readonly string posId;
        private readonly string serverAddress;
        private readonly int port;
        private readonly string securityKey;

        public ClientHelper(string posId, string serverAddress, int port, string certificate, string securityKey)
        {
            this.posId = posId;
            this.serverAddress = serverAddress;
            this.port = port;
            this.securityKey = securityKey;
        }

        public event EventHandler<EventParameters> CardDetailsEvent;
        public event EventHandler<EventParameters> CardNotificationEvent;
        public event EventHandler<EventParameters> ConfigurationUpdateEvent;
        public event EventHandler<EventParameters> ConnectAndConfigureEvent;
        public event EventHandler<EventParameters> DccRateInformationEvent;
        public event EventHandler<EventParameters> DeferredAuthorizationEvent;
        public event EventHandler<EventParameters> OpenPassThruSessionResponseEvent;
        public event EventHandler<EventParameters> PaymentDeviceAvailabilityChangeEvent;
        public event EventHandler<EventParameters> SendPassThruCommandResponseEvent;
        public event EventHandler<EventParameters> TmsUpdateEvent;
        public event EventHandler<EventParameters> TransactionFinishedEvent;
        public event EventHandler<EventParameters> TransactionPauseEvent;
        public event EventHandler<EventParameters> TransactionUpdateEvent;
        public event EventHandler<EventParameters> UpdateTransactionParametersFinishedEvent;
        public event EventHandler<EventParameters> VoiceReferralEvent;
        public event EventHandler<EventParameters> SignatureVerificationRequestedEvent;
        public event EventHandler<ClientHelperErrorEventArgs> ErrorEvent;

        public Response ConnectAndConfigure(ParameterSet parameters)
        {
            throw NoServer();
        }

        public Response StartTransaction(ParameterSet parameters)
        {
            throw NoServer();
        }

        public Response ConfirmTransaction(ParameterSet parameters)
        {
            throw NoServer();
        }

        public Response TerminateTransaction(ParameterSet parameters)
        {
            throw NoServer();
        }

        public Response RequestTmsUpdate(ParameterSet parameters)
        {
            throw NoServer();
        }

        public Response ContinueSignatureVerification(ParameterSet parameters)
        {
            throw NoServer();
        }

        public void Dispose()
        {
        }

        private Exception NoServer()
        {
            return new InvalidOperationException("No ChipDNA server at " + serverAddress + ":" + port);
        }
    }
}
