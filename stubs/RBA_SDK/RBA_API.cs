// Stand-in for the terminal vendor's RBA_SDK (the .NET API of the Sybeno iPP320 / iSC250 terminal
// firmware; not served by NuGet). Only the members EVTAVIA calls. Message and parameter names
// are those EVTAVIA uses. It plays a terminal listed in SWIPE_STANDIN_DEVICES with its serial
// port (e.g. 0B00:0060=COM5): Connect succeeds on that port; the terminal keeps the parameters and
// tags it is sent, its configuration table (M60 writes, M61 reads), its profile's custom variables
// (M29) and its firmware version (M7). Its factory profile is an old gateway profile (version 1); a
// loaded profile file PGCFGnnn (M111, applied by M97 with a restart) makes it version nnn (0B00:0062 plays an
// iSC250 with a signature pad, M20; other ids an iPP320).
// Going online (M1) with the file named by SWIPE_STANDIN_CARD there, or writing it once online, presents its card (see PresentCard),
// deleting it removes an inserted card (M9). A swipe is reported (M19) and, once the host takes it
// and the amount is set (M13), sent for authorisation (M50); a chip card is inserted (M9), read
// (M33_02), asks for authorisation with its cryptogram once the amount is set (M33_03) and answers
// the host's response (M104) with its second stage (M33_05). While key entry is on (7.29 not 0) the
// card is keyed in instead, reported as a swipe is but sent with source T. Card data goes out
// encrypted under a key derived from the KSN while the configuration says so (91.1 = 11).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace RBA_SDK
{
    public delegate void LogHandler(string message);

    public delegate void PinPadMessageHandler(MESSAGE_ID messageId);

    public enum ERROR_ID
    {
        NONE,
        ALREADY_CONNECTED,
        NOT_CONNECTED,
        NOT_INITIALIZED,
        CONNECTION_FAILED
    }

    public enum LOG_LEVEL
    {
        NONE,
        ERROR,
        DEBUG
    }

    public enum MESSAGE_ID
    {
        M0, M1, M4, M7, M9, M10, M11, M13, M14, M15, M19, M20, M21, M23, M24, M25, M27, M29, M31, M33_01, M33_02, M33_03, M33_05, M50, M60, M61, M63, M86, M87, M97, M104, M111
    }

    public enum PARAMETER_ID
    {
        P1_Response_Reason_Code, P2_Terminal_ID, P3_Password, P4_Terminal_Application_ID, P5_Terminal_Parameter_ID, P8_Card_Type, P9_Force_Payment_Type, P10_Amount, P11_Forced_payment, P12_Payment_type, P13_Amount_set_from_POS, P22_RBA_Version, P70_Type, P73_Card_status, P74_Tag_Type, P75_Status_of_the_cancel_button, P76_Number_of_Pages, P77_Current_Page, P78_Lines_Page1, P86_Amount, P88_Transaction_Type, P89_Ignore_EOT_ENQ_when_disconnecting, P115_STCA_Payment_Type, P116_STCA_Counter, P117_ACCT_NO, P118_Account_Data_Orgin, P119, P120, P122_Request_Counter, P123_Account_number, P136_Exit_type, P137_input_Data, P144_Exit_type, P145_Source_of_card, P149_Form_Name, P155_Exit_type, P156_Key_id, P158_Button_State, P163_Signature_on_accept, P164_Key_pressed, P174_Exit_type, P175_Input_Data, P181_Custom_Session_State, P182_Custom_Session_State_variable_access_status, P183_Custom_Session_State_variable_ID, P184_Custom_Session_State_variable_data, P191_PIN_Data_Status, P20_Signature_Data, P220_Serial_no, P221_POS_transaction_no, P222_Auth_Mesg_Code, P223_Approval_Code, P224_ADT, P225_Auth_Response_Txt, P226_Acquiring_Bank, P227_Merchant_Number, P228_Store_Number, P229_Terminal_Number, P230_Standard_Industry_Classification, P231_Currency_Type, P232_Zip_Code, P233_Time_Zone_Diff_from_GMT, P234_Transaction_Code, P235_PIN_pad_Serial_No, P236_POS_Transaction_Number, P237_Account_data_Source, P238_Magnetic_Swipe_Information, P239_PIN_Length, P241_PIN_Key_Set_Identifier, P242_PIN_Device_ID, P243_PIN_Counter, P244_Amount, P256_Data_Category, P257_Subcategory, P258_Data_Config_Param, P260_Data_Category, P261_Subcategory, P265_Data_Configuration_Param, P266_File_Source_Type, P267_File_Block_Size, P270_File_Type, P271_File_Operation, P272_Target_File_Name, P274_File_Operation_Status, P275_Targeted_File_Length, P276_File_Name, P277_Type, P278_File_Operation_Status, P280_DF_CRC, P322_User_1_input, P323_User_Input, P324_Account_Source, P325_Track_1_Indicator, P326_Track_2_Indicator, P327_Request_Counter, P328_Pan_First_Six_Digits, P329_EXP_Date, P330_Service_Code, P331_Pan_MOD_10_Flag, P334_Exit_Type, P335_Card_Source, P432_PIN_Requested_Flag, P439_Emv_Status, P440_Current_Packet_Number, P441_Packet_Type, P443_EMV_status_req, P444_Current_Packet_Nbr, P445_Packet_Type, P447_Function_ID, P448_Element_Group_ID, P449_Data_Field_ID, P454_Emv_Status, P455_Current_Packet_Nbr, P456_Packet_Type, P497_File_Name
    }

    public struct SETTINGS_COMM_TIMEOUTS
    {
        public uint ConnectTimeout;
        public uint ReceiveTimeout;
        public uint SendTimeout;
    }

    public struct SETTINGS_RS232
    {
        public string ComPort;
        public uint BaudRate;
        public uint DataBits;
        public uint Parity;
        public uint StopBits;
        public uint FlowControl;
    }

    public class SETTINGS_COMMUNICATION
    {
        public uint interface_id;
        public SETTINGS_RS232 rs232_config;
    }

    public static class RBA_API
    {
        public static LogHandler logHandler;
        public static PinPadMessageHandler pinpadHandler;

        private const string FirmwareVersion = "1400";
        private const int CustomerConfirms = 1500;

        private static bool initialized;
        private static string connectedPort;
        private static string model;
        private static string listing;
        private static int connection;
        private static bool online;
        private static string loadedFile;
        private static readonly Dictionary<PARAMETER_ID, string> parameters = new Dictionary<PARAMETER_ID, string>();
        private static readonly Dictionary<int, byte[]> tags = new Dictionary<int, byte[]>();
        private static readonly Queue<KeyValuePair<int, byte[]>> reportedTags = new Queue<KeyValuePair<int, byte[]>>();
        private static readonly BlockingCollection<Action> deliveries = StartDeliveries();

        //  Configuration table by "category.subcategory": data encrypted (91.1 = 11), chip reader on (19.1 = 1)
        private static readonly Dictionary<string, string> configuration = new Dictionary<string, string> { { "91.1", "11" }, { "19.1", "1" } };

        //  The profile's custom variables: config version (kept by each listed terminal), minimum SDK,
        //  minimum firmware, description
        private static readonly Dictionary<string, string> profile = new Dictionary<string, string>
        {
            { "2", "1.0.0.0" }, { "4", FirmwareVersion }, { "7", "DEFAULT CONFIG" }
        };
        private static readonly Dictionary<string, string> profileVersions = new Dictionary<string, string>();

        //  The card on the terminal and how far its transaction has come
        private enum Stage { None, Swiped, Accepted, ChipRead, Authorising, Done }
        private static FileSystemWatcher cardWatcher;
        private static string lastPresented;
        private static Stage stage;
        private static string[] tracks;
        private static string swipe;
        private static string entrySource;
        private static Dictionary<string, string> cardSettings;
        private static bool chipInserted;
        private static string amount = "";
        private static byte[] cryptogram;
        private static int transactionCounter;

        public static ERROR_ID Initialize()
        {
            initialized = true;
            return ERROR_ID.NONE;
        }

        /// <summary>
        /// The level is ignored and the body is empty. In the real SDK this call sets how much the
        /// SDK itself logs.
        /// </summary>
        public static void SetDefaultLogLevel(LOG_LEVEL level)
        {
        }

        /// <summary>
        /// The timeouts are ignored; the stub only checks that Initialize has run. The real SDK
        /// applies these timeouts to its connect, receive and send operations.
        /// </summary>
        public static ERROR_ID SetCommTimeouts(SETTINGS_COMM_TIMEOUTS timeouts)
        {
            return initialized ? ERROR_ID.NONE : ERROR_ID.NOT_INITIALIZED;
        }

        /// <summary>
        /// No port is opened. interface_id and every RS232 setting except ComPort are ignored. The
        /// call succeeds only when ComPort is paired with a 0B00: id in SWIPE_STANDIN_DEVICES. The
        /// real SDK opens the configured link to the terminal and fails when no terminal answers on
        /// it.
        /// </summary>
        public static ERROR_ID Connect(SETTINGS_COMMUNICATION settings)
        {
            if (!initialized)
            {
                return ERROR_ID.NOT_INITIALIZED;
            }
            if (connectedPort != null)
            {
                return ERROR_ID.ALREADY_CONNECTED;
            }
            string[] listed = (Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") ?? "").Split(',')
                .Select(d => d.Trim().Split('='))
                .FirstOrDefault(d => d.Length == 2 && d[0].StartsWith("0B00:", StringComparison.OrdinalIgnoreCase) && d[1] == settings.rs232_config.ComPort);
            if (listed == null)
            {
                return ERROR_ID.CONNECTION_FAILED;
            }
            connectedPort = settings.rs232_config.ComPort;
            model = listed[0].Substring(5);
            listing = string.Join("=", listed);
            connection++;
            string cardFile = Environment.GetEnvironmentVariable("SWIPE_STANDIN_CARD");
            if (!string.IsNullOrEmpty(cardFile))
            {
                cardWatcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(cardFile)), Path.GetFileName(cardFile));
                cardWatcher.Changed += (s, e) => PresentCard(e.FullPath);
                cardWatcher.Created += (s, e) => PresentCard(e.FullPath);
                cardWatcher.Deleted += (s, e) => RemoveCard();
                cardWatcher.EnableRaisingEvents = true;
            }
            return ERROR_ID.NONE;
        }

        public static ERROR_ID Disconnect()
        {
            if (connectedPort == null)
            {
                return ERROR_ID.NOT_CONNECTED;
            }
            connectedPort = null;
            online = false;
            if (cardWatcher != null)
            {
                cardWatcher.Dispose();
                cardWatcher = null;
            }
            return ERROR_ID.NONE;
        }

        public static ERROR_ID Shutdown()
        {
            Disconnect();
            initialized = false;
            return ERROR_ID.NONE;
        }

        /// <summary>
        /// The stub returns a fixed string, whereas the real SDK reports the version of the
        /// installed library.
        /// </summary>
        public static string GetVersion()
        {
            return "1.0.0";
        }

        public static ERROR_ID SetParam(PARAMETER_ID id, string value)
        {
            parameters[id] = value;
            return ERROR_ID.NONE;
        }

        public static string GetParam(PARAMETER_ID id)
        {
            string value;
            return parameters.TryGetValue(id, out value) ? value : "";
        }

        public static ERROR_ID AddTagParam(MESSAGE_ID messageId, int tag, string value)
        {
            return AddTagParam(messageId, tag, Encoding.ASCII.GetBytes(value));
        }

        public static ERROR_ID AddTagParam(MESSAGE_ID messageId, int tag, byte[] value)
        {
            tags[tag] = value;
            return ERROR_ID.NONE;
        }

        //  The tags of the message being reported, one at a time
        public static int GetTagParamLen(MESSAGE_ID messageId)
        {
            return reportedTags.Count > 0 ? reportedTags.Peek().Value.Length : 0;
        }

        public static int GetTagParam(MESSAGE_ID messageId, out byte[] value)
        {
            if (reportedTags.Count == 0)
            {
                value = new byte[0];
                return -1;
            }
            KeyValuePair<int, byte[]> tag = reportedTags.Dequeue();
            value = tag.Value;
            return tag.Key;
        }

        public static ERROR_ID ResetParam()
        {
            parameters.Clear();
            tags.Clear();
            reportedTags.Clear();
            return ERROR_ID.NONE;
        }

        /// <summary>
        /// No message reaches a terminal; the call only changes the stub's own state. M7 answers
        /// with the fixed FirmwareVersion, and M60 and M61 write and read a local table. Ids the
        /// switch does not name do nothing and still return NONE. The real SDK sends the message
        /// over the open connection.
        /// </summary>
        public static ERROR_ID ProcessMessage(MESSAGE_ID messageId)
        {
            if (connectedPort == null)
            {
                return ERROR_ID.NOT_CONNECTED;
            }

            switch (messageId)
            {
                case MESSAGE_ID.M0:
                    online = false;
                    break;
                case MESSAGE_ID.M1:
                    online = true;
                    string cardFile = Environment.GetEnvironmentVariable("SWIPE_STANDIN_CARD");
                    if (!string.IsNullOrEmpty(cardFile) && File.Exists(cardFile))
                    {
                        PresentCard(cardFile);
                    }
                    break;
                case MESSAGE_ID.M7:
                    parameters[PARAMETER_ID.P22_RBA_Version] = FirmwareVersion;
                    break;
                case MESSAGE_ID.M10:
                    amount = "";
                    stage = chipInserted ? stage : Stage.None;
                    break;
                case MESSAGE_ID.M29:
                    string variable = GetParam(PARAMETER_ID.P181_Custom_Session_State);
                    string value;
                    bool known = profile.TryGetValue(variable, out value);
                    if (variable == "1")
                    {
                        known = true;
                        value = profileVersions.ContainsKey(listing) ? profileVersions[listing] : "1";
                    }
                    parameters[PARAMETER_ID.P183_Custom_Session_State_variable_ID] = variable;
                    parameters[PARAMETER_ID.P182_Custom_Session_State_variable_access_status] = known ? "2" : "0";
                    parameters[PARAMETER_ID.P184_Custom_Session_State_variable_data] = known ? value : "";
                    break;
                case MESSAGE_ID.M60:
                    configuration[GetParam(PARAMETER_ID.P256_Data_Category) + "." + GetParam(PARAMETER_ID.P257_Subcategory)] = GetParam(PARAMETER_ID.P258_Data_Config_Param);
                    break;
                case MESSAGE_ID.M61:
                    string setting;
                    configuration.TryGetValue(GetParam(PARAMETER_ID.P260_Data_Category) + "." + GetParam(PARAMETER_ID.P261_Subcategory), out setting);
                    parameters[PARAMETER_ID.P265_Data_Configuration_Param] = setting ?? "";
                    break;
                case MESSAGE_ID.M111:
                    string source = GetParam(PARAMETER_ID.P497_File_Name);
                    bool readable = File.Exists(source);
                    loadedFile = readable ? GetParam(PARAMETER_ID.P272_Target_File_Name) : null;
                    parameters[PARAMETER_ID.P274_File_Operation_Status] = readable ? "0" : "9";
                    parameters[PARAMETER_ID.P275_Targeted_File_Length] = readable ? new FileInfo(source).Length.ToString() : "0";
                    break;
                case MESSAGE_ID.M97:
                    Match profileFile = Regex.Match(loadedFile ?? "", @"^PGCFG(\d+)\.", RegexOptions.IgnoreCase);
                    if (profileFile.Success)
                    {
                        profileVersions[listing] = int.Parse(profileFile.Groups[1].Value).ToString();
                    }
                    Reboot();
                    break;
                case MESSAGE_ID.M19:
                    //  The host's answer to a swipe: B takes it, - refuses it (a chip card must be inserted)
                    if (stage == Stage.Swiped)
                    {
                        stage = GetParam(PARAMETER_ID.P115_STCA_Payment_Type) == "B" ? Stage.Accepted : Stage.None;
                        ContinueWithAmount();
                    }
                    break;
                case MESSAGE_ID.M13:
                    amount = GetParam(PARAMETER_ID.P86_Amount);
                    ContinueWithAmount();
                    break;
                case MESSAGE_ID.M104:
                    if (stage == Stage.Authorising)
                    {
                        CompleteChip();
                    }
                    tags.Clear();
                    break;
                case MESSAGE_ID.M20:
                    parameters[PARAMETER_ID.P20_Signature_Data] = model == "0062" && tracks != null ? Signature() : "";
                    break;
            }
            return ERROR_ID.NONE;
        }

        //  The terminal restarts three seconds after it is told to apply a loaded file: the link drops
        //  and it leaves the USB bus for two seconds
        private static void Reboot()
        {
            string devices = Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES");
            string unplugged = string.Join(",", devices.Split(',').Where(d => d.Trim() != listing));
            int restarting = connection;
            ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.Sleep(3000);
                if (connectedPort == null || connection != restarting)
                {
                    return;
                }
                Disconnect();
                Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", unplugged);
                Thread.Sleep(2000);
                if ((Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") ?? "") == unplugged)
                {
                    Environment.SetEnvironmentVariable("SWIPE_STANDIN_DEVICES", devices);
                }
            });
        }

        /// <summary>
        /// Nothing is sent and waitForResponse is ignored; the stub only checks that Connect has
        /// succeeded. The real SDK transmits the message text to the terminal.
        /// </summary>
        public static ERROR_ID SendCustomMessage(string message, bool waitForResponse)
        {
            return connectedPort == null ? ERROR_ID.NOT_CONNECTED : ERROR_ID.NONE;
        }

        //  The card file holds the tracks (one a line, %... and ;...) and may say "entry=chip" (the card
        //  is inserted), "cvm=signature" (the chip asks for a signature), "second_stage=decline" (the
        //  chip declines after the host approved) and "cvv=123" (keyed in with the number and expiry)
        private static void PresentCard(string cardFile)
        {
            string card = CardFile.ReadWhole(cardFile);
            if (card == null)
            {
                return;
            }
            string[] lines = card.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            string presented = string.Join("\n", lines) + File.GetLastWriteTimeUtc(cardFile).Ticks;
            string[] read = lines.Where(l => l.StartsWith("%") || l.StartsWith(";")).Select(t => t.Trim('%', ';', '?')).ToArray();
            if (!online || read.Length < 2 || presented == lastPresented)
            {
                return;
            }
            lastPresented = presented;
            tracks = read;
            cardSettings = lines.Select(l => l.Split('=')).Where(l => l.Length == 2 && !l[0].StartsWith(";")).ToDictionary(l => l[0].Trim(), l => l[1].Trim());
            string pan = tracks[1].Split('=')[0];
            string masked = new string('*', pan.Length - 4) + pan.Substring(pan.Length - 4);
            string track1 = tracks[0].StartsWith("B") ? tracks[0].Substring(1) : tracks[0];
            profile["000406"] = "B" + masked + track1.Substring(track1.IndexOf('^'));
            profile["000407"] = masked;
            profile["000413"] = tracks[1].Split('=')[1].Substring(4, 3);
            byte[] ksn = { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x11, 0, 0, (byte)++transactionCounter };
            string encrypted = Hex(ksn) + ":2::" + Encrypt(ksn, ";" + tracks[1] + "?");

            string setting;
            bool keyed = GetConfiguration("7.29") != "" && GetConfiguration("7.29") != "0";
            if (!keyed && cardSettings.TryGetValue("entry", out setting) && setting == "chip" && GetConfiguration("19.1") == "1")
            {
                chipInserted = true;
                stage = Stage.ChipRead;
                Report(MESSAGE_ID.M9, () =>
                {
                    parameters[PARAMETER_ID.P70_Type] = "02";
                    parameters[PARAMETER_ID.P73_Card_status] = "I";
                });
                string expiry = tracks[1].Split('=')[1].Substring(0, 4);
                string[] name = track1.Split('^')[1].Trim().Split('/');
                Report(MESSAGE_ID.M33_02, () =>
                {
                    parameters[PARAMETER_ID.P439_Emv_Status] = "C";
                    Tag(0x5A, Bytes(pan + (pan.Length % 2 == 1 ? "F" : "")));
                    Tag(0x57, Bytes(tracks[1].Replace('=', 'D') + (tracks[1].Length % 2 == 1 ? "F" : "")));
                    Tag(0x5F24, Bytes(expiry + "31"));
                    Tag(0x5F20, Encoding.ASCII.GetBytes((name.Length > 1 ? name[1] + " " : "") + name[0]));
                    Tag(0xFF21, Encoding.ASCII.GetBytes(encrypted));
                });
                return;
            }
            stage = Stage.Swiped;
            swipe = GetConfiguration("91.1") == "11" ? encrypted : track1 + (char)0x1C + tracks[1];
            entrySource = "B";
            if (keyed)
            {
                //  Keyed in on the terminal (key entry on, 7.29 not 0): no service code; number=YYMM=CVV,
                //  encrypted as a swipe is while the terminal encrypts
                profile.Remove("000413");
                string cvv;
                cardSettings.TryGetValue("cvv", out cvv);
                string keyedCard = pan + "=" + tracks[1].Split('=')[1].Substring(0, 4) + "=" + cvv;
                swipe = GetConfiguration("91.1") == "11" ? Hex(ksn) + ":2::" + Encrypt(ksn, keyedCard) : keyedCard;
                entrySource = "T";
            }
            Report(MESSAGE_ID.M19, () =>
            {
                parameters[PARAMETER_ID.P118_Account_Data_Orgin] = "1";
                parameters[PARAMETER_ID.P122_Request_Counter] = transactionCounter.ToString();
                parameters[PARAMETER_ID.P123_Account_number] = pan;
            });
        }

        private static void RemoveCard()
        {
            lastPresented = null;
            if (chipInserted)
            {
                chipInserted = false;
                stage = Stage.None;
                Report(MESSAGE_ID.M9, () => parameters[PARAMETER_ID.P73_Card_status] = "R");
            }
        }

        //  With an amount set, the customer confirms it and the terminal asks for authorisation: the
        //  swipe (M50) or the chip's first stage (M33_03 with its cryptogram)
        private static void ContinueWithAmount()
        {
            if (amount == "" || tracks == null)
            {
                return;
            }
            if (stage == Stage.Accepted)
            {
                stage = Stage.Done;
                Report(MESSAGE_ID.M50, () =>
                {
                    parameters[PARAMETER_ID.P237_Account_data_Source] = entrySource;
                    parameters[PARAMETER_ID.P238_Magnetic_Swipe_Information] = swipe;
                    parameters[PARAMETER_ID.P244_Amount] = amount;
                }, CustomerConfirms);
            }
            else if (stage == Stage.ChipRead)
            {
                stage = Stage.Authorising;
                string cvm;
                cardSettings.TryGetValue("cvm", out cvm);
                byte[] unpredictable = Guid.NewGuid().ToByteArray().Take(4).ToArray();
                byte[] amountBcd = Bytes(amount.PadLeft(12, '0'));
                cryptogram = Sha(Encoding.ASCII.GetBytes(tracks[1]).Concat(amountBcd).Concat(unpredictable).ToArray()).Take(8).ToArray();
                Report(MESSAGE_ID.M33_03, () =>
                {
                    parameters[PARAMETER_ID.P443_EMV_status_req] = "C";
                    Tag(0x9F02, amountBcd);
                    Tag(0x9F37, unpredictable);
                    Tag(0x9F26, cryptogram);
                    Tag(0x9F27, new byte[] { 0x80 });
                    Tag(0x95, new byte[5]);
                    Tag(0x9F34, cvm == "signature" ? new byte[] { 0x1E, 0x03, 0x00 } : new byte[] { 0x1F, 0x03, 0x02 });
                    Tag(0x9F36, new byte[] { 0, (byte)transactionCounter });
                }, CustomerConfirms);
            }
        }

        //  The chip's second stage: it approves when the host approved (8A "00") and the issuer's
        //  authentication data (91), when sent, answers its cryptogram
        private static void CompleteChip()
        {
            byte[] responseCode, issuerData, expected = null;
            bool hostApproved = tags.TryGetValue(0x8A, out responseCode) && Encoding.ASCII.GetString(responseCode) == "00";
            if (responseCode != null)
            {
                expected = Sha(cryptogram.Concat(responseCode).ToArray()).Take(8).Concat(responseCode).ToArray();
            }
            bool issuerAuthenticated = !tags.TryGetValue(0x91, out issuerData) || issuerData.SequenceEqual(expected);
            string secondStage;
            cardSettings.TryGetValue("second_stage", out secondStage);
            bool approved = hostApproved && issuerAuthenticated && secondStage != "decline";
            stage = Stage.Done;
            Report(MESSAGE_ID.M33_05, () =>
            {
                parameters[PARAMETER_ID.P454_Emv_Status] = "C";
                Tag(0x1003, Encoding.ASCII.GetBytes(approved ? "A" : "D"));
                Tag(0x8A, responseCode ?? Encoding.ASCII.GetBytes("Z3"));
                Tag(0x9F27, new byte[] { (byte)(approved ? 0x40 : 0x00) });
                Tag(0x9F26, Sha(cryptogram.Concat(new byte[] { (byte)(approved ? 1 : 0) }).ToArray()).Take(8).ToArray());
                Tag(0x95, new byte[] { 0, 0, 0, 0, (byte)(issuerAuthenticated ? 0 : 0x40) });
            });
        }

        //  A signature drawn on the iSC250's pad: the cardholder's name, as a PNG in base64
        private static string Signature()
        {
            string name = tracks[0].Split('^').ElementAtOrDefault(1) ?? "";
            using (Bitmap image = new Bitmap(300, 80))
            using (Graphics pad = Graphics.FromImage(image))
            using (Font hand = new Font(FontFamily.GenericSerif, 20, FontStyle.Italic))
            using (MemoryStream png = new MemoryStream())
            {
                pad.Clear(Color.White);
                pad.DrawString(name.Trim(), hand, Brushes.Black, 10, 20);
                image.Save(png, ImageFormat.Png);
                return Convert.ToBase64String(png.ToArray());
            }
        }

        //  Messages the terminal sends on its own reach pinpadHandler one after another, in order, each
        //  after its pause (the customer confirming the amount)
        private static void Report(MESSAGE_ID messageId, Action fill, int pause = 0)
        {
            PinPadMessageHandler handler = pinpadHandler;
            deliveries.Add(() =>
            {
                Thread.Sleep(pause);
                reportedTags.Clear();
                fill();
                if (handler != null)
                {
                    handler(messageId);
                }
            });
        }

        private static BlockingCollection<Action> StartDeliveries()
        {
            BlockingCollection<Action> queue = new BlockingCollection<Action>();
            new Thread(() =>
            {
                foreach (Action deliver in queue.GetConsumingEnumerable())
                {
                    deliver();
                }
            }) { IsBackground = true }.Start();
            return queue;
        }

        private static void Tag(int tag, byte[] value)
        {
            reportedTags.Enqueue(new KeyValuePair<int, byte[]>(tag, value));
        }

        private static string GetConfiguration(string key)
        {
            string setting;
            return configuration.TryGetValue(key, out setting) ? setting : "";
        }

        //  Tracks encrypted under a key derived from the KSN, as the gateway reads them
        private static string Encrypt(byte[] ksn, string track)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Sha(ksn).Take(16).ToArray();
                aes.IV = new byte[16];
                byte[] plain = Encoding.ASCII.GetBytes(track);
                return Hex(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        private static byte[] Sha(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        private static byte[] Bytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
