using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTAVIA
{
    /// <summary>
    /// This is a set of generic calls that will facicliatate calling into the CylelorIninco S1Core class
    /// </summary>
    public abstract class SGW_Sybeno
    {
        /// <summary>
        /// This class will drive all communication to and from the MX925 and the CYLELOR gateway
        /// </summary>
        protected CylelorSybenoDeviceCom CylelorComLibrary;
        /// <summary>
        /// A trans Id assigned by the method that calls this library. Null indicates no current open transaction
        /// </summary>
        protected string currentTransactionId = "";
        /// <summary>
        /// Holds an direct representaiton of the COM port number that this device is connected to.
        /// </summary>
        protected string comPortInUse = "";
        /// <summary>
        /// Holds the current CC number for spoofing check. This helps prevent somebody from keying in a good number and 
        /// then scwiping/inserting in chip or contactless a card with another CC number
        /// </summary>
        protected string expectedCCNumber = "";
        /// <summary>
        /// Current encrypted track 2 in a transaction. This comes from the MX925 device, through the gateway, then to us
        /// </summary>
        protected string currentTransEncryptedTrack2;
        /// <summary>
        /// Current encryption KSN in a transaction. This comes from the MX925 device, through the gateway, then to us.
        /// </summary>
        protected string currentTransEncryptedKSN;
        /// <summary>
        /// My serial port number in use. This is stored throughout the communication session in case we close and reopen it
        /// </summary>
        protected string myPort = "";
        /// <summary>
        /// Holds the description for a transaction before the communcations are in place to create the transaction by sending a authorziation
        /// </summary>
        protected string currentTransDescription;
        /// <summary>
        /// Holds the amount of the current transaction
        /// </summary>
        protected decimal currentTransAmount;
        /// <summary>
        /// Var to let the MX925 object complete the transaction if the EMV flow completed to close
        /// </summary>
        protected bool currentTransSuccessful;
        /// <summary>
        /// PinPad logging handler. This can be used to logging sent and receiving ack/Nak on the serial port
        /// </summary>
        protected RBA_SDK.LogHandler pinpadLogger;
        /// <summary>
        /// Trace Logging handler. This can be used to logging debug messages
        /// </summary>
        protected RBA_SDK.LogHandler traceLogger;

        /// <summary>
        /// A state changer for change pin byte configuration. This is turned on or off and deferred until new device block configuration status
        /// is sent to the keypad 
        /// </summary>
        private enum optState { optNone, optOff, optOn };
        /// <summary>
        /// State holder to turn on or off pin bypass.
        /// </summary>
        private optState optChangePinBypass = optState.optNone;
        /// <summary>
        /// State holder to turn on or off keyed entered transactions
        /// </summary>
        private optState optChangeKeyedEntry = optState.optNone;
        /// <summary>
        /// State holder to turn on or off NFC entered transactions
        /// </summary>
        private optState optChangeNFCEntry = optState.optNone;
        /// <summary>
        /// State holder to turn on or off EMV entered transactions
        /// </summary>
        private optState optChangeEMVEntry = optState.optNone;

        /// <summary>
        /// Internal use only. Tells whether we have made the device smart by checking firmware, or KID/KSN.
        ///  License and all other prerequisites.
        /// </summary>
        private bool bDeviceConnected = false;

        /// <summary>
        /// Constructor will set up delegates and logging handlers.
        /// </summary>
        public SGW_Sybeno()
        {
            // The device wrapper is created first because every handler hookup and logger below
            // depends on it.
            CylelorComLibrary = new CylelorSybenoDeviceCom();

            // The loggers are kept as fields so the same delegates are handed to initializeDevice
            // on every openTerm, including the reopen done by resetTermIfOnline.
            pinpadLogger = new RBA_SDK.LogHandler(callPinPadLogger);
            traceLogger = new RBA_SDK.LogHandler(callTraceLogger);

            // Each device event is routed to a virtual or abstract member, so subclasses pick up
            // terminal events without subscribing themselves. The constructor runs once, so each
            // handler is attached once.
            CylelorComLibrary.showReceipt += showReceipt;
            CylelorComLibrary.emvCardRead += emvCardRead;
            CylelorComLibrary.emvAuthRequested += emvAuthRequested;
            CylelorComLibrary.voidTransactionRequested += voidTransactionRequested;
            CylelorComLibrary.updateTransactionRequested += updateTransactionRequested;
            CylelorComLibrary.emvCardInserted += emvCardInserted;
            CylelorComLibrary.emvCardRemoved += emvCardRemoved;
            CylelorComLibrary.swipedAuthRequested += swipedAuthRequested;
            CylelorComLibrary.unencryptedSwipedAuthRequested += unencryptedSwipedAuthRequested;
            CylelorComLibrary.keyedAuthRequested += keyedAuthRequested;
            CylelorComLibrary.unencryptedKeyedAuthRequested += unencryptedKeyedAuthRequested;
            CylelorComLibrary.NFCMSDAuthRequested += NFCMSDAuthRequested;
            CylelorComLibrary.unencryptedNFCMSDAuthRequested += unencryptedNFCMSDAuthRequested;
            CylelorComLibrary.cardWaitingOnAmount += cardWaitingOnAmount;
            CylelorComLibrary.transactionCancelled += transactionCancelled;
            CylelorComLibrary.amountRejected += amountRejected;
            CylelorComLibrary.transactionDeclinedByChipPriorToAuthRequest += transactionDeclinedByChipPriorToAuthRequest;
            CylelorComLibrary.transactionApprovedByChipPostAuthRequest += transactionApprovedByChipPostAuthRequest;
            CylelorComLibrary.emvCardReadError += emvCardReadError;
            CylelorComLibrary.emvFallBackToMSR += emvFallBackToMSR;
            CylelorComLibrary.emvCardSwipeBlocked += emvCardSwipeBlocked;
            CylelorComLibrary.emvUnencryptedAuthRequested += emvUnencryptedAuthRequested;
        }
        /// <summary>
        /// Called when an attempt has been made by a consumer to swipe a card, but the device has detected
        /// an insertability condition on the card, or it has been told not to allow fallback
        /// </summary>
        protected virtual void emvCardSwipeBlocked()
        {
        }
        /// <summary>
        /// Called when the device has tried 3 times to read a card inserted and was not successful on the third time.
        /// This function will let the user know that the device needs to be cleaned. Device is cleaned using special cards.
        /// </summary>
        /// <param name="numberRetriesLeft">The number of retries left by the SDK before allowing them to swipe on the third try. 
        /// THis number can be small as 0 in the case where the device failed to read the card on the third try and then it is 
        /// possible to swipe again.</param>
        protected virtual void emvCardReadError( int numberRetriesLeft )
        {
            
        }
        /// <summary>
        /// Called when chip fallback to MSR has been done three times and a swipe is required.
        /// </summary>
        protected virtual void emvFallBackToMSR()
        {
            
        }
        /// <summary>
        /// Callback to log tracing information from debug calls.
        /// </summary>
        /// <param name="msg">Debug Message</param>
        protected virtual void callTraceLogger( string msg )
        {            
        }
        /// <summary>
        /// Called when information is sent, or received from the pinpad
        /// </summary>
        /// <param name="msg"></param>
        protected virtual void callPinPadLogger( string msg )
        {            
        }

        /// <summary>
        /// Reset the terminal if online. This is used when a configuration is changed to let the new value take effect. The new value requires
        /// that the terminal block configuration to be sent down.
        /// </summary>
        private void resetTermIfOnline()
        {
            // Pending entry-mode and PIN bypass changes reach the terminal only inside openTerm,
            // so an online terminal is closed and reopened to push them. If it is not online, the
            // change stays pending until the next openTerm.
            if (CylelorComLibrary.getCommState() == termState.online)
            {
                // closeTerm only sleeps the terminal. The port is not torn down before openTerm
                // runs again.
                closeTerm();
                // comPortInUse holds the last port opened successfully. Config checks are skipped
                // on this internal reopen, so a device that fails isDeviceCompatible still comes
                // back online.
                openTerm(comPortInUse, true);
            }
        }
        /// <summary>
        /// Turn on emv entry mode. This will cause the system to reset, if connected
        /// </summary>
        public void turnEMVEntryModeOn()
        {
            // Each setter only records the wish. openTerm applies it and then clears it back to
            // optNone. Setting the same option twice before reopening keeps the last value.
            optChangeEMVEntry = optState.optOn;
            resetTermIfOnline();
        }
        /// <summary>
        /// Turn off EMV entry mode. This will cause reset of system, if connected
        /// </summary>
        public void turnEMVEntryModeOff()
        {
            optChangeEMVEntry = optState.optOff;
            resetTermIfOnline();
        }
        /// <summary>
        /// Turn on NFC entry Mode. This will cause reset of system, if connected
        /// </summary>
        public void turnNFCEntryModeOn()
        {
            optChangeNFCEntry = optState.optOn;
            resetTermIfOnline();
        }
        /// <summary>
        /// Turn off NFC entry Mode. This will cause reset of system, if connected
        /// </summary>
        public void turnNFCEntryModeOff()
        {
            optChangeNFCEntry = optState.optOff;
            resetTermIfOnline();
        }
        /// <summary>
        /// Turn on Keyed entry mode. This will cause reset of system, if connected
        /// </summary>
        public void turnKeyedEntryModeOn()
        {
            optChangeKeyedEntry = optState.optOn;
            resetTermIfOnline();
        }
        /// <summary>
        /// Tunr off Keyed entry mode. This will cause reset of system, if connected
        /// </summary>
        public void turnKeyedEntryModeOff()
        {
            optChangeKeyedEntry = optState.optOff;
            resetTermIfOnline();
        }
        /// <summary>
        /// Turn on Pin Bypass. This will cause successful chip EMV transactions to be considered ready for approval
        /// even if no PIN has been entered. This is not recommended. Instead, if a pin bypass arises, the transaction
        /// should be reversed.
        /// </summary>
        public void turnPinBypassOn()
        {
            // With this flag set to optOn, the next openTerm calls setPinBypassOn.
            optChangePinBypass = optState.optOn;
            resetTermIfOnline();
        }
        /// <summary>
        /// Turn off Pin Bypass. This enables the pin prompt on an EMV transaction
        /// </summary>
        public void turnPinBypassOff()
        {
            optChangePinBypass = optState.optOff;
            resetTermIfOnline();
        }
        /// <summary>
        /// Opens the com port, and configures the system based on previous settings
        /// before sent down configuration
        /// </summary>
        /// <param name="comPort">CON* number to open</param>
        /// <param name="ignoreConfigProblems">ignore any problems with device compatibility, include the KID/KSN, or invalid licenses</param>
        /// <returns></returns>
        public bool openTerm( string comPort, bool ignoreConfigProblems = false )
        {
            // False is returned if SDK init fails, the connect fails, the device is incompatible,
            // or going online fails.
            RBA_SDK.ERROR_ID rbaErrorID;
            bool bRetVal;

            rbaErrorID = CylelorComLibrary.initializeDevice(traceLogger,pinpadLogger);
            if (rbaErrorID == RBA_SDK.ERROR_ID.NONE)
            {
                // Fixed serial settings: 115200 baud and 8 data bits. The stop-bit, parity and
                // flow-control values are SDK codes, passed through as they are.
                UInt32 baudRate=115200;
                UInt32 dataBits = 8;
                UInt32 stopBits = 0;
                UInt32 parity = 1;
                UInt32 flowControl = 0;
                
                CylelorComLibrary.setComPortInfo(comPort,  baudRate,  dataBits, stopBits, parity, flowControl);
                // The port settings must be set before connect. Otherwise connect has no port to
                // open.
                bRetVal = CylelorComLibrary.connect();
                if (bRetVal)
                {
                    if (ignoreConfigProblems == false)
                    {
                        // If the device is incompatible, the method returns with the port
                        // connected but not online. The pending option changes are kept for the
                        // next attempt.
                        if (CylelorComLibrary.isDeviceCompatible() == false)
                            return false;
                    }
                    // Each option is sent only when a change is pending. With optNone the terminal
                    // keeps its current setting.
                    if (optChangeEMVEntry == optState.optOn)
                        CylelorComLibrary.enableEMVContactEntryType();
                    else if (optChangeEMVEntry == optState.optOff)
                        CylelorComLibrary.disableEMVContactEntryType();

                    if (optChangePinBypass == optState.optOn)
                        CylelorComLibrary.setPinBypassOn();
                    else if (optChangePinBypass == optState.optOff)
                        CylelorComLibrary.setPinBypassOff();

                    if (optChangeKeyedEntry == optState.optOn)
                        // We set this to true to cover the case where device has no firmware
                        CylelorComLibrary.enableKeyEntryType(true);
                    else if (optChangeKeyedEntry == optState.optOff)
                        CylelorComLibrary.disableKeyEntryType();

                    if (optChangeNFCEntry == optState.optOn)
                        CylelorComLibrary.enableNFCEntryType();
                    else if (optChangeNFCEntry == optState.optOff)
                        CylelorComLibrary.disableNFCEntryType();

                    // Pending changes are cleared only after they are sent, so a later reopen does
                    // not resend them.
                    optChangePinBypass = optState.optNone;
                    optChangeKeyedEntry = optState.optNone;
                    optChangeNFCEntry = optState.optNone;
                    optChangeEMVEntry = optState.optNone;

                    // The configuration is sent before going online so the terminal starts with
                    // the new settings. comPortInUse is recorded even if going online fails.
                    bRetVal = CylelorComLibrary.setTerminalOnline();
                    comPortInUse = comPort;
                }
            }else
                bRetVal = false;

            return bRetVal;
        }
        /// <summary>
        /// Starts a new transaction cycle. Call this to put the terminal in a state to receive a new transaction. This will
        /// cause the terminal to start processing a txn after amount is determined.
        /// </summary>
        public void startNewTrans()
        {
            // This must come before setAmount, because it opens the cycle that the amount is then
            // applied to.
            CylelorComLibrary.startNewTrans();
        }
        /// <summary>
        /// Sets the amount to be processed from the device
        /// </summary>
        /// <param name="amount">Amount, in dollars, in format NNNN.NN of a transaction</param>
        public void setAmount(string amount)
        {            
            // The amount is a string of dollars with two decimals. For example, 12.5 dollars is
            // passed as "12.50".
            CylelorComLibrary.setAmount(amount);
        }
        /// <summary>
        /// Used to parse EMV tags down to the device
        /// </summary>
        /// <param name="emvAuthResponsedata"></param>
        /// <returns></returns>
        private Dictionary<string,string> parseEMVTags( string emvAuthResponsedata)
        {
            // An empty dictionary is returned for null or empty input, so the send methods always
            // get a non-null map.
            Dictionary<string,string> EMVAuthResponseDict = new Dictionary<string, string>();
            if (emvAuthResponsedata != null && emvAuthResponsedata.Length > 0)
            {
                char[] pairSeparator = { ';' };
                char[] tagValueSeparator = { ':' };
                // The input is "tag:value" pairs separated by ';'. For example, "8A:3030;91:AB"
                // gives {8A:3030, 91:AB}. Blank segments are skipped.
                foreach (string emvData in emvAuthResponsedata.Split(pairSeparator))
                {
                    // A segment with no ':' throws IndexOutOfRangeException. A tag that appears
                    // twice throws ArgumentException from Add. Text after a second ':' is dropped.
                    if (emvData.Trim().Length > 0)
                        EMVAuthResponseDict.Add(emvData.Split(tagValueSeparator)[0], emvData.Split(tagValueSeparator)[1]);
                }
            }
            return EMVAuthResponseDict;
        }
        /// <summary>
        /// Called by app when we get an approval from the gateway and the card is inserted
        /// This indicates we will send an auth approved
        /// </summary>
        /// <param name="transactionId">Transaction id used in case of gateway dropped on the return of an EMV Auth Response Exchange</param>
        /// <param name="authCode">Auth Code from the gateway</param>
        /// <param name="EMVTagsFromGateway">EMV Tags from the gataway to push down to the contact reader</param>
        public void sendAuthApproved(string transactionId, string authCode, string EMVTagsFromGateway )
        {
            Dictionary<string,string> EMVAuthResponseDict = parseEMVTags( EMVTagsFromGateway);
            // A result of 1 marks the auth response as approved when it goes to the chip.
            byte cardTransResult = 1;
            
            // authCode is not passed to the chip path. Only the tags, the result and the
            // transaction id are sent.
            CylelorComLibrary.sendEMVAuthResponse( EMVAuthResponseDict, cardTransResult, transactionId );            
        }
        /// <summary>
        /// Called when a transaction is approved but no EMV response needs to go down to the terminal. For example
        /// a swipe transaction wants to be approved
        /// </summary>
        /// <param name="transactionId">Transaction id used in case of gateway dropped on the return of an EMV Auth Response Exchange</param>
        /// <param name="authCode">Authorization code from the gateway</param>
        public void sendAuthApproved( string transactionId, string authCode )
        {
            CylelorComLibrary.sendAuthApproved(transactionId, authCode );
        }
        /// <summary>
        /// Called when a decline is to be issued
        /// Auth Response goes out, and transaction is voided.
        /// </summary>
        /// <param name="transactionId">Transaction id used in case of gateway dropped on the return of an EMV Auth Response Exchange</param>
        /// <param name="EMVTagsFromGateway">EMV Tags from the gataway to push down to the contact reader</param>
        public void sendAuthDeclined( string transactionId = "", string EMVTagsFromGateway = null )
        {
            // A null or empty tag string sends the decline with no tags.
            Dictionary<string,string> EMVAuthResponseDict = parseEMVTags( EMVTagsFromGateway);
            // "05" is the response code sent with every decline from this method.
            CylelorComLibrary.sendAuthDeclined(transactionId, EMVAuthResponseDict, "05");
        }
        /// <summary>
        /// Called when not caring to decline the transaction, but wanting to require a re-admission of the
        /// card on a successful insert or a re-swipe on a contactless transaction
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="online">Whether we are online, or we are in store and forward. If online, this distinguishes whether
        /// to abort an emv transaction, or just reprompt the user to re-read.</param>
        public void sendAuthErrored( string transactionId = "" , bool online = true)
        {
            // The online flag decides whether the device aborts the EMV transaction or prompts for
            // the card again.
            CylelorComLibrary.sendAuthErrored(transactionId, online);
        }

        /// <summary>
        /// Closes the com port. If you open a different one, then close the original (below) then call openTerm
        /// </summary>
        public void closeTerm()
        {
            // This is the same call as sleepTerm. The port is put to sleep rather than closed.
            CylelorComLibrary.sleepTerm();
        }
        /// <summary>
        /// Emv Card Inserted callback
        /// </summary>
        protected virtual void emvCardInserted()
        {            
        }
        /// <summary>
        /// Emv Card Removed callback
        /// </summary>
        protected virtual void emvCardRemoved()
        {            
        }
        /// <summary>
        /// Emv Card Read Callback. This is special. It indicates it could send down card data because it had not finished the
        /// transaction already which occurs for contactless readers in that case.
        /// </summary>
        /// <param name="maskedCCNumber">masked credit card number</param>
        /// <param name="ccExp">Expration of card as 4 digits beginning with month</param>
        /// <param name="firstName">First name if available</param>
        /// <param name="lastName">Last name if available</param>
        protected virtual void emvCardRead(string maskedCCNumber, string ccExp, string firstName, string lastName)
        {
            
        }
        /// <summary>
        /// Call back used to indicate that the transaction has been displayed by the terminal.
        /// Each or all may be printed. Or none. Or on request.
        /// </summary>
        protected virtual void showReceipt()
        {
            
        }

        /// <summary>
        /// Sleep terminal. This applies to terminal remaining open, but needs to wait for
        /// user action to continue.
        /// </summary>
        public void sleepTerm()
        {
            CylelorComLibrary.sleepTerm();
        }
        /// <summary>
        /// Acknowledges to the device that it should cancel the transactionbefore the auth request is sent up
        /// the pipe. You should not call this unless the transaction has been declined by the chip
        /// </summary>
        /// <returns></returns>
        public bool cancelTransactionBeforeAuth()
        {
            // The result of the device cancel is passed straight through.
            return CylelorComLibrary.cancelTransactionBeforeAuth();
        }
        /// <summary>
        /// This function will load an ITP, CAB, HED file or any combination there of.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool putFile(string fileName)
		{
			// The file is handed to the device as it is. Success or failure comes back as the
			// return value.
			return CylelorComLibrary.putFile(fileName);

        }


        #region delegatesWeHandle
        /// <summary>
        /// Delegate called when emv authorization is requested
        /// </summary>
        /// <param name="encryptedTrack2"></param>
        /// <param name="encryptedKSN"></param>
        /// <param name="verificationMethod"></param>
        /// <param name="entryMode"></param>
        /// <param name="EMVTags"></param>
        /// <param name="pinBlockWKSN"></param>
        protected abstract void emvAuthRequested(string encryptedTrack2, string encryptedKSN, string verificationMethod, string entryMode, string EMVTags, string pinBlockWKSN);
        /// <summary>
        /// This is the clear-text form of emvAuthRequested, with tracks in place of encrypted track
        /// 2 and KSN.
        /// </summary>
        protected abstract void emvUnencryptedAuthRequested(string track1, string track2, string verificationMethod, string entryMode, string EMVTags, string pinBlockWKSN);
        /// <summary>
        /// Delegate called when the magnetic reader is used to swipe
        /// </summary>
        /// <param name="encryptedTrack1"></param>
        /// <param name="encryptedTrack2"></param>
        /// <param name="encryptedKSN"></param>
        /// <param name="maskedTrack1"></param>
        /// <param name="maskedTrack2"></param>
        /// <param name="entryMode"></param>
        protected abstract void swipedAuthRequested(string encryptedTrack1, string encryptedTrack2, string encryptedKSN, string maskedTrack1, string maskedTrack2, string entryMode);
        /// <summary>
        /// This is the clear-text form of swipedAuthRequested, with no KSN or masked tracks.
        /// </summary>
        protected abstract void unencryptedSwipedAuthRequested(string track1, string track2, string entryMode);
        /// <summary>
        /// Delegate called when a card number is keyed in
        /// </summary>
        /// <param name="encryptedTrack1"></param>
        /// <param name="encryptedTrack2"></param>
        /// <param name="encryptedKSN"></param>
        /// <param name="maskedTrack1"></param>
        /// <param name="maskedTrack2"></param>
        protected abstract void keyedAuthRequested(string encryptedTrack1, string encryptedTrack2, string encryptedKSN, string maskedTrack1, string maskedTrack2);
        /// <summary>
        /// Delegate called when a non encrypted keyed entry is used
        /// </summary>
        /// <param name="ccNumber"></param>
        /// <param name="ccExp"></param>
        /// <param name="cvv"></param>
        protected abstract void unencryptedKeyedAuthRequested(string ccNumber, string ccExp, string cvv);
        /// <summary>
        /// Delegate called when a non reader is used in NFC mode
        /// </summary>
        /// <param name="encryptedTrack1"></param>
        /// <param name="encryptedTrack2"></param>
        /// <param name="encryptedKSN"></param>
        /// <param name="maskedTrack1"></param>
        /// <param name="maskedTrack2"></param>
        protected abstract void NFCMSDAuthRequested(string encryptedTrack1, string encryptedTrack2, string encryptedKSN, string maskedTrack1, string maskedTrack2);
        /// <summary>
        /// Delegate called when a non unencrypted NFC message is received at the reader
        /// </summary>
        /// <param name="track1"></param>
        /// <param name="track2"></param>
        protected abstract void unencryptedNFCMSDAuthRequested(string track1, string track2);
        /// <summary>
        /// Delegate called when a voding is required. Happens after the reader does an auth response, but rejects given the 403.05 not accepted message
        /// </summary>
        protected abstract void voidTransactionRequested(string voidReason);
        /// <summary>
        /// Delegate called to confirm the EMV tags in the transaction. This betwill happen once the amount is confirmed by a user
        /// to verify they wish to proceed.
        /// </summary>
        /// <param name="EMVConrfirmTags">Tags to confirm and send to the gateway</param>
        protected abstract void updateTransactionRequested(string EMVConrfirmTags, string Signature);
        /// <summary>
        /// Delegate called when an amount is rejected
        /// </summary>
        protected abstract void amountRejected();
        /// <summary>
        /// Delegate called when an transaction is cancelled
        /// </summary>
        protected abstract void transactionCancelled();
        /// <summary>
        /// Delegate called when a transaction is decliend by the chip prior to authentication request
        /// </summary>
        protected abstract void transactionDeclinedByChipPriorToAuthRequest();
        /// <summary>
        /// Delegate called when transaction is approved by the chip after sending up auth request.
        /// </summary>
        protected abstract void transactionApprovedByChipPostAuthRequest();
        /// <summary>
        /// Wait for amount.
        /// </summary>
        protected abstract void cardWaitingOnAmount();
        #endregion
    }

}
