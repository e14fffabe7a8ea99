// Stand-in for the terminal vendor's RBA_SDK (the .NET API of the Sybeno iPP320 / iSC250 terminal
// firmware; not served by NuGet). Only the members 005_EVTAVIA calls. Message and parameter names
// are those 005_EVTAVIA uses. It plays a terminal listed in SWIPE_STANDIN_DEVICES with its serial
// port (e.g. 0B00:0060=COM5): Connect succeeds on that port; the terminal keeps the parameters and
// tags it is sent, its configuration table (M60 writes, M61 reads), its profile's custom variables
// (M29) and its firmware version (M7). Its factory profile is an old gateway profile (version 1); a
// loaded profile file PGCFGnnn (M111, applied by M97) makes it version nnn. When the amount is set
// (M13) and the file named by SWIPE_STANDIN_CARD holds a card (tracks one a line), the card is
// swiped: the terminal sends its authorisation request (M50) with the tracks to pinpadHandler.
// Chip cards (the M33 exchange) are not played yet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        M0, M1, M4, M7, M9, M10, M11, M13, M14, M15, M19, M21, M23, M24, M25, M27, M29, M31, M33_01, M33_02, M33_03, M33_05, M50, M60, M61, M63, M86, M87, M97, M104, M111
    }

    public enum PARAMETER_ID
    {
        P1_Response_Reason_Code, P2_Terminal_ID, P3_Password, P4_Terminal_Application_ID, P5_Terminal_Parameter_ID, P8_Card_Type, P9_Force_Payment_Type, P10_Amount, P11_Forced_payment, P12_Payment_type, P13_Amount_set_from_POS, P22_RBA_Version, P70_Type, P73_Card_status, P74_Tag_Type, P75_Status_of_the_cancel_button, P76_Number_of_Pages, P77_Current_Page, P78_Lines_Page1, P86_Amount, P88_Transaction_Type, P89_Ignore_EOT_ENQ_when_disconnecting, P115_STCA_Payment_Type, P116_STCA_Counter, P117_ACCT_NO, P118_Account_Data_Orgin, P119, P120, P122_Request_Counter, P123_Account_number, P136_Exit_type, P137_input_Data, P144_Exit_type, P145_Source_of_card, P149_Form_Name, P155_Exit_type, P156_Key_id, P158_Button_State, P163_Signature_on_accept, P164_Key_pressed, P174_Exit_type, P175_Input_Data, P181_Custom_Session_State, P182_Custom_Session_State_variable_access_status, P183_Custom_Session_State_variable_ID, P184_Custom_Session_State_variable_data, P191_PIN_Data_Status, P220_Serial_no, P221_POS_transaction_no, P222_Auth_Mesg_Code, P223_Approval_Code, P224_ADT, P225_Auth_Response_Txt, P226_Acquiring_Bank, P227_Merchant_Number, P228_Store_Number, P229_Terminal_Number, P230_Standard_Industry_Classification, P231_Currency_Type, P232_Zip_Code, P233_Time_Zone_Diff_from_GMT, P234_Transaction_Code, P235_PIN_pad_Serial_No, P236_POS_Transaction_Number, P237_Account_data_Source, P238_Magnetic_Swipe_Information, P239_PIN_Length, P241_PIN_Key_Set_Identifier, P242_PIN_Device_ID, P243_PIN_Counter, P244_Amount, P256_Data_Category, P257_Subcategory, P258_Data_Config_Param, P260_Data_Category, P261_Subcategory, P265_Data_Configuration_Param, P266_File_Source_Type, P267_File_Block_Size, P270_File_Type, P271_File_Operation, P272_Target_File_Name, P274_File_Operation_Status, P275_Targeted_File_Length, P276_File_Name, P277_Type, P278_File_Operation_Status, P280_DF_CRC, P322_User_1_input, P323_User_Input, P324_Account_Source, P325_Track_1_Indicator, P326_Track_2_Indicator, P327_Request_Counter, P328_Pan_First_Six_Digits, P329_EXP_Date, P330_Service_Code, P331_Pan_MOD_10_Flag, P334_Exit_Type, P335_Card_Source, P432_PIN_Requested_Flag, P439_Emv_Status, P440_Current_Packet_Number, P441_Packet_Type, P443_EMV_status_req, P444_Current_Packet_Nbr, P445_Packet_Type, P447_Function_ID, P448_Element_Group_ID, P449_Data_Field_ID, P454_Emv_Status, P455_Current_Packet_Nbr, P456_Packet_Type, P497_File_Name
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

        private static bool initialized;
        private static string connectedPort;
        private static string loadedFile;
        private static readonly Dictionary<PARAMETER_ID, string> parameters = new Dictionary<PARAMETER_ID, string>();
        private static readonly Dictionary<int, byte[]> tags = new Dictionary<int, byte[]>();

        //  Configuration table by "category.subcategory": data encrypted (91.1 = 11), chip reader on (19.1 = 1)
        private static readonly Dictionary<string, string> configuration = new Dictionary<string, string> { { "91.1", "11" }, { "19.1", "1" } };

        //  The profile's custom variables: config version, minimum SDK, minimum firmware, description
        private static readonly Dictionary<string, string> profile = new Dictionary<string, string>
        {
            { "1", "1" }, { "2", "1.0.0.0" }, { "4", FirmwareVersion }, { "7", "DEFAULT CONFIG" }
        };

        public static ERROR_ID Initialize()
        {
            initialized = true;
            return ERROR_ID.NONE;
        }

        public static void SetDefaultLogLevel(LOG_LEVEL level)
        {
        }

        public static ERROR_ID SetCommTimeouts(SETTINGS_COMM_TIMEOUTS timeouts)
        {
            return initialized ? ERROR_ID.NONE : ERROR_ID.NOT_INITIALIZED;
        }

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
            bool listed = (Environment.GetEnvironmentVariable("SWIPE_STANDIN_DEVICES") ?? "").Split(',')
                .Select(d => d.Trim().Split('='))
                .Any(d => d.Length == 2 && d[0].StartsWith("0B00:", StringComparison.OrdinalIgnoreCase) && d[1] == settings.rs232_config.ComPort);
            if (!listed)
            {
                return ERROR_ID.CONNECTION_FAILED;
            }
            connectedPort = settings.rs232_config.ComPort;
            return ERROR_ID.NONE;
        }

        public static ERROR_ID Disconnect()
        {
            if (connectedPort == null)
            {
                return ERROR_ID.NOT_CONNECTED;
            }
            connectedPort = null;
            return ERROR_ID.NONE;
        }

        public static ERROR_ID Shutdown()
        {
            connectedPort = null;
            initialized = false;
            return ERROR_ID.NONE;
        }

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
            return AddTagParam(messageId, tag, System.Text.Encoding.ASCII.GetBytes(value));
        }

        public static ERROR_ID AddTagParam(MESSAGE_ID messageId, int tag, byte[] value)
        {
            tags[tag] = value;
            return ERROR_ID.NONE;
        }

        public static int GetTagParamLen(MESSAGE_ID messageId)
        {
            return 0;
        }

        public static int GetTagParam(MESSAGE_ID messageId, out byte[] value)
        {
            value = new byte[0];
            return -1;
        }

        public static ERROR_ID ResetParam()
        {
            parameters.Clear();
            tags.Clear();
            return ERROR_ID.NONE;
        }

        public static ERROR_ID ProcessMessage(MESSAGE_ID messageId)
        {
            if (connectedPort == null)
            {
                return ERROR_ID.NOT_CONNECTED;
            }

            switch (messageId)
            {
                case MESSAGE_ID.M7:
                    parameters[PARAMETER_ID.P22_RBA_Version] = FirmwareVersion;
                    break;
                case MESSAGE_ID.M29:
                    string variable = GetParam(PARAMETER_ID.P181_Custom_Session_State);
                    string value;
                    bool known = profile.TryGetValue(variable, out value);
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
                case MESSAGE_ID.M13:
                    SwipeCardFromFile(GetParam(PARAMETER_ID.P86_Amount));
                    break;
                case MESSAGE_ID.M97:
                    Match profileFile = Regex.Match(loadedFile ?? "", @"^PGCFG(\d+)\.", RegexOptions.IgnoreCase);
                    if (profileFile.Success)
                    {
                        profile["1"] = int.Parse(profileFile.Groups[1].Value).ToString();
                    }
                    break;
            }
            return ERROR_ID.NONE;
        }

        //  A swiped card, reported as the terminal reports it: source B, tracks without sentinels joined by FS (0x1C)
        private static void SwipeCardFromFile(string amount)
        {
            string cardFile = Environment.GetEnvironmentVariable("SWIPE_STANDIN_CARD");
            string[] tracks = !string.IsNullOrEmpty(cardFile) && File.Exists(cardFile)
                ? File.ReadAllLines(cardFile).Select(t => t.Trim('%', ';', '?')).ToArray()
                : new string[0];
            if (tracks.Length < 2 || pinpadHandler == null)
            {
                return;
            }
            string track1 = tracks[0].StartsWith("B") ? tracks[0].Substring(1) : tracks[0];
            string pan = tracks[1].Split('=')[0];
            profile["000406"] = "B" + new string('*', pan.Length - 4) + pan.Substring(pan.Length - 4) + track1.Substring(track1.IndexOf('^'));
            profile["000407"] = new string('*', pan.Length - 4) + pan.Substring(pan.Length - 4);
            parameters[PARAMETER_ID.P237_Account_data_Source] = "B";
            parameters[PARAMETER_ID.P238_Magnetic_Swipe_Information] = track1 + (char)0x1C + tracks[1];
            parameters[PARAMETER_ID.P244_Amount] = amount;
            PinPadMessageHandler handler = pinpadHandler;
            ThreadPool.QueueUserWorkItem(state => handler(MESSAGE_ID.M50));
        }

        public static ERROR_ID SendCustomMessage(string message, bool waitForResponse)
        {
            return connectedPort == null ? ERROR_ID.NOT_CONNECTED : ERROR_ID.NONE;
        }
    }
}
