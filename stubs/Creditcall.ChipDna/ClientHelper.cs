// Stand-in for the ChipDNA client library (Creditcall.ChipDna, not served by NuGet) that talks to
// the local ChipDNA server process (stubs/SwIPeDeviceServer) over its socket, a command or response
// or event a line. Only the members ChipDnaOmniDevice and DeviceManager call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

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
        private TcpClient connection;
        private StreamWriter writer;
        private readonly BlockingCollection<Response> responses = new BlockingCollection<Response>();
        private readonly BlockingCollection<Action> events = new BlockingCollection<Action>();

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
            if (connection == null)
            {
                try
                {
                    connection = new TcpClient(serverAddress, port);
                }
                catch (SocketException e)
                {
                    throw new InvalidOperationException("No ChipDNA server at " + serverAddress + ":" + port, e);
                }
                writer = new StreamWriter(connection.GetStream()) { AutoFlush = true };
                new Thread(Listen) { IsBackground = true }.Start();
                new Thread(() =>
                {
                    foreach (Action raise in events.GetConsumingEnumerable())
                    {
                        raise();
                    }
                }) { IsBackground = true }.Start();
            }
            ParameterSet connect = new ParameterSet();
            connect.Add("POS_ID", posId);
            connect.Add("SECURITY_KEY", securityKey);
            return Send("ConnectAndConfigure", connect);
        }

        public Response StartTransaction(ParameterSet parameters)
        {
            return Send("StartTransaction", parameters);
        }

        public Response ConfirmTransaction(ParameterSet parameters)
        {
            return Send("ConfirmTransaction", parameters);
        }

        public Response TerminateTransaction(ParameterSet parameters)
        {
            return Send("TerminateTransaction", parameters);
        }

        public Response RequestTmsUpdate(ParameterSet parameters)
        {
            return Send("RequestTmsUpdate", parameters);
        }

        public Response ContinueSignatureVerification(ParameterSet parameters)
        {
            return Send("ContinueSignatureVerification", parameters);
        }

        public void Dispose()
        {
            if (connection != null)
            {
                connection.Close();
            }
        }

        //  One command a line, its parameters as KEY=value fields; the server answers with a Response line
        private Response Send(string command, ParameterSet parameters)
        {
            if (writer == null)
            {
                throw new InvalidOperationException("Not connected to the ChipDNA server at " + serverAddress + ":" + port);
            }
            lock (writer)
            {
                writer.WriteLine(command + Fields(parameters));
                Response response;
                if (!responses.TryTake(out response, TimeSpan.FromSeconds(60)))
                {
                    throw new TimeoutException("The ChipDNA server did not answer " + command);
                }
                return response;
            }
        }

        //  Responses go to the waiting command; events are raised by their name, in order, on a thread of
        //  their own so that a handler may send a command
        private void Listen()
        {
            try
            {
                StreamReader reader = new StreamReader(connection.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split('\t');
                    bool isEvent = fields[0] == "Event";
                    EventParameters received = new EventParameters();
                    Response response = new Response();
                    foreach (string[] field in fields.Skip(isEvent ? 2 : 1).Select(f => f.Split(new[] { '=' }, 2)))
                    {
                        received.Add(field[0], Uri.UnescapeDataString(field[1]));
                        response.Add(field[0], Uri.UnescapeDataString(field[1]));
                    }
                    if (!isEvent)
                    {
                        responses.Add(response);
                        continue;
                    }
                    FieldInfo handlers = GetType().GetField(fields[1], BindingFlags.NonPublic | BindingFlags.Instance);
                    EventHandler<EventParameters> handler = handlers == null ? null : (EventHandler<EventParameters>)handlers.GetValue(this);
                    if (handler != null)
                    {
                        events.Add(() => handler(this, received));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                EventHandler<ClientHelperErrorEventArgs> error = ErrorEvent;
                if (error != null)
                {
                    error(this, new ClientHelperErrorEventArgs(e));
                }
            }
        }

        private static string Fields(ParameterSet parameters)
        {
            return parameters == null ? "" : string.Concat(parameters.ToList().Select(p => "\t" + p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }
    }
}
