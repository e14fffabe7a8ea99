// Stand-in for the ChipDNA server (SwIPeDeviceServer.exe, the card-terminal server the program starts
// from its "Swipe Device" folder; not to be had here). It listens on the socket named in
// SwIPeDevice.config.xml beside it (the file named in its .exe.config), logs to the file named in
// ChipDNA.log4net.config, and plays the ChipDNA terminal listed in SWIPE_STANDIN_DEVICES (a Lane
// 3000 is 0B00:0084) for the Creditcall.ChipDna client stand-in. Its line protocol: a command or
// "Response" or "Event<TAB>name", then KEY=value fields (values URL-escaped), tab-separated.
// - ConnectAndConfigure checks the security key against the gateway (SWIPE_STANDIN_GATEWAY, the
//   gateway stand-in's host): an unknown key is MerchantVerificationFailed. The terminal (answering a
//   second later) is available when its id (its USB id read as a number) is the configured one;
//   otherwise DeviceIdMismatch with the right id.
// - StartTransaction takes the card in SWIPE_STANDIN_CARD (waiting for the file) and sends a sale,
//   or an authorisation without AUTO_CONFIRM, to the gateway (with PAN_KEY_ENTRY=True keyed in:
//   number, expiry and a "cvv=" line's CVV); a card with "cvm=signature" has the signature verified
//   and its image returned; TransactionFinishedEvent carries the gateway's result.
//   A REFERENCE used before is DuplicateOrderId; TerminateTransaction ends a waiting one as
//   OperationCancelled.
// - RequestTmsUpdate answers with TmsUpdateEvent and the terminal's availability.
// Under Mono it serves from a copy of the runtime named SwIPeDeviceServer, so that the program finds
// it by that name as it does on Windows, and ends when the process the program started ends.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace SwIPeDeviceServer
{
    internal static class Program
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static string logFile;
        private static XElement configuration;
        private static TextWriter client;
        private static string securityKey;
        private static readonly HashSet<string> references = new HashSet<string>();
        private static volatile bool cancelled;
        private static readonly ManualResetEventSlim signatureChecked = new ManualResetEventSlim();
        private static bool signatureAccepted;

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, int mode);

        [DllImport("libc")]
        private static extern int getppid();

        private static void Main()
        {
            //  Under Mono a process is named after its runtime, and the program finds the server by its
            //  name: the server runs in a copy of the runtime named like it, for as long as the process
            //  the program started lives
            string parent = Environment.GetEnvironmentVariable("SWIPE_STANDIN_SERVER_PARENT");
            if (Environment.OSVersion.Platform == PlatformID.Unix && parent == null)
            {
                string runtime = Path.Combine(Path.GetTempPath(), "SwIPeDeviceServer-runtime", "SwIPeDeviceServer");
                if (!File.Exists(runtime))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(runtime));
                    File.Copy("/proc/self/exe", runtime);
                    chmod(runtime, Convert.ToInt32("755", 8));
                }
                ProcessStartInfo named = new ProcessStartInfo(runtime, "\"" + Assembly.GetEntryAssembly().Location + "\"") { UseShellExecute = false };
                named.EnvironmentVariables["SWIPE_STANDIN_SERVER_PARENT"] = Process.GetCurrentProcess().Id.ToString();
                Process.Start(named).WaitForExit();
                return;
            }
            if (parent != null)
            {
                new Thread(() =>
                {
                    while (getppid().ToString() == parent)
                    {
                        Thread.Sleep(500);
                    }
                    Environment.Exit(0);
                }) { IsBackground = true }.Start();
            }
            logFile = Path.Combine(Folder, XDocument.Load(Path.Combine(Folder, "ChipDNA.log4net.config")).Descendants("file").First().Attribute("value").Value);
            configuration = XDocument.Load(Path.Combine(Folder, ConfigurationManager.AppSettings["DeviceConfiguration"])).Root;
            string[] socket = configuration.Element("Socket").Value.Split(':');
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(socket[1]));
            listener.Start();
            Log("listening on " + socket[1]);
            while (true)
            {
                TcpClient connection = listener.AcceptTcpClient();
                new Thread(() => Serve(connection)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient connection)
        {
            using (StreamReader reader = new StreamReader(connection.GetStream()))
            using (StreamWriter writer = new StreamWriter(connection.GetStream()) { AutoFlush = true })
            {
                client = writer;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Log("> " + line);
                    string[] fields = line.Split('\t');
                    Dictionary<string, string> parameters = fields.Skip(1).Select(f => f.Split(new[] { '=' }, 2))
                        .ToDictionary(f => f[0], f => Uri.UnescapeDataString(f[1]));
                    Send("Response", Answer(fields[0], parameters));
                }
            }
        }

        private static Dictionary<string, string> Answer(string command, Dictionary<string, string> parameters)
        {
            Dictionary<string, string> response = new Dictionary<string, string>();
            switch (command)
            {
                case "ConnectAndConfigure":
                    securityKey = parameters["SECURITY_KEY"];
                    if (Gateway("query.php", new NameValueCollection { { "report_type", "profile" } }).Contains("Authentication Failed"))
                    {
                        response["ERRORS"] = "MerchantVerificationFailed";
                        break;
                    }
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        Send("Event\tConnectAndConfigureEvent", new Dictionary<string, string>());
                        Thread.Sleep(1000);
                        SendAvailability();
                    });
                    break;
                case "RequestTmsUpdate":
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        Send("Event\tTmsUpdateEvent", new Dictionary<string, string> { { "TMS_UPDATE_RESULT", "Completed" } });
                        SendAvailability();
                    });
                    break;
                case "StartTransaction":
                    if (!references.Add(parameters["REFERENCE"]))
                    {
                        response["ERRORS"] = "DuplicateOrderId";
                        break;
                    }
                    cancelled = false;
                    signatureChecked.Reset();
                    new Thread(() => Transact(parameters)) { IsBackground = true }.Start();
                    break;
                case "TerminateTransaction":
                    cancelled = true;
                    signatureChecked.Set();
                    break;
                case "ContinueSignatureVerification":
                    signatureAccepted = parameters["SIGNATURE_VERIFICATION_RESULT"] == "true";
                    signatureChecked.Set();
                    break;
            }
            return response;
        }

        //  The terminal listed in SWIPE_STANDIN_DEVICES; its id is its USB id as a number, e.g. 0B00:0084 is 184549508
        private static void SendAvailability()
        {
            string listed = (Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") ?? "").Split(',')
                .Select(d => d.Trim().Split('=')[0]).FirstOrDefault(d => d.StartsWith("0B00:", StringComparison.OrdinalIgnoreCase) || d.StartsWith("11CA:", StringComparison.OrdinalIgnoreCase));
            string id = listed == null ? null : Convert.ToUInt32(listed.Replace(":", ""), 16).ToString();
            XElement terminal = configuration.Element("Terminal");
            Dictionary<string, string> availability = new Dictionary<string, string>
            {
                { "IS_AVAILABLE", (id != null && id == terminal.Element("Id").Value).ToString().ToLower() },
                { "PAYMENT_DEVICE_MODEL", terminal.Element("Model").Value }
            };
            if (id != null && id != terminal.Element("Id").Value)
            {
                availability["AVAILABILITY_ERROR"] = "DeviceIdMismatch";
                availability["AVAILABILITY_ERROR_INFORMATION"] = "<PaymentDeviceAvailabilityErrorInformation><Name>PHYSICAL_DEVICE_ID</Name><Value>" + id + "</Value></PaymentDeviceAvailabilityErrorInformation>";
            }
            Send("Event\tPaymentDeviceAvailabilityChangeEvent", availability);
        }

        private static void Transact(Dictionary<string, string> parameters)
        {
            string cardFile = Environment.GetEnvironmentVariable("SWIPE_STANDIN_CARD");
            string[] card = new string[0];
            while (!cancelled && card.Count(l => l.StartsWith(";")) != 1)
            {
                card = (CardFile.ReadWhole(cardFile) ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
            Dictionary<string, string> finished = new Dictionary<string, string> { { "REFERENCE", parameters["REFERENCE"] } };
            if (cancelled)
            {
                finished["ERRORS"] = "OperationCancelled";
                Send("Event\tTransactionFinishedEvent", finished);
                return;
            }
            Send("Event\tCardNotificationEvent", new Dictionary<string, string> { { "CARD_NOTIFICATION", "CardPresented" } });

            string track2 = card.First(l => l.StartsWith(";"));
            bool sale = parameters.ContainsKey("AUTO_CONFIRM") && parameters["AUTO_CONFIRM"] == "true";
            NameValueCollection sent = new NameValueCollection
            {
                { "type", sale ? "sale" : "auth" },
                { "amount", (decimal.Parse(parameters["AMOUNT"]) / 100).ToString("0.00") },
                { "order_id", parameters["REFERENCE"] }
            };
            if (parameters.ContainsKey("PAN_KEY_ENTRY") && parameters["PAN_KEY_ENTRY"] == "True")
            {
                //  Keyed in on the terminal: the number, the expiry as MMYY and the CVV, no track
                string[] keyed = track2.Trim(';', '?').Split('=');
                sent.Add("ccnumber", keyed[0]);
                sent.Add("ccexp", keyed[1].Substring(2, 2) + keyed[1].Substring(0, 2));
                sent.Add("cvv", card.Where(l => l.StartsWith("cvv=")).Select(l => l.Substring(4)).FirstOrDefault() ?? "");
            }
            else
            {
                sent.Add("track_2", track2);
            }
            NameValueCollection reply = HttpUtility.ParseQueryString(Gateway("transact.php", sent));
            bool approved = reply["response"] == "1";
            if (approved && card.Contains("cvm=signature"))
            {
                Send("Event\tSignatureVerificationRequestedEvent", new Dictionary<string, string> { { "REFERENCE", parameters["REFERENCE"] } });
                signatureChecked.Wait();
                if (!signatureAccepted || cancelled)
                {
                    Gateway("transact.php", new NameValueCollection { { "type", "void" }, { "transaction_id", reply["transactionid"] } });
                    approved = false;
                }
                else
                {
                    finished["SIGNATURE_CAPTURED"] = "true";
                    finished["SIGNATURE_IMAGE"] = Signature(card[0]);
                    finished["SIGNATURE_IMAGE_MEDIA_TYPE"] = "image/png";
                }
            }
            string pan = track2.Trim(';').Split('=')[0];
            finished["TRANSACTION_RESULT"] = approved ? "Approved" : "Declined";
            finished["TRANSACTION_ID"] = reply["transactionid"] ?? "";
            finished["AUTH_CODE"] = reply["authcode"] ?? "";
            finished["TOTAL_AMOUNT"] = parameters["AMOUNT"];
            finished["PAN_MASKED"] = new string('*', pan.Length - 4) + pan.Substring(pan.Length - 4);
            finished["TRANSACTION_TYPE"] = sale ? "Sale" : "Auth";
            finished["RECEIPT_DATA"] = "<Receipt><Result>" + finished["TRANSACTION_RESULT"] + "</Result><Response>" + reply["responsetext"] + "</Response></Receipt>";
            Send("Event\tTransactionFinishedEvent", finished);
        }

        //  The signature drawn on the terminal: the cardholder's name from track 1, as a PNG in base64
        private static string Signature(string track1)
        {
            using (Bitmap image = new Bitmap(300, 80))
            using (Graphics pad = Graphics.FromImage(image))
            using (Font hand = new Font(FontFamily.GenericSerif, 20, FontStyle.Italic))
            using (MemoryStream png = new MemoryStream())
            {
                pad.Clear(Color.White);
                pad.DrawString((track1.Split('^').ElementAtOrDefault(1) ?? "").Trim(), hand, Brushes.Black, 10, 20);
                image.Save(png, ImageFormat.Png);
                return Convert.ToBase64String(png.ToArray());
            }
        }

        private static string Gateway(string api, NameValueCollection form)
        {
            form["security_key"] = securityKey;
            using (WebClient web = new WebClient())
            {
                string reply = Encoding.UTF8.GetString(web.UploadValues("https://" + Environment.GetEnvironmentVariable("SWIPE_STANDIN_GATEWAY") + "/api/" + api, form));
                Log("gateway " + api + ": " + reply.Replace("\n", " "));
                return reply;
            }
        }

        private static void Send(string kind, Dictionary<string, string> fields)
        {
            string line = kind + string.Concat(fields.Select(f => "\t" + f.Key + "=" + Uri.EscapeDataString(f.Value)));
            Log("< " + line);
            lock (Folder)
            {
                client.WriteLine(line);
            }
        }

        private static void Log(string line)
        {
            lock (logFile)
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("HH:mm:ss.fff ") + line + Environment.NewLine);
            }
        }
    }
}
