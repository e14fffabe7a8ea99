/*
 * Drives a card terminal through the RBA_SDK API: it brings the link up step by step, sets which
 * card entry methods the device accepts, and runs payment transactions whose progress arrives as
 * unsolicited device messages. comState climbs from 0 to 1 in initializeDevice, to 2 in
 * setComPortInfo, to 3 in connect and to 4 in setTerminalOnline; the methods that check it throw
 * until their step is reached, and sleepTerm drops it back to 0. Each device request is built with
 * SetParam calls on the wrapper, sent with ProcessMessage, and read back with GetParam.
 * pinpadHandler takes card insertions, swipes, chip data and results, keeps card data, CVM, entry
 * mode and fallback counts in fields, and raises events so the host can reach a gateway; the host
 * answers through sendEMVAuthResponse, sendAuthApproved, sendAuthDeclined or sendAuthErrored.
 * resetTransaction clears the per-transaction fields after an auth response, on card removal and
 * on cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RBA_SDK;
using System.IO;
using System.Threading;

namespace EVTAVIA
{
    /// <summary>
    /// One instance holds one terminal session. Its fields carry a transaction from the first card
    /// event in pinpadHandler to the host's auth answer, so the public calls and the handler must
    /// see the same instance.
    /// </summary>
    public class CylelorSybenoDeviceCom
    {
        /// <summary>
        /// In this class only MIN_CONFIG_VERSION is used, and only as a number: isDeviceCompatible
        /// casts it to byte and compares the device's config version with that value.
        /// </summary>
        public enum CYLELOR_SDK_CONFIG_VAR : byte
        {
            SDK_VERSION = 0x00,
            BUILT_FOR_CONFIG_VERSION = 0x01,
            MIN_CONFIG_VERSION = 0x02,
            MIN_RBA_VERSION = 0x03,
            BUILT_FOR_RBA_VERSION = 0x04,
            DESCRIPTION = 0X05
        };
        /// <summary>
        /// getCustomVariable sends each member's byte value as decimal text to select a device
        /// variable. For example, MIN_COMPATIBLE_RBA_VERSION goes out as "4" and DESCRIPTION as
        /// "7".
        /// </summary>
        public enum CYLELOR_DEVICE_CONFIG_VAR : byte
        {
            CONFIG_VERSION = 0x01,
            MIN_SDK_VERSION = 0x02,
            BUILT_FOR_SDK_VERSION = 0x03,
            MIN_COMPATIBLE_RBA_VERSION = 0x04,
            BUILT_FOR_RBA_VERSION = 0X05,
            AFFILIATE_ID = 0x06,
            DESCRIPTION = 0x07,
            E2E_STATUS = 0x08
        };

        /// <summary>
        /// Gateway outcome codes for the gwResponse argument of sendEMVAuthResponse. Only Approved
        /// is tested there, so NotOnline, Declined, Error or any other byte all lead to the "05"
        /// answer in tag 8A.
        /// </summary>
        public const byte NotOnline = 0;
        public const byte Approved = 1;
        public const byte Declined = 2;
        public const byte Error = 3;

        /// <summary>
        /// Link stage: 0 before or after a session, 1 after RBA_API.Initialize succeeds, 2 once
        /// RS-232 settings are stored, 3 after a connect, 4 once the terminal is online. Most
        /// public calls compare against these values and throw when the stage is wrong.
        /// </summary>
        protected int comState;
        protected SETTINGS_COMMUNICATION CommSet;
        protected transEntryMode entryMode;
        /// <summary>
        /// Set only by processAuthResponse, and only when it is handed a non-empty transaction id.
        /// </summary>
        protected string transactionIdInProgress;
        /// <summary>
        /// Card data for the current transaction. The M33_02 handler fills these from tag FF21 or
        /// the plain chip tags, the M33_03 handler sets CVM, and resetTransaction empties them.
        /// </summary>
        protected string track2Data;
        protected string KSN;
        protected string track1Data;
        protected string CVM;
        /// <summary>
        /// Set by initializeDevice and called directly by resetTransaction, pinpadHandler and other
        /// methods. initializeDevice must therefore run before any of them.
        /// </summary>
        private LogHandler pinpadLogger;


        /// <summary>
        /// Transaction step as seen by this class. cancelTransactionBeforeAuth and the M10 handler
        /// read it to decide whether a cancel is allowed or should be reported.
        /// </summary>
        protected transProgress curTransProgress;

        /// <summary>
        /// Every device request in this class goes through this wrapper. Parameters set on it
        /// persist until the next ProcessMessage that uses them, so the order of SetParam calls
        /// before a send does not matter, but all of them must come before it.
        /// </summary>
        protected SybenoRBASDKWrapper mySybenoRBAWrapper;
        protected Boolean fakeTransactionResponse;
        protected Boolean currentTransSuccessful;
        /// <summary>
        /// Raised from pinpadHandler and from the auth-response methods. Apart from
        /// emvFallBackToMSR and emvCardReadError in the M33_05 handler, none are checked for
        /// subscribers before they are invoked.
        /// </summary>
        public event showReceiptDelegate showReceipt;
        public event emvCardInsertedDelegate emvCardInserted;
        public event emvCardRemovedDelegate emvCardRemoved;
        public event emvAuthRequestDelegate emvAuthRequested;
        public event emvUnencryptedAuthRequestDelegate emvUnencryptedAuthRequested;
        public event emvCardReadDelegate emvCardRead;
        public event voidTransactionDelegate voidTransactionRequested;
        public event updateTransactionDelegate updateTransactionRequested;
        public event NFCMSDAuthDelegate NFCMSDAuthRequested;
        public event unencryptedNFCMSDAuthDelegate unencryptedNFCMSDAuthRequested;
        public event swipedAuthDelegate swipedAuthRequested;
        public event unencryptedSwipedAuthDelegate unencryptedSwipedAuthRequested;
        public event keyedAuthDelegate keyedAuthRequested;
        public event unencryptedKeyedAuthDelegate unencryptedKeyedAuthRequested;
        public event cardDataWaitingOnAmountDelegate cardWaitingOnAmount;
        public event amountRejectedDelegate amountRejected;
        public event transactionCanceledDelegate transactionCancelled;
        public event transactionDeclinedByChipBeforeAuthDelegate transactionDeclinedByChipPriorToAuthRequest;
        public event transactionApprovedByChipAfterAuthDelegate transactionApprovedByChipPostAuthRequest;
        public event emvCardSwipeBlockedDelegate emvCardSwipeBlocked;
        public event emvCardReadErrorDelegate emvCardReadError;
        public event emvFallBackToMSRDelegate emvFallBackToMSR;

        /// <summary>
        /// One-shot callback that displayCustomMessage stores. The next M24 message runs it and
        /// then clears it.
        /// </summary>
        private customMsgDelegate customMSGCall;
        /// <summary>
        /// Set by resetTransaction when it also clears the fallback count; cleared by setAmount,
        /// setCreditTransaction and by the next non-cancel M10 message. While it is set, an M10
        /// only clears the flag instead of reporting a cancel and resetting again.
        /// </summary>
        protected Boolean resetInitiated;
        /// <summary>
        /// Set when chip data arrives in M33_02 and cleared by resetTransaction. sendAuthDeclined
        /// and sendAuthErrored use it to choose between the chip answer (M104) and the non-chip
        /// answer (M50).
        /// </summary>
        protected Boolean emvTransInprogress;
        /// <summary>
        /// Tracks whether a chip card is in the reader, as reported by M9 insert and remove events.
        /// postMessageRejection leaves the transaction alone while it is true.
        /// </summary>
        protected Boolean emvCardHasBeenInserted;
        /// <summary>
        /// Number of chip read failures that asked for fallback in M33_05. It is compared with
        /// maxCardReadErrorsBeforeFallback there and in checkEMVSwipe, and it is reset to 0 by chip
        /// data (M33_02), by a completed swipe (M50) and by a full resetTransaction.
        /// </summary>
        protected byte emvFallBackCount;
        /// <summary>
        /// Reason for the last fallback, set by the M33_05 error codes. ProcessNonEMVTrans uses it
        /// to label a later swipe as a no-matching-AID fallback or an error fallback.
        /// </summary>
        protected fallBackType currentFallBackType;
        protected Boolean encryptedDevice;
        /// <summary>
        /// True when chip track data came from plain tags rather than FF21. The M33_03 handler then
        /// raises emvUnencryptedAuthRequested instead of emvAuthRequested.
        /// </summary>
        protected Boolean unEncryptedDataCached;
        /// <summary>
        /// Set when checkEMVSwipe refuses a swipe of a chip card; cleared by resetTransaction.
        /// </summary>
        protected Boolean emvSwipeBlocked;

        /// <summary>
        /// Allows a cancel only while no auth is pending. In waiting_for_gateway_result or
        /// waiting_for_icc_confirm it returns false and changes nothing. In any other step it runs
        /// a full reset, amount and fallback count included, and returns true.
        /// </summary>
        public Boolean cancelTransactionBeforeAuth()
        {
            if((curTransProgress != transProgress.waiting_for_gateway_result) && (curTransProgress != transProgress.waiting_for_icc_confirm))
            {
                resetTransaction();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears the per-transaction fields and returns the device to its idle state with M10.
        /// bresetAmount=false keeps lastAmountUsed so a caller can send the same amount again.
        /// bresetFallBackCount=false keeps the fallback count and type so a chip-read failure still
        /// counts toward fallback on the next attempt.
        /// </summary>
        protected void resetTransaction(Boolean bresetAmount = true, Boolean bresetFallBackCount = true)
        {
            serviceCodeNotFound = true;
            pinpadLogger("Reset Transaction Called");
            emvSwipeBlocked = false;
            KSN = "";
            track1Data = "";
            track2Data = "";
            CVM = "";
            currentTransSuccessful = false;
            currentTransactionId = "";
            entryMode = transEntryMode.unknown;
            unEncryptedDataCached = false;
            if (bresetAmount)
            {
                lastAmountUsed = "";
            }
            if (bresetFallBackCount)
            {
                currentFallBackType = fallBackType.no_fallback;
                emvFallBackCount = 0;
                // Only the full form marks the reset as self-initiated, so the M10 handler does
                // not treat the next M10 as a customer cancel. The (false, false) form used on
                // card removal does not set this flag.
                resetInitiated = true;
            }
          
            // Sets P74 to "1" and sends M10 with a timeout of 3. A TerminalCommunicationException
            // here is caught, so the local fields below are still reset when the device cannot be
            // reached.
            try
            {
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P74_Tag_Type, "1", false);
                this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M10, 3);
            }
            catch (TerminalCommunicationException ter)
            {
            }

            // The progress and chip flags change only after the device call, so a failed send
            // still leaves the class ready for a new transaction.
            curTransProgress = transProgress.not_started;
            emvTransInprogress = false;
        }
        /// <summary>
        /// Number of chip read failures at which the M33_05 handler raises emvFallBackToMSR. With
        /// 3, the first two failures raise emvCardReadError with 2 and 1 attempts left.
        /// </summary>
        private int maxCardReadErrorsBeforeFallback = 3;
        /// <summary>
        /// Amount last sent with setAmount or setCreditCardType; an empty value means no amount. It
        /// survives resetTransaction(false, ...) so the card-removal and M24 paths can send it
        /// again.
        /// </summary>
        private string lastAmountUsed = "";

        /// <summary>
        /// Only builds local state. No device call happens until initializeDevice, setComPortInfo
        /// and connect are run in that order.
        /// </summary>
        public CylelorSybenoDeviceCom()
        {
            comState = 0;
            CommSet = new SETTINGS_COMMUNICATION();
            entryMode = transEntryMode.unknown;
            mySybenoRBAWrapper = SybenoRBASDKWrapper.getWrapperInstance();
        }
        /// <summary>
        /// Casts the raw stage number to termState, so the enum members must line up with the
        /// values 0 to 4 that comState takes.
        /// </summary>
        public termState getCommState()
        {
            return (termState)comState;
        }

        /// <summary>
        /// Default log sinks that initializeDevice uses when the caller passes none. They discard
        /// every message.
        /// </summary>
        private void callTraceLogger(string msg)
        {

        }
        private void callPinPadLogger(string msg)
        {

        }

        /// <summary>
        /// Initializes the SDK, installs the log handlers and the unsolicited-message handler, sets
        /// the link timeouts and moves comState to 1. On any result other than NONE the error is
        /// returned, nothing else is set, and comState stays where it was.
        /// </summary>
        public ERROR_ID initializeDevice(LogHandler apiLogHandler = null, LogHandler mypinpadLogger = null)
        {
            if (apiLogHandler == null)
            {
                apiLogHandler = callTraceLogger;
            }
            if (mypinpadLogger == null)
            {
                mypinpadLogger = callPinPadLogger;
            }
            // Stored before the SDK call, so a logger is in place even if Initialize fails.
            pinpadLogger = mypinpadLogger;

            ERROR_ID ret = RBA_API.Initialize();
            if (ret == ERROR_ID.NONE)
            {
            
                RBA_API.logHandler = apiLogHandler;
                RBA_API.SetDefaultLogLevel(LOG_LEVEL.DEBUG);
                // From here on, every unsolicited device message is delivered to pinpadHandler.
                PinPadMessageHandler pinpadHandlerDelegate = pinpadHandler;
                RBA_API.pinpadHandler = pinpadHandlerDelegate;

             
                // Connect, receive and send timeouts are all set to 1000 before any connect is
                // attempted.
                SETTINGS_COMM_TIMEOUTS timeouts;
                timeouts.ConnectTimeout = 1000; 
                timeouts.ReceiveTimeout = 1000;
                timeouts.SendTimeout = 1000;
                RBA_API.SetCommTimeouts(timeouts);
                comState = 1;
            }
            return ret;
        }

        private void listPortInfo()
        {
            string portName = string.Empty;
            string portFriendlyName = string.Empty;
        }

        /// <summary>
        /// Reads device setting category "19", subcategory "1" with M61 and reports true only when
        /// P265 comes back exactly "1". connect uses this to seed emvSupported.
        /// </summary>
        public bool isEMVContactEntryTypeSupported()
        {
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P260_Data_Category,  "19", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P261_Subcategory, "1", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M61, SybenoRBASDKWrapper.DefaultTimeout);
            string p265 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P265_Data_Configuration_Param);
            if (p265 == "1")
            {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Writes "1" to the same setting that isEMVContactEntryTypeSupported reads, using M60. It
        /// also turns on emvSupported and fallbackSupported locally, which enables the swipe check
        /// in the M19 handler and fallback in checkEMVSwipe.
        /// </summary>
        public void enableEMVContactEntryType()
        {
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P256_Data_Category, "19", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P257_Subcategory, "1", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P258_Data_Config_Param, "1", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M60, SybenoRBASDKWrapper.DefaultTimeout);
            this.fallbackSupported = true;
            this.emvSupported = true;
        }

        /// <summary>
        /// Writes "0" to that setting and clears both local flags. With emvSupported false, the M19
        /// handler accepts swipes without looking up a service code.
        /// </summary>
        public void disableEMVContactEntryType()
        {
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P256_Data_Category, "19", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P257_Subcategory, "1", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P258_Data_Config_Param, "0", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M60, SybenoRBASDKWrapper.DefaultTimeout);
            this.fallbackSupported = false;
            this.emvSupported = false;
        }

        /// <summary>
        /// Writes category "7", subcategory "29" with M60. getCvv2=true sends "1" and false sends
        /// "2", while disableKeyEntryType sends "0" to the same setting.
        /// </summary>
        public void enableKeyEntryType(Boolean getCvv2 = true)
        {
            string cvv2ConfigStr = "";
            if (getCvv2)
            {
                cvv2ConfigStr = "1";
            }
            else
            {
                cvv2ConfigStr = "2";
            }
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P256_Data_Category, "7", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P257_Subcategory, "29", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P258_Data_Config_Param, cvv2ConfigStr, false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M60, SybenoRBASDKWrapper.DefaultTimeout);
        }

        public void disableKeyEntryType()
        {
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P256_Data_Category, "7", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P257_Subcategory, "29", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P258_Data_Config_Param, "0", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M60, SybenoRBASDKWrapper.DefaultTimeout);
        }

        /// <summary>
        /// Enable and disable write "1" and "0" to category "8", subcategory "1" with M60. No local
        /// flag is changed.
        /// </summary>
        public void enableNFCEntryType()
        {
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P256_Data_Category, "8", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P257_Subcategory, "1", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P258_Data_Config_Param, "1", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M60, SybenoRBASDKWrapper.DefaultTimeout);
        }

        public void disableNFCEntryType()
        {
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P256_Data_Category, "8", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P257_Subcategory, "1", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P258_Data_Config_Param, "0", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M60, SybenoRBASDKWrapper.DefaultTimeout);
        }

        /// <summary>
        /// Writes "1" at position 20 of each category "21" record; see setPinBypass.
        /// </summary>
        public void setPinBypassOn()
        {
            this.setPinBypass(true);
        }
        /// <summary>
        /// Walks subcategories from 1 upward, rewriting position 20 of each value, and stops at the
        /// first value with no position 20 (20 characters or fewer).
        /// </summary>
        private void setPinBypass(Boolean setOn)
        {
            // Records are numbered from 1, so subcategory 0 is never read.
            byte subCat = 0x01;
            string fieldVal;
            string updatedFieldVal;

            string newField;
            if (setOn)
            {
                newField = "1";
            }
            else
            {
                newField = "0";
            }
            while(true)
            {
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P260_Data_Category, "21", false);
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P261_Subcategory, subCat.ToString(), false);
                this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M61, SybenoRBASDKWrapper.DefaultTimeout);
                fieldVal = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P265_Data_Configuration_Param);
                // Stopping at 20 characters or fewer also stops on the empty value a missing
                // subcategory returns, and keeps Substring(21) from running past the end.
                if (fieldVal.Length <= 20)
                {
                    return;
                }
                // Example: a 25-character value keeps characters 0 to 19, puts newField at index
                // 20 and keeps characters 21 to 24, so the length is unchanged.
                updatedFieldVal = fieldVal.Substring(0, 20) + newField + fieldVal.Substring(21);
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P256_Data_Category, "21", false);
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P257_Subcategory, subCat.ToString(), false);
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P258_Data_Config_Param, updatedFieldVal, false);
                this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M60, SybenoRBASDKWrapper.DefaultTimeout);
                subCat++;
            }
            
        }

        public void setPinBypassOff()
        {
            this.setPinBypass(false);
        }
        /// <summary>
        /// Only stores the RS-232 settings in CommSet and moves comState to 2; nothing is sent
        /// until connect. Calling it again replaces the settings and resets the stage to 2 even
        /// after a connect.
        /// </summary>
        public void setComPortInfo(string comPort, uint comBaudRate, uint comDataBits, uint comParity, uint comStopBits, uint comFlowControl)
        {
            CommSet.interface_id = 1;
            CommSet.rs232_config.ComPort = comPort;
            CommSet.rs232_config.BaudRate = comBaudRate;
            CommSet.rs232_config.DataBits = comDataBits;
            CommSet.rs232_config.Parity = comParity;
            CommSet.rs232_config.StopBits = comStopBits;
            CommSet.rs232_config.FlowControl = comFlowControl;
            comState = 2;
        }

        /// <summary>
        /// Requires comState 2 and throws otherwise, including when already at 3 or 4.
        /// ALREADY_CONNECTED counts as success. After the link is up it reads encryption and chip
        /// support from the device, so a device that answers neither is treated as not connected.
        /// </summary>
        public Boolean connect()
        {
            if (comState == 2)
            {
                ERROR_ID ret = RBA_API.Connect(CommSet);
                if (ret == ERROR_ID.NONE || ret == ERROR_ID.ALREADY_CONNECTED)
                {
                    comState = 3;
                    // Any exception from the encryption probe moves the stage back to 2 and
                    // returns false, so the caller can retry connect without calling
                    // setComPortInfo again.
                    try { this.encryptedDevice = this.isDeviceEncrypted(); }
                    catch (Exception e)
                    {
                        comState = 2;
                        return false;
                    }
                    // An exception here is not caught, so connect throws with comState already at
                    // 3.
                    this.emvSupported = isEMVContactEntryTypeSupported();
                    
                    return true;
                }
                else
                {
                    return false;
                }

            }
            throw new Exception("not connected");
        }
        /// <summary>
        /// Reads one device custom variable with M29 by its number. The value is returned only when
        /// the access status P182 is "2"; any other status gives an empty string. Example:
        /// CONFIG_VERSION sends "1" in P181.
        /// </summary>
        private string getCustomVariable(CYLELOR_DEVICE_CONFIG_VAR cylelorVar)
        {
            byte customVarNum = ((byte)cylelorVar);
            string configVersion = "";

            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P181_Custom_Session_State, customVarNum.ToString(), false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M29, SybenoRBASDKWrapper.DefaultTimeout);

            if (this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P182_Custom_Session_State_variable_access_status) == "2")
            {
                configVersion = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P184_Custom_Session_State_variable_data);
            }
            return configVersion;
        }
        /// <summary>
        /// Collects four trimmed device values: config version, minimum SDK version, minimum RBA
        /// version and description. Missing variables appear as empty strings, not as missing keys,
        /// so isDeviceCompatible can index all four.
        /// </summary>
        public Dictionary<CYLELOR_DEVICE_CONFIG_VAR, string> getConfigVersions()
        {
            Dictionary<CYLELOR_DEVICE_CONFIG_VAR, string> configVersions = new Dictionary<CYLELOR_DEVICE_CONFIG_VAR, string>();
            string deviceConfigVer = getCustomVariable(CYLELOR_DEVICE_CONFIG_VAR.CONFIG_VERSION).Trim();
            configVersions.Add(CYLELOR_DEVICE_CONFIG_VAR.CONFIG_VERSION, deviceConfigVer);

            string minSDKVer = getCustomVariable(CYLELOR_DEVICE_CONFIG_VAR.MIN_SDK_VERSION).Trim();
            configVersions.Add(CYLELOR_DEVICE_CONFIG_VAR.MIN_SDK_VERSION, minSDKVer);

            System.Version curVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            string minCompatibleRBAVer = getCustomVariable(CYLELOR_DEVICE_CONFIG_VAR.MIN_COMPATIBLE_RBA_VERSION).Trim();
            configVersions.Add(CYLELOR_DEVICE_CONFIG_VAR.MIN_COMPATIBLE_RBA_VERSION, minCompatibleRBAVer);

            configVersions.Add(CYLELOR_DEVICE_CONFIG_VAR.DESCRIPTION, getCustomVariable(CYLELOR_DEVICE_CONFIG_VAR.DESCRIPTION).Trim());

            return configVersions;
        }
        /// <summary>
        /// Compares the device's config against this assembly and the device's RBA version. All
        /// failures found are collected into one TerminalSDKCompatibilityException. The method
        /// returns true or throws, so callers must catch the exception to learn the reasons.
        /// </summary>
        public Boolean isDeviceCompatible()
        {
            Boolean isCompatible = true;
            string deviceConfigVer = getCustomVariable(CYLELOR_DEVICE_CONFIG_VAR.CONFIG_VERSION).Trim();
            Dictionary<CYLELOR_DEVICE_CONFIG_VAR, string> configVersions = getConfigVersions();
            int curRBAVer = getRBADeviceVersion();
            string errString = "";
            List<TerminalSDKCompatibilityException.ConfigError> configFailReasons = new List<TerminalSDKCompatibilityException.ConfigError>();
            // An empty config version throws at once with WRONG_PROFILE_VERSION and skips the SDK
            // and RBA checks.
            if (configVersions[CYLELOR_DEVICE_CONFIG_VAR.CONFIG_VERSION] == "")
            {
                errString = "Unknown Device Config is Too Old for SDK( " + ((byte)CYLELOR_SDK_CONFIG_VAR.MIN_CONFIG_VERSION).ToString() + ")" + Environment.NewLine;
                configFailReasons.Add(TerminalSDKCompatibilityException.ConfigError.WRONG_PROFILE_VERSION);
                throw new TerminalSDKCompatibilityException(errString, configFailReasons);
            }
            // Int32.Parse throws FormatException for non-numeric text, before any reason is
            // collected.
            int curConfigVer = Int32.Parse(configVersions[CYLELOR_DEVICE_CONFIG_VAR.CONFIG_VERSION]);

            // The threshold is the byte value of MIN_CONFIG_VERSION, which is 2: a device config
            // "1" fails and "3" passes.
            if (curConfigVer < ((byte)CYLELOR_SDK_CONFIG_VAR.MIN_CONFIG_VERSION))
            {
                errString = "Device Config (" + curConfigVer.ToString() + ") Too Old for SDK( " + ((byte)CYLELOR_SDK_CONFIG_VAR.MIN_CONFIG_VERSION).ToString() + ")" + Environment.NewLine;
                configFailReasons.Add(TerminalSDKCompatibilityException.ConfigError.WRONG_PROFILE_VERSION);
            }

            System.Version curSDKVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            System.Version minSDKVer = new Version(configVersions[CYLELOR_DEVICE_CONFIG_VAR.MIN_SDK_VERSION]);
            if (minSDKVer > curSDKVer)
            {
                configFailReasons.Add(TerminalSDKCompatibilityException.ConfigError.MIN_SDK_VERSION_NOT_MET);
                errString += "CYLELOR SDK (" + curSDKVer.ToString() + ") Too Old for config( " + minSDKVer.ToString() + ")" + Environment.NewLine;
            }

            int curRBAVerInt = curRBAVer;
            // Example: device RBA 1400 with a minimum of "1500" adds MIN_RBA_VERSION_NOT_MET. An
            // empty minimum makes Int32.Parse throw.
            int minCompatibleRBAVerInt = Int32.Parse(configVersions[CYLELOR_DEVICE_CONFIG_VAR.MIN_COMPATIBLE_RBA_VERSION]);

           
                if (curRBAVerInt < minCompatibleRBAVerInt)
                {
                    errString += "RBA on device  (" + curRBAVerInt + ") Too Old for config( " + minCompatibleRBAVerInt + ")" + Environment.NewLine;
                    configFailReasons.Add(TerminalSDKCompatibilityException.ConfigError.MIN_RBA_VERSION_NOT_MET);
                }
            
            
            // Reasons collected by the version checks are reported together, with errString
            // holding one line per failure.
            if (configFailReasons.Count > 0)
            {
                throw new TerminalSDKCompatibilityException(errString, configFailReasons);
            }
            return isCompatible;
        }

        /// <summary>
        /// Uploads a host file to the terminal with M111, under its bare file name. For .TGZ, .PGZ,
        /// .OGZ and .MP4 (matched case-insensitively through ToUpper), P270 is "0" and M97 is sent
        /// after the upload; other files use "1". It returns true whenever no exception is thrown.
        /// </summary>
        public bool putFile(string osFileName)
        {
            string extension = Path.GetExtension(osFileName).ToUpper();
            string continueMsg = "1";
            // Example: "pkg/forms.tgz" gives extension ".TGZ", so continueMsg becomes "0", and
            // P272 gets "forms.tgz".
            if((extension == ".TGZ") || (extension == ".PGZ") || (extension == ".OGZ") || (extension == ".MP4"))
            {
                continueMsg = "0";
            }
            string tempFileNameStr = Path.GetFileName(osFileName);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P266_File_Source_Type, "0", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P267_File_Block_Size, "8", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P270_File_Type, continueMsg, false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P271_File_Operation, "1", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P497_File_Name, osFileName, false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P272_Target_File_Name, tempFileNameStr, false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M111, SybenoRBASDKWrapper.DefaultTimeout);
            
                // The status and file length reported by the device are only logged, so a refused
                // upload still returns true.
                this.pinpadLogger("P62_RES_STATUS " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P274_File_Operation_Status));
                this.pinpadLogger("P62_RES_FILE_LENGTH " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P275_Targeted_File_Length));

                if (continueMsg == "0")
                {
                    this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M97, SybenoRBASDKWrapper.DefaultTimeout);
                }
               
                
            return true;
        }

        private string getEMVContactCRC()
        {
            return getFileCRC("CYLELOR.INI");
        }
        /// <summary>
        /// Asks the device with M63 for the CRC of a stored file. P280 is read only when the status
        /// P278 is "0"; otherwise the result is an empty string. getEMVContactCRC calls it with a
        /// fixed file name.
        /// </summary>
        private string getFileCRC(string fileName)
        {
            string crc = "";
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P276_File_Name, fileName, false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P277_Type, "1", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M63, SybenoRBASDKWrapper.DefaultTimeout);
            string p278 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P278_File_Operation_Status);
            if (p278 == "0")
            {
                crc = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P280_DF_CRC);
            }
            return crc;
        }
        /// <summary>
        /// Reads one page of the current screen with M11 and returns P78. A
        /// TerminalCommunicationException gives an empty string instead of throwing.
        /// </summary>
        private string getCurrentDisplayText()
        {
            string text = "";
            try
            {
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P76_Number_of_Pages, "01", false);
                this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M11, SybenoRBASDKWrapper.DefaultTimeout);
                string p77 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P77_Current_Page);
                text = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P78_Lines_Page1);
            }
            catch (TerminalCommunicationException ter)
            {
            }
            return text;
        }

        /// <summary>
        /// Needs only comState 1 because GetVersion asks the SDK, not the device.
        /// </summary>
        public string getRBAApiVersion()
        {
            string apiVer="";
            if( comState >= 1)
            {
                apiVer = RBA_API.GetVersion();

            }
            else
            {
                throw new Exception("not connected");
            }
            return apiVer;
        }
        /// <summary>
        /// Sends M7 and parses P22 as an integer, so non-numeric version text throws
        /// FormatException. isDeviceCompatible relies on this value for its RBA check.
        /// </summary>
        public int getRBADeviceVersion()
        {
            if( comState >= 1)
            {
                this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M7, SybenoRBASDKWrapper.DefaultTimeout);
                return Int32.Parse(this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P22_RBA_Version));
            }
            else
            {
                throw new Exception("not connected");
            }
        }

        /// <summary>
        /// Reads category "91", subcategory "1" with M61 and reports encryption only when P265 is
        /// exactly "11"; any other reply, including empty, counts as unencrypted.
        /// </summary>
        public Boolean isDeviceEncrypted()
        {
            Boolean encrypted = false;
            string p265 = "";

            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P260_Data_Category, "91", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P261_Subcategory, "1", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M61, SybenoRBASDKWrapper.DefaultTimeout);
            p265 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P265_Data_Configuration_Param);
            if(p265 == "11")
            {
                encrypted = true;
            }
            else
            {
                encrypted = false;
            }
            return encrypted;

        }

        
        /// <summary>
        /// Requires comState 3 and throws otherwise. It writes one setting with M60, then sends M1
        /// with the terminal id and password parameters. A TerminalCommunicationException in either
        /// step returns false and leaves comState at 3. Success moves it to 4, which the
        /// transaction calls require.
        /// </summary>
        public Boolean setTerminalOnline()
        {
            if (comState == 3)
            {
                try
                {
                    

                    this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P256_Data_Category, "5", false);
                    this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P257_Subcategory, "2", false);
                    this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P258_Data_Config_Param, "1", false);
                    this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M60, SybenoRBASDKWrapper.DefaultTimeout);

                    this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P2_Terminal_ID, "0000", false);
                    this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P3_Password, "0000", false);
                    this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M1, SybenoRBASDKWrapper.DefaultTimeout);
                }
                catch (TerminalCommunicationException ter)
                {
                    return false;
                }
                comState = 4;
                return true;
            }
            throw new Exception("Terminal not connected");
        }

        /// <summary>
        /// These getters send no message before reading, so they return whatever the wrapper holds
        /// for P4, P5 or P22 at the time of the call.
        /// </summary>
        public string getTerminalAppId()
        {
            if (comState == 4)
            {
                return this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P4_Terminal_Application_ID);
            }
            throw new Exception("Terminal not online");
        }
        public string getTerminalParamId()
        {
            if (comState == 4)
            {
                return this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P5_Terminal_Parameter_ID);
            }
            throw new Exception("Terminal not online");
        }

        public string getTerminalAppVersion()
        {
            if (comState == 4)
            {
                return this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P22_RBA_Version);
            }
            throw new Exception("Terminal not online");
        }

        /// <summary>
        /// Only local state changes. Nothing is sent, and card data from an earlier transaction is
        /// not cleared; resetTransaction does that.
        /// </summary>
        public void startNewTrans()
        {
            entryMode = transEntryMode.unknown;
            curTransProgress = transProgress.started;
        }

        /// <summary>
        /// Sends transaction type "01" with M14. A communication failure returns false, and a
        /// comState other than 4 throws.
        /// </summary>
        protected Boolean setSaleTransaction()
        {
            if (comState == 4)
            {
                try
                {
                    this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P88_Transaction_Type, "01", false);
                    this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M14, SybenoRBASDKWrapper.DefaultTimeout);
                }
                catch (TerminalCommunicationException ter)
                {
                    return false;
                }
                return true;
            }
            throw new Exception("Terminal not online");
        }

        /// <summary>
        /// Same as setSaleTransaction with type "03" and a timeout of 3. On success it also clears
        /// resetInitiated, so a later M10 is read as a real cancel or reset.
        /// </summary>
        public Boolean setCreditTransaction()
        {
            if (comState == 4)
            {
                try
                {
                    this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P88_Transaction_Type, "03", false);
                    this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M14, 3);
                    resetInitiated = false;
                }
                catch (TerminalCommunicationException ter)
                {
                    return false;
                }
                return true;
            }
            throw new Exception("Terminal not online");
        }
        /// <summary>
        /// Pads the amount to at least three digits, keeps it as lastAmountUsed, sends it with M13
        /// and waits for the customer's confirmation. Example: "5" becomes "005", "1234" is
        /// unchanged. Padding happens before the stage check, so a null amount throws before the
        /// comState test.
        /// </summary>
        public void setAmount(string amount)
        {
            amount = amount.PadLeft(3, '0');
            if (comState == 4)
            {
                // Clearing resetInitiated here means a later M10 cancel is reported instead of
                // being taken for the reset's own M10.
                resetInitiated = false;
                this.lastAmountUsed = amount;
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P86_Amount, amount, false);
                this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M13, 3);
                curTransProgress = transProgress.waiting_for_amount_confirm;
            }
            else
            {
                throw new Exception("Terminal not online");
            }
        }
        /// <summary>
        /// Sends M4 with card type "0" and forced payment "B". A non-empty amount is also sent in
        /// P10 and stored as lastAmountUsed unpadded; an empty amount leaves both untouched.
        /// </summary>
        public void setCreditCardType(string amount = "")
        {
            if (comState == 4)
            {
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P8_Card_Type, "0", false);
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P9_Force_Payment_Type, "B", false);
                if (amount != "")
                {
                    this.lastAmountUsed = amount;
                    this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P10_Amount, amount, false);
                }
                this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M4, 3);
            }
            else
            {
                throw new Exception("Terminal not online");
            }
        }

        /// <summary>
        /// Does anything only when comState is above 3. It sends M0, disconnects, shuts the SDK
        /// down and sets comState to 0. Errors from M0 or Disconnect are logged, and Shutdown still
        /// runs after them.
        /// </summary>
        public void sleepTerm()
        {
            if (comState > 3)
            {
                try
                {
                    this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M0, SybenoRBASDKWrapper.DefaultTimeout);
                    ERROR_ID retVal = RBA_API.Disconnect();
                    if (retVal == ERROR_ID.NONE)
                    {
                        pinpadLogger("Disconnected");
                    }
                }
                catch (Exception e)
                {
                    pinpadLogger("exception occured!!" + Environment.NewLine + e.ToString());
                }
                ERROR_ID retSetup = RBA_API.Shutdown();
                if (retSetup == ERROR_ID.NONE)
                {
                    pinpadLogger("Shutdown");
                }
                comState = 0;
            }
        }

        /// <summary>
        /// Sends the card type and the stored amount again, in that order, after a custom message
        /// (M24) or a chip read (M33_02). An empty lastAmountUsed sends nothing; a comState other
        /// than 4 throws.
        /// </summary>
        public void doRemainingPrepTestTransaction()
        {
            if (comState == 4)
            {
                if (lastAmountUsed != "")
                {
                    setCreditCardType(lastAmountUsed);
                    setAmount(lastAmountUsed);
                }
            }
            else {
                throw new Exception("Terminal not online");
            }
        }

        private delegate void customMsgDelegate();
        /// <summary>
        /// Sends a raw custom display message: a fixed header, then "TPROMPTLINE1," with the
        /// prompt, then "t," with the timeout, with the fields joined by the 0x1C separator.
        /// Example: ("25", 5) becomes the header, separator, "TPROMPTLINE1,25", separator, "t,5".
        /// The SDK result is not checked.
        /// </summary>
        private void displayCustomMessage(string promptIdOrText, int timeoutInSeconds, customMsgDelegate postCustomMsgFunction = null)
        {
            StringBuilder messageStr = new StringBuilder();
            byte[] separatorByte = { 0x1c };

            string separatorStr = System.Text.Encoding.ASCII.GetString(separatorByte);


            messageStr.Append("24.MSG.K3Z");
            messageStr.Append(separatorStr);
            messageStr.Append("TPROMPTLINE1,");
            messageStr.Append(promptIdOrText);
            messageStr.Append(separatorStr);
            messageStr.Append("t,");
            messageStr.Append(timeoutInSeconds.ToString());
            var finalMessage = messageStr.ToString();

            ERROR_ID errorId = RBA_API.SendCustomMessage(finalMessage, true);
            // A null callback leaves any callback that is already stored in place, so the next M24
            // may still run it.
            if (postCustomMsgFunction != null)
            {
                customMSGCall = postCustomMsgFunction;
            }
        }
        /// <summary>
        /// Restarts the amount prompt after a rejection when no chip card is in the reader. It
        /// keeps the amount, clears the fallback count, then sends the amount again if one is
        /// stored.
        /// </summary>
        private void postMessageRejection()
        {
            if (!emvCardHasBeenInserted)
            {
                resetTransaction(false, true);

                pinpadLogger(" tempLast amount  : " + lastAmountUsed);
                if (lastAmountUsed != null)
                {
                    if (lastAmountUsed != "")
                    {
                        setAmount(lastAmountUsed);

                    }
                }
            }

        }
        /// <summary>
        /// Answers an M19 swipe request with M19. The M19 handler sends "B" to go on with the
        /// swipe; checkEMVSwipe sends "-" to refuse it.
        /// </summary>
        private void sendSTBResponse(string paymentType, string accountNumber, string counter)
        {
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P115_STCA_Payment_Type, paymentType, false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P117_ACCT_NO, accountNumber, false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P116_STCA_Counter, counter, false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M19, SybenoRBASDKWrapper.DefaultTimeout);
        }

        /// <summary>
        /// Decides whether a swipe may go ahead. It reads the service code from a device session
        /// variable; an empty value yields emvUnknown so getEMVStatus asks again. A code starting
        /// with '2' or '6' is refused unless enough chip failures allow fallback. A
        /// TerminalCommunicationException returns the status found so far.
        /// </summary>
        private emvDetectionState checkEMVSwipe(string accountNumber, string counter)
        {
            emvDetectionState curDetectionStatus = emvDetectionState.emvUnknown;
            try
            {
                pinpadLogger("checking for EMV SWIPE");

                string serviceCode = "";
                this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P181_Custom_Session_State, "000413", false);
                this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M29, SybenoRBASDKWrapper.DefaultTimeout);
                if (this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P182_Custom_Session_State_variable_access_status) == "2")
                {
                    serviceCode = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P184_Custom_Session_State_variable_data);
                }
                if (serviceCode != "")
                {
                    pinpadLogger("Service Code found ");
                    pinpadLogger("emvFallBack count = " + emvFallBackCount.ToString());
                    // Example: with fallbackSupported true and emvFallBackCount at 3, the
                    // condition is false, fallback is allowed and the chip-card swipe proceeds.
                    // With fallback unsupported, a chip card is refused no matter how many
                    // failures there were.
                    if ((emvFallBackCount < this.maxCardReadErrorsBeforeFallback) || !this.fallbackSupported)
                    {
                        // The refusal is sent from here, so a caller that gets emvBlocked must not
                        // send another M19 answer.
                        if ((serviceCode[0] == '2') || (serviceCode[0] == '6'))
                        {
                                string statusCmd = "-";
                            emvSwipeBlocked = true;
                            emvCardSwipeBlocked();
                                pinpadLogger("EMV CARD DETECTED: ");
                                this.sendSTBResponse(statusCmd, accountNumber, counter);
                                return emvDetectionState.emvBlocked;
                        }
                        else
                        {
                            curDetectionStatus = emvDetectionState.notEMV;
                        }
                    }
                    else
                    {
                        curDetectionStatus = emvDetectionState.emvFallBackAllowed;
                    }
                }
               
            }
            catch (TerminalCommunicationException terminalCommException)
            {
            }
            return curDetectionStatus;
            
        }

        /// <summary>
        /// Polls checkEMVSwipe up to 5 times, waiting 500 ms before each try, until it returns
        /// something other than emvUnknown. The M19 handler is blocked for at least 2.5 seconds
        /// when the service code never arrives, and then emvUnknown is returned.
        /// </summary>
        private emvDetectionState getEMVStatus(string accountNumber, string counter)
        {
            int detectedCount = 0;
             emvDetectionState curDetectionStatus = emvDetectionState.emvUnknown;
            do
            {
                Thread.Sleep(500);
                pinpadLogger("Callling check EMV SWIPE for Amount check");
                curDetectionStatus = this.checkEMVSwipe(accountNumber, counter);
                    pinpadLogger("EMV check swipe result " + curDetectionStatus.ToString());
                    detectedCount++;

            } while ((curDetectionStatus == emvDetectionState.emvUnknown) && (detectedCount < 5));
            return curDetectionStatus;
        }

        private void getReciept()
        {
            this.showReceipt();
        }

        public void sendNonEMVAuthResponse(Byte gwResponse, string transactionId = "")
        {

        }

        /// <summary>
        /// Answers the chip's online request with M104. Tag 8A is "00" when gwResponse equals
        /// Approved and "05" otherwise, then each gateway tag is added as raw bytes. Progress
        /// becomes waiting_for_icc_confirm, which blocks cancelTransactionBeforeAuth until M33_05
        /// finishes the transaction.
        /// </summary>
        public void sendEMVAuthResponse(Dictionary<string, string> parsedEMVTags, byte gwResponse, string transactionId = "")
        {

            mySybenoRBAWrapper.SetParam(PARAMETER_ID.P447_Function_ID, "00", false);
            mySybenoRBAWrapper.SetParam(PARAMETER_ID.P448_Element_Group_ID, "0", false);
            mySybenoRBAWrapper.SetParam(PARAMETER_ID.P449_Data_Field_ID, "0", false);
            // An empty transactionId keeps the id already stored, which the M33_05 handler tests
            // before it requests an update and a receipt.
            if( transactionId != "")
            { 
                currentTransactionId = transactionId;
            }
            if(gwResponse == Approved)
            {
                pinpadLogger("Approved response is 1");
                RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.M104, 0x8a, "00");
                // Only an approved answer sets currentTransSuccessful, which the M33_05 handler
                // uses to choose between void and approval.
                currentTransSuccessful = true;
            }
            else
            {
                pinpadLogger("DECLINED response is not 1");
                RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.M104, 0x8a, "05");
            }
            // Keys and values are hex strings. Example: "9F27" with "80" adds tag 0x9F27 with one
            // byte 0x80. A null dictionary sends only tag 8A.
            if (parsedEMVTags != null)
            {
                byte[] tagValueArray;
                int tagIdInt;
                foreach (var entry in parsedEMVTags)
                {

                    try
                    {
                        tagValueArray = StringToByteArrayFastest(entry.Value);
                        tagIdInt = GetHexValOfEMVTagIdStr(entry.Key);

                    }catch(Exception e)
                    {
                        // Any key or value that is odd-length or not hex stops the answer before
                        // M104 is sent, with tags already added waiting in the SDK.
                        throw new GatewayDataException("EMV Tags could not be parsed");
                    }
                    pinpadLogger("tagId " + tagIdInt.ToString("X2"));
                    pinpadLogger("Value " + BinaryUtil.ByteArrayToHexString(tagValueArray));
                    RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.M104, tagIdInt, tagValueArray);
                }

            }
            mySybenoRBAWrapper.ProcessMessage(RBA_SDK.MESSAGE_ID.M104, SybenoRBASDKWrapper.DefaultTimeout);
            curTransProgress = transProgress.waiting_for_icc_confirm;

        }
        /// <summary>
        /// Declines the transaction. During a chip transaction, the gateway tags and then tag 8A
        /// with responseCode go out in M104. Otherwise an M50 reply with code "NN" and text
        /// "Declined" goes through processAuthResponse, which waits 5 seconds and then resets.
        /// </summary>
        public void sendAuthDeclined(string transactionId = "", Dictionary<string, string> parsedEMVTags = null, string responseCode = "05")
        {
            if (emvTransInprogress)
            {
                if (transactionId != "")
                {
                    currentTransactionId = transactionId;
                }
                if (parsedEMVTags != null)
                {
                    byte[] tagValueArray;
                    int tagIdInt;
                    foreach (var entry in parsedEMVTags)
                    {
                        try
                        {
                            tagValueArray = StringToByteArrayFastest(entry.Value);
                            tagIdInt = GetHexValOfEMVTagIdStr(entry.Key);

                        }
                        catch (Exception e)
                        {
                            throw new GatewayDataException("EMV Tags could not be parsed");
                        }
                        pinpadLogger("tagId " + tagIdInt.ToString("X2"));
                        pinpadLogger("Value " + BinaryUtil.ByteArrayToHexString(tagValueArray));
                        RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.M104, tagIdInt, tagValueArray);
                    }

                }

                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P447_Function_ID, "00", false);
                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P448_Element_Group_ID, "0", false);
                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P449_Data_Field_ID, "0", false);


                // Tag 8A is added after the gateway tags, so responseCode follows any 8A entry the
                // gateway sent in parsedEMVTags.
                RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.M104, 0x8A, responseCode);

                mySybenoRBAWrapper.ProcessMessage(RBA_SDK.MESSAGE_ID.M104, SybenoRBASDKWrapper.DefaultTimeout);
            }
            else
            {
                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P222_Auth_Mesg_Code, "NN", false);
                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P225_Auth_Response_Txt, "Declined", false);
                this.processAuthResponse(transactionId, "000000");
            }
        }

        /// <summary>
        /// Sends an error answer. During a chip transaction, tag 8A is "05" in M104, and when
        /// online is false the extra tag 0xD1004 is sent with "0". Otherwise an M50 reply with code
        /// "EE" goes through processAuthResponse.
        /// </summary>
        public void sendAuthErrored(string transactionId = "", Boolean online = true)
        {
            if (emvTransInprogress)
            {
                if (transactionId != "")
                {
                    currentTransactionId = transactionId;
                }
                if(!online)
                {
                    RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.M104, 0xD1004, "0");
                }
                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P447_Function_ID, "00", false);
                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P448_Element_Group_ID, "0", false);
                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P449_Data_Field_ID, "0", false);


                RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.M104, 0x8A, "05");
   
                mySybenoRBAWrapper.ProcessMessage(RBA_SDK.MESSAGE_ID.M104, SybenoRBASDKWrapper.DefaultTimeout);
            }
            else
            {
                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P222_Auth_Mesg_Code, "EE", false);
                mySybenoRBAWrapper.SetParam(PARAMETER_ID.P225_Auth_Response_Txt, "Declined", false);
                this.processAuthResponse(transactionId, "000000");
            }
        }

        /// <summary>
        /// Turns a hex string into bytes, two digits per byte. Example: "0A1B" gives {0x0A, 0x1B};
        /// "" gives an empty array; an odd length throws before any digit is read.
        /// </summary>
        private static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                throw new Exception("The binary key cannot have an odd number of digits");
            }
            byte[] arr = new byte[hex.Length >> 1];
            for (int i = 0; i < (hex.Length >> 1); ++i)
            {
                // i << 1 is the index of the high digit and (i << 1) + 1 that of the low one, so
                // each byte is high * 16 + low.
                arr[i] = (byte)((BinaryUtil.GetHexVal(hex[i << 1]) << 4) + (BinaryUtil.GetHexVal(hex[(i << 1) + 1])));
            }
            return arr;
        }
        /// <summary>
        /// Reads one- or two-byte EMV tag ids from hex text. Example: "95" gives 0x95 and "9F34"
        /// gives 0x9F shifted left 8 and ORed with 0x34, which is 0x9F34. Only the first four
        /// digits are read, so a six-digit key gives its first two bytes.
        /// </summary>
        private static int GetHexValOfEMVTagIdStr(string emvTagIdStr)
        {

            int result =0;
            if (emvTagIdStr.Length % 2 == 1)
            {
                throw new Exception("The binary key cannot have an odd number of digits");
            }
            result = ((BinaryUtil.GetHexVal(emvTagIdStr[0])<<4) + (BinaryUtil.GetHexVal(emvTagIdStr[1])));
            if (emvTagIdStr.Length > 2)
            {
                result <<= 8;
                result |= ((BinaryUtil.GetHexVal(emvTagIdStr[2])<<4) + (BinaryUtil.GetHexVal(emvTagIdStr[3])));

            }
            return result;
        }

        /// <summary>
        /// Returns "[redacted]" in place of the data for the eight tag ids listed, and the data
        /// unchanged for any other tag. Every tag dump to pinpadLogger goes through it.
        /// </summary>
        private static string tagDataForLog(int tagId, string tagData)
        {
            switch (tagId)
            {
                case 0x56:
                case 0x57:
                case 0x5A:
                case 0x5F20:
                case 0x5F24:
                case 0x9F1F:
                case 0x9F20:
                case 0x9F6B:
                    return "[redacted]";
                default:
                    return tagData;
            }
        }

        /// <summary>
        /// Trims trailing '0' digits, then adds one '0' back if the length is odd, so the result
        /// stays whole bytes. Example: "AB1200" becomes "AB12"; "AB1000" becomes "AB1" and then
        /// "AB10".
        /// </summary>
        private string cleanTagFF21(string tagValue)
        {
            string retValue = tagValue;
            retValue = retValue.TrimEnd(new char[] { '0' });
            if (retValue.Length % 2 != 0)
            {
                retValue += "0";
            }
            return retValue;
        }

        /// <summary>
        /// Fields parsed from a colon-separated block by parseEncryptedInfo. Only one of the two
        /// tracks is filled, chosen by trackId.
        /// </summary>
        struct dukptInfo
        {
            public string encryptedTrack1;
            public string encryptedTrack2;
            public string encryptedKSN;
            public int trackId;
        };

        /// <summary>
        /// Splits on ':' and takes field 0 as the KSN, field 1 as the track id and field 3 as the
        /// track data. Example: "K:2:x:T" gives KSN "K" and track 2 "T". Ids 1, 3 and 4 fill track
        /// 1; any other id leaves both tracks null. A non-numeric field 1 or fewer than four fields
        /// throws.
        /// </summary>
        private dukptInfo parseEncryptedInfo(string rawEncryptedInfo)
        {
            dukptInfo retParsedInfo = new dukptInfo();
            Dictionary<string, string> parsedEMVTags = new Dictionary<string, string>();

            pinpadLogger("encrypted info found");
            string[] tagSplit = rawEncryptedInfo.Split(':');
            retParsedInfo.encryptedKSN = tagSplit[0];
            retParsedInfo.trackId = Convert.ToInt32(tagSplit[1]);
            if (retParsedInfo.trackId == 2)
            {
                retParsedInfo.encryptedTrack2 = tagSplit[3];
            }
            if ((retParsedInfo.trackId == 1) || (retParsedInfo.trackId == 4) || (retParsedInfo.trackId == 3))
            {
                retParsedInfo.encryptedTrack1 = tagSplit[3];
            }
            return retParsedInfo;
        }


        /// <summary>
        /// Raises the auth event for a swiped, keyed or contactless magstripe card and marks the
        /// transaction complete. It first reads the masked tracks from two device session
        /// variables, which are empty when the access status is not "2". Which event fires depends
        /// on entryMode and on whether the data was encrypted.
        /// </summary>
        private void ProcessNonEMVTrans(bool encryptedDataFound, string tempTrack1Data, string tempTrack2Data, string tempKSN = "", string ccNumber = "", string ccExp = "", string cvv = "")
        {

            string mskTrack1 = "";
            string mskTrack2 = "";
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P181_Custom_Session_State, "000406", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M29, SybenoRBASDKWrapper.DefaultTimeout);
            if (this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P182_Custom_Session_State_variable_access_status) == "2")
            {
                mskTrack1 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P184_Custom_Session_State_variable_data);
            }

            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P181_Custom_Session_State, "000407", false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M29, SybenoRBASDKWrapper.DefaultTimeout);
            if (this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P182_Custom_Session_State_variable_access_status) == "2")
            {
                mskTrack2 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P184_Custom_Session_State_variable_data);
            }

            string fallBackString = "";
            // Example: a swipe after one chip failure whose type is no_matching_aid is labeled
            // "swiped_emv_fallback", after an error failure "swiped_emv_fallback_error", and with
            // no failures "swiped".
            if (entryMode == transEntryMode.swiped)
            {
                if (emvFallBackCount > 0)
                {
                    if (currentFallBackType == fallBackType.no_matching_aid)
                    {
                        fallBackString = "swiped_emv_fallback";
                    }
                    else
                    {
                        fallBackString = "swiped_emv_fallback_error";
                    }
                }
                else
                {
                    fallBackString = "swiped";
                }
                if (encryptedDataFound)
                {
                    this.swipedAuthRequested(tempTrack1Data, tempTrack2Data, tempKSN, mskTrack1, mskTrack2, fallBackString);
                }
                else
                {
                    this.unencryptedSwipedAuthRequested(tempTrack1Data, tempTrack2Data, fallBackString);
                }
            }
            else if (entryMode == transEntryMode.keyed)
            {
                // Unencrypted keyed data uses the card number, expiry and CVV that the M50 handler
                // split out; the tracks are not used.
                fallBackString = "keyed";
                if (encryptedDataFound)
                {
                    this.keyedAuthRequested(tempTrack1Data, tempTrack2Data, tempKSN, mskTrack1, mskTrack2);
                }
                else
                {
                    this.unencryptedKeyedAuthRequested(ccNumber, ccExp, cvv);
                }

            }
            else
            {
                // Any entryMode other than swiped or keyed lands here. The M50 handler only calls
                // this method after it has set swiped, keyed or nfc_msd.
                fallBackString = "nfc_msd";
                if (encryptedDataFound)
                {
                    this.NFCMSDAuthRequested(tempTrack1Data, tempTrack2Data, tempKSN, mskTrack1, mskTrack2);
                }
                else
                {
                    this.unencryptedNFCMSDAuthRequested(tempTrack1Data, tempTrack2Data);
                }
            }
            // Complete means a later M10 does not raise transactionCancelled, and
            // cancelTransactionBeforeAuth succeeds again.
            curTransProgress = transProgress.complete;
        }

        

        /// <summary>
        /// Sends the non-chip auth reply as M50 with the approval code, the date, the pin pad
        /// serial and the POS transaction number captured by the M50 handler. It raises showReceipt
        /// for a non-empty id, blocks 5 seconds and then runs a full reset, so its caller returns
        /// only after the reset.
        /// </summary>
        private void processAuthResponse(string transactionId = "", string authCode = "000000")
        {
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P223_Approval_Code, authCode, false);
            // Left-pads the stored serial to eight digits and keeps the padded value. Example:
            // "1234" becomes "00001234"; a value of eight or more characters is unchanged.
            int charLeft = 8 - this.pinPadSerial.Length;
            string paddingZeros = "";
            if (charLeft > 0)
            {
                paddingZeros = new string('0', charLeft);
            }

            this.pinPadSerial = paddingZeros + this.pinPadSerial;
            DateTime current = System.DateTime.Now;
            // Local time, formatted as two-digit year, month and day with no separators.
            string curDate = current.ToString("yyMMdd");

            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P224_ADT, curDate, false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P220_Serial_no, this.pinPadSerial, false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P221_POS_transaction_no, this.POSTransactionId, false);
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M50, SybenoRBASDKWrapper.DefaultTimeout);
            pinpadLogger("50. response sent!");
            if (transactionId != "")
            {
                transactionIdInProgress = transactionId;
               
                showReceipt();
            }
           
            // The 5-second wait comes before resetTransaction sends M10, so the terminal has time
            // to show the reply before it goes back to idle.
            Thread.Sleep(5000);
            resetTransaction();
                
        }


        /// <summary>
        /// Sends M20 and returns the signature data in P20. sendAuthApproved and the M33_05 handler
        /// treat an empty string as no signature.
        /// </summary>
        private string captureSignature()
        {
            this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M20, SybenoRBASDKWrapper.DefaultTimeout);
            return this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P20_Signature_Data);
        }

        /// <summary>
        /// Takes the field between the first and second '^' and splits it on backslashes. Example:
        /// "B1^AAA\BBB^9" gives {"AAA", "BBB"}. Text with no '^' throws IndexOutOfRangeException.
        /// </summary>
        string[] getNameFromMaskedTrack1(string maskedTrack1)
        {
            char[] delimiterChars = { '^' };
            char[] nameDelimiterChars = { '\\' };
            string[] words = maskedTrack1.Split(delimiterChars);
            return words[1].Split(nameDelimiterChars);
        }

        public void sendAuthApproved(string transactionId, string authCode)
        {
            // A terminal with a signature pad takes the customer's signature before showing the
            // approval; one without answers with no signature.
            string signature = this.captureSignature();
            if (signature != "")
            {
                updateTransactionRequested("", signature);
            }
            // Code "AA" with text "Approved" goes out in the same M50 reply that
            // processAuthResponse builds, after any signature update.
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P222_Auth_Mesg_Code, "AA", false);
            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P225_Auth_Response_Txt, "Approved", false);
            this.processAuthResponse(transactionId, authCode);
        }


        /// <summary>
        /// keyed, swiped and nfc_msd come from the M50 account source, and emv_contact from M9 and
        /// M33_02. ProcessNonEMVTrans treats any value other than swiped or keyed as contactless.
        /// </summary>
        protected enum transEntryMode
        {
            unknown,
            keyed,
            swiped,
            nfc_msd,
            nfc_emv,
            emv_contact
        };

        /// <summary>
        /// Set by the M33_05 error codes and read when a fallback swipe is labeled.
        /// </summary>
        protected enum fallBackType
        {
            no_fallback,
            error,
            no_matching_aid
        }

        /// <summary>
        /// Order of steps for one transaction. Values are compared by name only, never by order.
        /// </summary>
        protected enum transProgress
        {
            not_started,
            started,
            amount_set,
            waiting_for_amount_confirm,
            waiting_for_gateway_result,
            waiting_for_icc_confirm,
            complete
        }

        /// <summary>
        /// Id from the gateway answer. A non-empty value makes the M33_05 handler request a
        /// transaction update and a receipt; resetTransaction empties it.
        /// </summary>
        protected string currentTransactionId = "";
        protected string currentFormText = "";
        protected Boolean fallbackSupported = true;
        protected Boolean emvSupported = true;
        /// <summary>
        /// Both are filled by the M50 handler and sent back by processAuthResponse in the M50
        /// reply.
        /// </summary>
        private string pinPadSerial = "";
        private string POSTransactionId = "";
        protected Boolean serviceCodeNotFound = true;
        
        /// <summary>
        /// Entry point for every unsolicited device message, registered in initializeDevice. Each
        /// case reads the message's parameters from the wrapper, updates the transaction fields and
        /// raises the matching event. Several cases also send device messages of their own, so an
        /// exception from those calls leaves this handler at that point.
        /// </summary>
        private void pinpadHandler(MESSAGE_ID msgID)
        {
            pinpadLogger("Unsolicited Received Message ID: " + msgID + "\n");
            switch (msgID)
            {
                case MESSAGE_ID.M0:
                    pinpadLogger("P00_RES_REASON_CODE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P1_Response_Reason_Code));
                    break;
                case MESSAGE_ID.M4:
                    pinpadLogger("Set payment type");
                    pinpadLogger("amount set " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P13_Amount_set_from_POS));
                    pinpadLogger("force payment type set " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P11_Forced_payment));
                    pinpadLogger("payment type set " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P12_Payment_type));
                    pinpadLogger("flag 27 pin requested  " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P432_PIN_Requested_Flag));
                    break;
                case MESSAGE_ID.M9:
                    pinpadLogger("EMV card inserted or removed");
                    string eventType = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P70_Type);
                    string cardStatus = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P73_Card_status);
                    // Only event type "02" with status "I" counts as a chip insertion; it fixes
                    // the entry mode as emv_contact.
                    if ((eventType == "02") && (cardStatus == "I"))
                    {
                        entryMode = transEntryMode.emv_contact;
                        emvCardHasBeenInserted = true;
                        emvCardInserted();
                    }
                    // Removal is acted on whatever the event type, and resets the transaction in
                    // every case.
                    if (cardStatus == "R")
                    {
                        this.emvCardHasBeenInserted = false;
                        emvCardRemoved();
                        // After a chip failure, the reset keeps the amount and the failure count
                        // and sends the amount again, so the customer can retry or swipe toward
                        // fallback. Otherwise the full reset clears both.
                        if(this.emvFallBackCount > 0)
                        {
                            this.resetTransaction(false, false);
                            if (this.lastAmountUsed != null)
                            {
                                if (this.lastAmountUsed != "")
                                {
                                    this.setAmount(this.lastAmountUsed);
                                }
                            }
                        }
                        else
                        {
                            this.resetTransaction();
                        }
                       

                    }
                    break;

                case MESSAGE_ID.M10:
                    string cancelBtnStatus = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P75_Status_of_the_cancel_button);
                    // Cancel button status "1" means the amount was rejected; the host gets
                    // amountRejected and no reset happens here.
                    if (cancelBtnStatus == "1")
                    {
                        this.amountRejected();
                    }
                    else
                    {
                        if( !this.resetInitiated)
                        {
                            if(this.curTransProgress != transProgress.complete)
                            {
                                // transactionCancelled fires only in started, amount_set,
                                // waiting_for_amount_confirm and waiting_for_icc_confirm; in
                                // not_started, waiting_for_gateway_result and complete the state
                                // is reset without the event.
                                if((this.curTransProgress != transProgress.not_started) && (this.curTransProgress != transProgress.waiting_for_gateway_result))
                                {
                                    this.transactionCancelled();
                                }
                            }
                            this.resetTransaction();
                        }
                        else {
                            resetInitiated = false;
                        }
                       
                    }
                    break;
                case MESSAGE_ID.M11:
                    pinpadLogger("Status card inserted");
                    break;
                case MESSAGE_ID.M19:
                    // A swipe waiting for approval. With chip support on, the service code check
                    // runs first; a refused chip swipe has already been answered with "-" and the
                    // handler stops there. Otherwise the swipe is accepted with "B".
                    string accountDataOrigin = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P118_Account_Data_Orgin);
                    pinpadLogger("P19_REQ_ACCOUNT_DATA_ORIGIN: " + accountDataOrigin);
                    pinpadLogger("P19_REQ_TRACK1_DATA_STATUS: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P119));
                    pinpadLogger("P19_REQ_TRACK2_DATA_STATUS: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P120));
                    string counter = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P122_Request_Counter);
                    pinpadLogger("P19_REQ_COUNTER: " + counter);
                    string accountNumber = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P123_Account_number);
                    pinpadLogger("P19_REQ_ACCOUNT_NUMBER: [redacted]");
                    pinpadLogger("P19_REQ_TRACK1_DATA: [redacted]");
                    if (this.emvSupported)
                    {
                        emvDetectionState curDetectionState = this.getEMVStatus(accountNumber, counter);
                        pinpadLogger("emv result " + curDetectionState.ToString());
                        if (curDetectionState == emvDetectionState.emvBlocked)
                        {
                            return;
                        }
                    
                    }
                    string statusCmd = "B";
                    this.sendSTBResponse(statusCmd, accountNumber, counter);
                    // A card read before any amount was sent is reported, so the host can ask for
                    // the amount while the swipe waits.
                    if (((this.lastAmountUsed == null)||(this.lastAmountUsed == "")))
                    {
                        this.cardWaitingOnAmount();
                    }
                    
                    pinpadLogger("P19_REQ_TRACK2_DATA: [redacted]");
                    break;
                case MESSAGE_ID.M21:
                    pinpadLogger("P21_RES_EXIT_TYPE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P136_Exit_type));
                    pinpadLogger("P21_RES_INPUT_DATA: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P137_input_Data).ToString());
                    break;
                case MESSAGE_ID.M23:
                    pinpadLogger("P23_RES_EXIT_TYPE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P144_Exit_type));
                    pinpadLogger("P23_RES_TRACK1: [redacted]");
                    pinpadLogger("P23_RES_TRACK2: [redacted]");
                    pinpadLogger("P23_RES_TRACK3: [redacted]");
                    pinpadLogger("P23_RES_CARD_SOURCE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P145_Source_of_card));
                    break;
                case MESSAGE_ID.M24:
                    string p24_1 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P155_Exit_type);
                    pinpadLogger("P24_RES_EXIT_TYPE: " + p24_1);
                   string formName = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P149_Form_Name);
                    pinpadLogger(" FORM NAME : " +formName);

                    pinpadLogger("P24_RES_BUTTON_STATE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P158_Button_State));
                    string keyID = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P156_Key_id);
                    pinpadLogger("P24_RES_KEYID: " + keyID);
                    // The stored callback runs at most once: it is cleared right after it returns.
                    if(this.customMSGCall != null)
                    { 
                    
                        this.customMSGCall();
                        this.customMSGCall = null;
                    }
                    // After any M24, M15 is sent with P89 "0", then the card type and stored
                    // amount are sent again to put the terminal back into the payment flow.
                    this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P89_Ignore_EOT_ENQ_when_disconnecting, "0", false);
                    this.mySybenoRBAWrapper.ProcessMessage(MESSAGE_ID.M15, SybenoRBASDKWrapper.DefaultTimeout);
                    this.doRemainingPrepTestTransaction();
                    break;
                case MESSAGE_ID.M25:
                    string p25_1 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P163_Signature_on_accept);
                    pinpadLogger("P25_RES_SIGNATURE_ON_ACCEPT: " + p25_1);
                    string p25_2 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P164_Key_pressed);
                    pinpadLogger("P25_RES_KEY_PRESSED: " + p25_2);
                    break;

                case MESSAGE_ID.M27:
                    pinpadLogger("P27_RES_EXIT_TYPE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P174_Exit_type));
                    pinpadLogger("P27_RES_DATA_INPUT: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P175_Input_Data));
                    break;
                case MESSAGE_ID.M29:
                    string p29_1 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P182_Custom_Session_State_variable_access_status);
                    string p29_2 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P184_Custom_Session_State_variable_data);
                    string p29_3 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P183_Custom_Session_State_variable_ID);
                    pinpadLogger("P29_RES_STATUS: " + p29_1);
                    pinpadLogger("P29_RES_VARIABLE_DATA: " + p29_2);
                    pinpadLogger("P29_RES_VARIABLE_ID: " + p29_3);
                    break;
                case MESSAGE_ID.M31:
                    pinpadLogger("P31_RES_STATUS: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P191_PIN_Data_Status));
                    pinpadLogger("P31_RES_PIN_DATA: [redacted]");
                    break;
                case MESSAGE_ID.M33_01:
                    pinpadLogger("M33_01 hit!");
                    break;
                case MESSAGE_ID.M33_02:
                    // Chip card data has arrived. The fallback count resets, and the chip flag and
                    // entry mode switch the auth path to chip for the rest of the transaction.
                    this.emvFallBackCount = 0;
                    this.emvTransInprogress = true;
                    entryMode = transEntryMode.emv_contact;
                    string txnStatus = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P439_Emv_Status);
                    pinpadLogger("P33_02_RES_STATUS: " + txnStatus);
                    pinpadLogger("P33_02_RES_EMVH_CURRENT_PACKET_NBR: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P440_Current_Packet_Number));
                    pinpadLogger("P33_02_RES_EMVH_PACKET_TYPE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P441_Packet_Type));
                    string tag5f24 = "";
                    byte[] tagValueByteArr = new byte[1];

                    if (txnStatus == "E")
                    {
                        pinpadLogger(" ERROR RECEIVED");
                    }
                    string tag56 = "";
                    string tag5f20 = "";
                    string tag57 = "";
                    string tag9f1f = "";
                    string track2 = "";
                    Boolean encryptedInfoFound = false;
                    // Reads tag parameters until GetTagParamLen reports none left. Each tag id is
                    // compared through its uppercase hex text, so 0x5A matches "5A".
                    while (true)
                    {
                        int tagParamLength = RBA_API.GetTagParamLen(msgID);
                        if (tagParamLength <= 0)
                        {
                            break;
                        }
                        int tagValueInt = RBA_API.GetTagParam(msgID, out tagValueByteArr);


                        string tagValueStr = BinaryUtil.ByteArrayToHexString(tagValueByteArr);

                        // Tag 5A goes to emvCardRead as the first argument after any trailing
                        // lowercase 'f' digits are trimmed. Example: "1234ff" becomes "1234".
                        if (tagValueInt.ToString("X") == "5A")
                        {
                            track2 = BinaryUtil.ByteArrayToHexString(tagValueByteArr);
                            track2 = track2.TrimEnd(new char[] { 'f' });
                        }

                        if (tagValueInt.ToString("X") == "57")
                        {
                            tag57 = tagValueStr;
                        }
                        // The FF21 bytes are read as ASCII and NUL characters are trimmed before
                        // parsing. KSN and the encrypted tracks replace any earlier values, and
                        // the later auth request uses the encrypted path.
                        if (tagValueInt.ToString("X") == "FF21")
                        {
                            tagValueStr = cleanTagFF21(tagValueStr);
                            char[] trimChars = { '\0' };

                                pinpadLogger("encrypted info found");
                                string encryptedInfoWithTag = System.Text.Encoding.ASCII.GetString(tagValueByteArr).Trim(trimChars);


                                var parsedInfo = parseEncryptedInfo(encryptedInfoWithTag);
                                KSN = parsedInfo.encryptedKSN;
                                track1Data = parsedInfo.encryptedTrack1;
                                track2Data = parsedInfo.encryptedTrack2;

                                encryptedInfoFound = true;
                        }
                        if (tagValueInt.ToString("X") == "5F24")
                        {
                            tag5f24 = tagValueStr;
                        }
                        // Splits the ASCII value on spaces; the first piece goes into tag5f20, the
                        // second (or "") into tag9f1f. Example: "AA BB" gives "AA" and "BB".
                        if (tagValueInt.ToString("X") == "5F20")
                        {
                            string name = System.Text.Encoding.ASCII.GetString(tagValueByteArr);
                            char[] trimChars = { ' ' };
                            string[] splitName = name.Split(trimChars);
                            tag5f20 = splitName[0];
                            tag9f1f = splitName.Length > 1 ? splitName[1] : "";
                        }

                        pinpadLogger("TAG ID = " + tagValueInt.ToString("X") + " Tag Param Length = " + tagParamLength + " TagData = " + tagDataForLog(tagValueInt, tagValueStr));
                    }
                    // Without FF21, track 2 is rebuilt from tag 57 with 'd' turned into '=' and
                    // wrapped in ';' and '?'. Example: "1234d5678" gives ";1234=5678?". The cached
                    // flag later selects emvUnencryptedAuthRequested.
                    if (!encryptedInfoFound)
                    {
                        this.track1Data = tag56;
                        this.track2Data = ";" + tag57.Replace('d', '=') + "?";
                        this.unEncryptedDataCached = true;
                    }
                    
                    // The host gets the card details before the amount is sent again. ResetParam
                    // then clears the SDK's parameters so this message's tags do not carry into
                    // the next one.
                    this.emvCardRead(track2, tag5f24, tag5f20, tag9f1f);
                    this.doRemainingPrepTestTransaction();

                    RBA_API.ResetParam();

                    break;
                case MESSAGE_ID.M33_03:
                    // The chip asks for online authorization. The handler works out the CVM from
                    // tag 9F34 and builds the tag list for the gateway as "TAG:HEX;" entries. It
                    // then waits for the gateway result and raises emvAuthRequested or
                    // emvUnencryptedAuthRequested.
                    string txnStatusReq = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P443_EMV_status_req);
                    pinpadLogger("P33_03_REQ_STATUS: " + txnStatusReq);
                    pinpadLogger("P33_03_REQ_EMVH_CURRENT_PACKET_NBR: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P444_Current_Packet_Nbr));
                    pinpadLogger("P33_03_REQ_EMVH_PACKET_TYPE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P445_Packet_Type));
                    byte[] tagValueByteArrReq = new byte[1];
                    if (txnStatusReq == "E")
                    {
                        pinpadLogger(" ERROR RECEIVED");
                    }
                    string emvLetterOptionsFound = "";
                    // CVM stays "none" when no 9F34 tag comes or its code matches none of the
                    // cases below.
                    this.CVM = "none";
                    byte emvTagValOnlineEnciphPin = 0x04;
                    byte emvTagValOfflineEnciphPin = 0x01;
                    byte emvTagValSigForOfflineEnciph = 0x03;
                    byte emvTagValSigForOnlineEnciph = 0x05;
                    byte emvLowerBitCVMMaskVal = 0x1f;
                    byte onlinePlaintextPin = 0x02;
                    byte emvTagValOnlinePlaintextPinWithSig = 30;
                    byte emvTagValNoCVM = 0x1f;
                    byte signatureMask = 0x3F;

                    string emvListString = "";

                    while (true)
                    {

                        int tagParamLength = RBA_API.GetTagParamLen(msgID);
                        if (tagParamLength <= 0)
                        {
                            break;
                        }
                        int tagValueInt = RBA_API.GetTagParam(msgID, out tagValueByteArrReq);

                        string tagValueStr = BinaryUtil.ByteArrayToHexString(tagValueByteArrReq);
                        // Drops two-byte tags whose first byte does not have its low five bits all
                        // set. Example: 0x9F34 has first byte 0x9F, and 0x9F & 0x1F is 0x1F, so it
                        // is kept; 0x1003 has 0x10 and is dropped.
                        if (tagValueInt.ToString("X2").Length > 2)
                        {
                            int outerTagType = (tagValueInt & 0xFF00) >> 8;
                            if ((outerTagType & 0x1F ) !=  0x1F)
                            {
                                var lowBits = (outerTagType & 0x1F);
                                pinpadLogger(" non EMV tag " + tagValueInt.ToString("X2") + "first Byte " + outerTagType.ToString("X2") + " temp int " + lowBits.ToString("X2"));
                                continue;
                            }
                        }
                        if (tagValueInt.ToString("X2") == "9F34")
                        {

                            // Only the low five bits of the first byte pick the method. Example:
                            // 0x42 gives 0x02 and "online_pin"; 0x44 gives 0x04 and "offline_pin";
                            // 0x5E gives 30 and "signature". The next check reads a third byte.
                            byte emvCurCVMResult = Convert.ToByte(tagValueByteArrReq[0] & emvLowerBitCVMMaskVal);
                            if ((emvCurCVMResult == emvTagValOnlineEnciphPin) || (emvCurCVMResult == emvTagValOfflineEnciphPin))
                            {
                                this.CVM = "offline_pin";
                            }
                            else if ((emvCurCVMResult == emvTagValSigForOnlineEnciph) || (emvCurCVMResult == emvTagValSigForOfflineEnciph))
                            {
                                this.CVM = "offline_pin_signature";
                            }
                            else if (emvCurCVMResult == onlinePlaintextPin)
                            {
                                this.CVM = "online_pin";
                            }
                            else if (emvCurCVMResult == emvTagValOnlinePlaintextPinWithSig)
                            {
                                this.CVM = "signature";
                            }
                            // A result of 0x1F or a third byte of 0x01 replaces whatever method
                            // was chosen with "none".
                            if ((emvCurCVMResult == emvTagValNoCVM) || (emvCurCVMResult == signatureMask) || (tagValueByteArrReq[2] == 0x01))
                            {
                                this.CVM = "none";
                            }
                        }

                        if (tagValueInt.ToString("X2") == "99")
                        {
                            emvLetterOptionsFound = tagValueStr;
                        }

                        if (tagValueInt.ToString("X2") == "FF21")
                        {
                            tagValueStr = cleanTagFF21(tagValueStr);
                        }

                        // Example entry: tag 0x9F34 with bytes 42 03 00 adds "9F34:420300;". FF21
                        // data is trimmed by cleanTagFF21 before it is added.
                        emvListString = emvListString + tagValueInt.ToString("X2") + ":" + tagValueStr + ";";
                        pinpadLogger("TAG ID = " + tagValueInt.ToString("X") + " Tag Param Length = " + tagParamLength + " TagData = " + tagDataForLog(tagValueInt, tagValueStr));
                    }

                    // Set before the event is raised. A host that answers on the same call
                    // therefore finds the gateway wait in place, and cancelTransactionBeforeAuth
                    // refuses meanwhile.
                    this.curTransProgress = transProgress.waiting_for_gateway_result;

                    if (unEncryptedDataCached)
                    {
                        this.emvUnencryptedAuthRequested(this.track1Data, this.track2Data, this.CVM, "emv_icc", emvListString, emvLetterOptionsFound);
                    }
                    else
                    {
                        this.emvAuthRequested(this.track2Data, this.KSN, this.CVM, "emv_icc", emvListString,emvLetterOptionsFound);
                    }

                    RBA_API.ResetParam();
                    break;
                case MESSAGE_ID.M33_05:
                    // The chip's final result. Tag 1003 reports whether the chip accepted, tag 95
                    // can mark the card ATM-only, and tag 1010 carries an error code that may ask
                    // for fallback. After the loop, the transaction falls back, is cancelled,
                    // voided, declined or approved, and a receipt is requested when a gateway id
                    // is known.
                    string p33_5_1 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P454_Emv_Status);
                    pinpadLogger("P33_05_RES_STATUS: " + p33_5_1);
                    pinpadLogger("P33_05_RES_EMVH_CURRENT_PACKET_NBR: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P455_Current_Packet_Nbr));
                    pinpadLogger("P33_05_RES_EMVH_PACKET_TYPE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P456_Packet_Type));

                    string emvListStringCommit = "";
                    Boolean cardIsATMOnly = false;
                    byte[] tagValueByteArrCommit = new byte[1];
                    if (p33_5_1 == "E")
                    {
                        pinpadLogger(" ERROR RECEIVED");
                    }
                    
                    Boolean emvFault = false;
                    Boolean doFallBack = false;
                    Boolean containsCardRemovalErrorMessage = false;
                    Boolean noSupportedApplications = false;
                    while (true)
                    {
                        int tagParamLength = RBA_API.GetTagParamLen(msgID);
                        if (tagParamLength <= 0)
                        {
                            break;
                        }
                        int tagValueInt = RBA_API.GetTagParam(msgID, out tagValueByteArrCommit);
                        string tagValueStr = BinaryUtil.ByteArrayToHexString(tagValueByteArrCommit);
                        // 1003 and 1010 are handled before the EMV-tag filter further down, which
                        // drops them from the list sent to the host.
                        if (tagValueInt == 0x1003)
                        {
                            pinpadLogger("tagId 1003 found value " + tagValueStr);
                            // Values "44" and "45" mark the chip's answer as a rejection; any
                            // other value is only logged.
                            if (tagValueStr.CompareTo("44") == 0 || tagValueStr.CompareTo("45") == 0)
                            {
                                pinpadLogger("ouch rejected by ICC");
                                emvFault = true;
                            }
                            else
                            {
                                pinpadLogger("Accpeted by ICC rejoyce");
                            }
                        }
                        // Example: "0010000000" gives byte[1] = 0x10, so the card is flagged
                        // ATM-only. Fewer than two bytes throws.
                        if (tagValueInt == 0x95)
                        {
                            pinpadLogger("tagId 95 found value " + tagValueStr);

                            byte[] emvListArr; 

                            try
                            {
                                emvListArr = StringToByteArrayFastest(tagValueStr);
                            }catch(Exception e)
                            {
                                throw new TerminalDataException("Received invalid EMV Tag from terminal");
                            }
                            
                            byte firstByteMask = 0x10;
                            if ((emvListArr[1] & firstByteMask) == firstByteMask)
                            {
                                pinpadLogger("atm only card detected");
                                cardIsATMOnly = true;
                            }
                        }
                        if (tagValueInt == 0x1010)
                        {
                            String outFormFreeText = Encoding.ASCII.GetString(tagValueByteArrCommit).Trim(new char[] { '\0' });
                            // "CAN" marks a card removal whatever fallback code comes with it.
                            if (outFormFreeText == "CAN")
                            {
                                containsCardRemovalErrorMessage = true;
                            }
                            pinpadLogger(" Error  message " + outFormFreeText);
                            // Each 1010 tag overwrites doFallBack, so when several arrive the last
                            // one decides. CNSUP records a no-matching-AID fallback; CDIVN, T2CF
                            // and CDIV record an error fallback.
                            switch(outFormFreeText)
                            {
                                case "CRPRE":
                                    noSupportedApplications = true;
                                    break;
                                case "CDIVN":
                                    currentFallBackType = fallBackType.error;
                                    doFallBack = true;
                                    break;
                                case "CABLK":
                                    doFallBack = false;
                                    break;
                                case "T2CF":
                                    currentFallBackType = fallBackType.error;
                                    doFallBack = true;
                                    break;
                                case "CNSUP":
                                    currentFallBackType = fallBackType.no_matching_aid;
                                    doFallBack = true;
                                    break;
                                case "CDIV":
                                    currentFallBackType = fallBackType.error;
                                    doFallBack = true;
                                    break;
                                case "FATAL":
                                    doFallBack = false;
                                    break;
                                default:
                                    doFallBack = false;
                                    break;
                            }
                        }
                        if (tagValueInt.ToString("X2").Length > 2)
                        {
                            int outerTagType = (tagValueInt & 0xFF00) >> 8;
                            if ((outerTagType & 0x1F) != 0x1F)
                            {
                                var lowBits = (outerTagType & 0x1F);
                                pinpadLogger(" non EMV tag " + tagValueInt.ToString("X2") + "first Byte " + outerTagType.ToString("X2") + " temp int " + lowBits.ToString("X2"));
                                continue;
                            }
                        }
                        if (tagValueInt.ToString("X2") == "FF21")
                        {
                            tagValueStr = cleanTagFF21(tagValueStr);
                        }
                          
                        emvListStringCommit = emvListStringCommit + tagValueInt.ToString("X2") + ":" + tagValueStr+";";
                        pinpadLogger("TAG ID = " + tagValueInt.ToString("X2") + " Tag Param Length = " + tagParamLength + " TagData = " + tagDataForLog(tagValueInt, tagValueStr));
                    }
                    // A fallback step neither resets the SDK parameters nor changes the progress,
                    // so the transaction stays open for another insert or a swipe.
                    if(doFallBack)
                    {
                        emvFallBackCount++;
                        // Example with the limit of 3: the first failure raises
                        // emvCardReadError(2), the second (1), and the third raises
                        // emvFallBackToMSR when it has a subscriber, else emvCardReadError(0).
                        if ((this.emvFallBackCount >= maxCardReadErrorsBeforeFallback) && (emvFallBackToMSR != null))
                        {
                            emvFallBackToMSR();
                        }
                        else
                        {
                            if (emvCardReadError != null)
                            {
                                this.emvCardReadError(this.maxCardReadErrorsBeforeFallback - this.emvFallBackCount);
                            }
                            pinpadLogger("emvFallBack count = " + emvFallBackCount.ToString());
                        }
                    }
                    else
                    {
                        RBA_API.ResetParam();
                        if (containsCardRemovalErrorMessage)
                        {
                            this.transactionCancelled();
                        }
                        else if (emvFault)
                        {
                            // A chip rejection after the gateway approved asks the host to void
                            // ("icc_rejected"). Before approval it is reported as a chip decline,
                            // unless the chip found no supported application.
                            if (this.currentTransSuccessful)
                            {
                                this.voidTransactionRequested("icc_rejected");
                            }
                            else
                            {
                                if (!noSupportedApplications)
                                {
                                    this.transactionDeclinedByChipPriorToAuthRequest();
                                }
                            }
                        }

                        if (currentTransactionId != "")
                        {
                            // A signature is captured only when the chip did not reject, the
                            // gateway approved and the CVM contains "signature", which covers
                            // "signature" and "offline_pin_signature".
                            updateTransactionRequested(emvListStringCommit, (!emvFault && currentTransSuccessful && this.CVM.Contains("signature")) ? this.captureSignature() : "");
                            this.getReciept();

                        }
                        if (!emvFault && currentTransSuccessful)
                        {
                            this.transactionApprovedByChipPostAuthRequest();
                        }

                        // An ATM-only card shows custom prompt "25" for 5 seconds, and the
                        // progress is not marked complete.
                        if (cardIsATMOnly)
                        {
                            short displayCmd = 25;
                            this.displayCustomMessage(displayCmd.ToString(), 5);
                            
                        }
                        else { curTransProgress = transProgress.complete; }
                    }

                    break;
                // A non-chip card is ready for authorization. The handler keeps the pin pad serial
                // and POS transaction number for the later M50 reply, pulls the card data out of
                // the magnetic-swipe field, sets the entry mode from the account data source and
                // hands everything to ProcessNonEMVTrans.
                case MESSAGE_ID.M50:
                    pinpadLogger("P50_REQ_ACCQUIRING_BANK: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P226_Acquiring_Bank));
                    pinpadLogger("P50_REQ_MERCHANT_NUMBER: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P227_Merchant_Number));
                    pinpadLogger("P50_REQ_STORE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P228_Store_Number));
                    this.pinPadSerial = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P229_Terminal_Number);
                    pinpadLogger("P50_REQ_PIN_PAD: " + this.pinPadSerial);
                    pinpadLogger("P50_REQ_STANDARD_INDUSTRY_CLASSIFICAION: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P230_Standard_Industry_Classification));
                    pinpadLogger("P50_REQ_CURRENCY_TYPE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P231_Currency_Type));
                    pinpadLogger("P50_REQ_ZIP_CODE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P232_Zip_Code));
                    pinpadLogger("P50_REQ_TIME_ZONE_DIFF_FROM_GMT: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P233_Time_Zone_Diff_from_GMT));
                    pinpadLogger("P50_REQ_TRANSACTION_CODE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P234_Transaction_Code));
                    string p50_12 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P235_PIN_pad_Serial_No);
                    pinpadLogger("P50_REQ_PIN_PAD_SERIAL_NUM: " + p50_12);
                    this.POSTransactionId = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P236_POS_Transaction_Number);
                    pinpadLogger("P50_REQ_POS_TRANSACTION_NUM: " + this.POSTransactionId);
                    string p50_14 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P237_Account_data_Source);
                    pinpadLogger("P50_REQ_ACC_DATA_SOURCE: " + p50_14);
                    string p50_15 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P238_Magnetic_Swipe_Information);
                    pinpadLogger("P50_REQ_MAG_SWIPE_INFO: [redacted]");
                    string p50_16 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P239_PIN_Length);
                    pinpadLogger("P50_REQ_PIN_LENGTH: " + p50_16);
                    pinpadLogger("P50_REQ_PIN_BLOCK: [redacted]");
                    string p50_18 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P241_PIN_Key_Set_Identifier);
                    pinpadLogger("P50_REQ_PIN_KEY_SET_IDENTIFIER: " + p50_18);
                    string p50_19 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P242_PIN_Device_ID);
                    pinpadLogger("P50_REQ_PIN_DEVICE_ID: " + p50_19);
                    string p50_20 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P243_PIN_Counter);
                    pinpadLogger("P50_REQ_PIN_ENCRYPTION_COUNTER: " + p50_20);
                    string p50_21 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P244_Amount);
                    pinpadLogger("P50_REQ_TRANSACTION_AMOUNT: " + p50_21);
                    Boolean encryptedDataFound = false;
                    string tempTrack2 = "";
                    string tempTrack1 = "";
                    string encryptedKSN = "";
                    string ccNumber = "";
                    string ccExp = "";
                    string cvv = "";
                    // Data with neither ';' nor '=' is treated as an encrypted colon-separated
                    // block. Example: "K:2:x:T" goes to parseEncryptedInfo, while "1234=2512=999"
                    // is read as plain keyed data.
                    if (p50_15.IndexOf(';') < 0 && p50_15.IndexOf('=') < 0)
                    {
                        encryptedDataFound = true;

                        var parsedEncryptedInfo = parseEncryptedInfo(p50_15);
                        encryptedKSN = parsedEncryptedInfo.encryptedKSN;
                        tempTrack1  = parsedEncryptedInfo.encryptedTrack1;
                        tempTrack2 = parsedEncryptedInfo.encryptedTrack2;
                    }
                    else
                    {
                        char separatorChar = (char)0x1C;

                        switch (p50_14)
                        {
                            // Splits on '='. Example: "1234=2512=999" gives number "1234", expiry
                            // "12" + "25" = "1225" and CVV "999".
                            case "T": //keyed MSR with track
                                string[] track1And2 = p50_15.Split('=');
                                ccNumber = track1And2[0];
                                //mm+yy
                                ccExp = track1And2[1].Substring(2, 2) + track1And2[1].Substring(0, 2);
                                cvv = track1And2[2];
                                break;
                            case "H":
                            case "h":
                            case "X":
                                tempTrack1 = "%B" + p50_15 + "?";
                                break;
                            case "D":
                            case "d":
                                tempTrack2 = ";" + p50_15 + "?";
                                break;
                            // The two tracks are separated by 0x1C, and a part of two characters
                            // or fewer is left empty. Example: "AB\x1c12" leaves track 1 empty and
                            // gives track 2 ";12?".
                            case "B":
                            case "b":
                            case "R":
                                string[] trackArr = p50_15.Split(separatorChar);
                                if (trackArr[0].Length > 2)
                                {
                                    tempTrack1 = "%B" + trackArr[0] + "?";
                                }
                                if (trackArr[1].Length > 2)
                                {
                                    tempTrack2 = ";" + trackArr[1] + "?";
                                }
                                break;
                        }
                    }
                    // The progress moves to the gateway wait before the entry mode is resolved, so
                    // an unsupported mode throws with the progress already changed.
                    this.curTransProgress = transProgress.waiting_for_gateway_result;
                    // Uppercase H, D and B are swipes; R, X and T are keyed; lowercase h, d and b
                    // are contactless magstripe. Any other source throws TerminalDataException
                    // before an auth event is raised.
                    if ((p50_14 == "H") || ((p50_14 == "D") || (p50_14 == "B")))
                    {
                        entryMode = transEntryMode.swiped;
                    }
                    else if ((p50_14 == "R")||(p50_14 == "X")|| (p50_14 == "T"))
                    {
                        entryMode = transEntryMode.keyed;
                    }
                    else if ((p50_14 == "h") || ((p50_14 == "d") || (p50_14 == "b")))
                    {
                        entryMode = transEntryMode.nfc_msd;
                    }
                    else
                    {
                        throw new TerminalDataException("Terminal Returned Unsupported Entry Mode " + p50_14);
                    }
                    // The fallback count is cleared only after the auth event has been raised, so
                    // ProcessNonEMVTrans can still label the swipe as a fallback.
                    this.ProcessNonEMVTrans(encryptedDataFound, tempTrack1, tempTrack2, encryptedKSN, ccNumber, ccExp, cvv);
                    this.emvFallBackCount = 0;
                    break;
                // Answers an M86 card request from the service code: a code starting with '2' or
                // '6' gets "-", any other gets "9", each sent with the request counter. A null
                // service code sends no answer.
                case MESSAGE_ID.M86:

                    pinpadLogger("P86_REQ_ACCOUNT_SOURCE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P324_Account_Source));
                    pinpadLogger("P86_REQ_TRACK_1_INDICATOR: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P325_Track_1_Indicator));
                    pinpadLogger("P86_REQ_TRACK_2_INDICATOR: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P326_Track_2_Indicator));
                    string p86_4 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P327_Request_Counter);
                    pinpadLogger("P86_REQ_REQUEST_COUNTER: " + p86_4);
                    string p86_5 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P328_Pan_First_Six_Digits);
                    pinpadLogger("P86_REQ_PAN_FIRST_6DIGIT: " + p86_5);
                    string p86_6 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P329_EXP_Date);
                    pinpadLogger("P86_REQ_EXP_DATE: " + p86_6);
                    string p86_7 = this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P330_Service_Code);
                    pinpadLogger("P86_REQ_SERVICE_CODE: " + p86_7);
                    pinpadLogger("P86_REQ_PAN_MOD_10_FLAG: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P331_Pan_MOD_10_Flag));

                    if (p86_7 != null)
                    {
                        if ((p86_7[0] == '2') || (p86_7[0] == '6'))
                        {
                            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P322_User_1_input, "-", false);
                            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P323_User_Input, p86_4, false);
                            RBA_API.ProcessMessage(MESSAGE_ID.M86);
                            pinpadLogger("EMV Card detected, 86.- response sent to RBA");
                        }
                        else
                        {
                            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P322_User_1_input, "9", false);
                            this.mySybenoRBAWrapper.SetParam(PARAMETER_ID.P323_User_Input, p86_4, false);
                            RBA_API.ProcessMessage(MESSAGE_ID.M86);
                            pinpadLogger("86.9 response sent to RBA");
                        }
                    }
                    break;
                case MESSAGE_ID.M87:
                    pinpadLogger("P87_RES_EXIT_TYPE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P334_Exit_Type));
                    pinpadLogger("P87_RES_CARD_DATA: [redacted]");
                    pinpadLogger("P87_RES_CARD_SOURCE: " + this.mySybenoRBAWrapper.GetParam(PARAMETER_ID.P335_Card_Source));
                    break;
                default:
                    break;
            }
            return;
        }
    }
}
