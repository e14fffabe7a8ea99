/*
 * Drives a card terminal through the event-based cylelorComLibrary: the constructor subscribes
 * handlers to its events, initializeDevice connects and configures the terminal, and
 * SwitchToEnterAmountMode starts a transaction. The swipe, key-entry and chip-read handlers copy
 * the encrypted card data into fields and into deviceManager.deviceBuffer, then hand control to
 * deviceManager. The gateway reply is read back in OnUpdateDeviceWithEmvTags,
 * OnTransactionApproved or OnTransactionDeclined, which answer the terminal or deviceManager. The
 * callbacks share the transactionComplete, emvTransaction and chip-error flags to choose prompts
 * and resets, and ClearTransactionVars clears them between transactions. resetDeviceStatus either
 * cancels the open transaction or fully reconnects after a collection-mode change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using EVTAVIA;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// ClearTransactionVars, safeToRemoveEmvCard and transApprovedAfterAuth are virtual, so a
    /// subclass can widen the card-removal rule and change when an approval is reported.
    /// </summary>
    class DeviceSybenoIpp320 : DeviceSybeno
    {
        /// <summary>
        /// Filled by parsing TransactionInfo.gatewayResponse in OnUpdateDeviceWithEmvTags and
        /// OnTransactionDeclined. A fresh instance is created when card data arrives, in
        /// ProcessNonEmvTransaction and emvAuthPrep.
        /// </summary>
        GatewayResponse serverResponse;
        /// <summary>
        /// Holds the parsed gateway reply to the void and update posts made for the terminal's void
        /// and update events.
        /// </summary>
        GatewayResponse updateResponse;
        
        /// <summary>
        /// Set by switchCollectionMode and cleared only when setDeviceConfigurations brings the
        /// terminal online. It is volatile, so a write on one thread is seen by reads on others.
        /// </summary>
        private volatile bool hardResetRequired = false;
        /// <summary>
        /// True after a chip read error until the card is removed, a card is inserted or the
        /// transaction vars are cleared. While true, removing the card counts as safe.
        /// </summary>
        private volatile bool chipCardReadError = false;

        /// <summary>
        /// Makes the cancel, decline and amount-rejected events act only once. It also decides
        /// whether resetDeviceStatus must cancel an open transaction and whether pulling a chip
        /// card aborts the sale.
        /// </summary>
        protected bool transactionComplete = false;
        /// <summary>
        /// Set when a chip card is inserted. It selects the EMV reply path in
        /// OnUpdateDeviceWithEmvTags and stops OnTransactionApproved from notifying directly.
        /// </summary>
        protected bool emvTransaction = false;
        /// <summary>
        /// Set when the terminal falls back to swipe after too many chip attempts. Removing the
        /// card is then safe, and the swipe prompt is left open.
        /// </summary>
        private bool maxChipCardReadExceeded = false;
        /// <summary>
        /// Static tri-state cache of the gateway's EMV support, shared by all instances: -1 not yet
        /// known, 0 unsupported, 1 supported.
        /// </summary>
        private static int emvSupported = -1;

        private string currentTransactionId;
        /// <summary>
        /// In dollars as parsed by SwitchToEnterAmountMode, then in cents once
        /// initializeTransaction multiplies it by 100.
        /// </summary>
        private decimal currentTransAmount;

        private string encryptedTrack1Data;
        private string encryptedTrack2Data;
        private string encryptedKSNData;
        private string verificationMethod;
        private string entryMode;
        private string emvTags;
        private string pinBlockWKSN;

        /// <summary>
        /// Cardholder name taken from the chip read; it stays empty for swiped or keyed cards.
        /// </summary>
        private string emvCardHoldersFirstName = string.Empty;
        private string emvCardHoldersLastName = string.Empty;

        /// <summary>
        /// Sets the cache back to unknown, so the next IsEMVSupported read queries the gateway
        /// again.
        /// </summary>
        internal static void ResetEmvSupportCache()
        {
            emvSupported = -1;
        }

        /// <summary>
        /// Wires every terminal library event to a handler in this class. Each += adds another
        /// subscription, so this runs once, from the constructor.
        /// </summary>
        private void setDelegates()
        {
            cylelorComLibrary.emvCardInserted += emvCardInserted;
            cylelorComLibrary.emvCardRead += emvAuthPrep;
            cylelorComLibrary.emvAuthRequested += emvAuthRequest;

            cylelorComLibrary.voidTransactionRequested += emvICCVoid;
            cylelorComLibrary.updateTransactionRequested += emvUpdate;
            cylelorComLibrary.emvCardRemoved += emvCardRemoved;

            cylelorComLibrary.transactionDeclinedByChipPriorToAuthRequest += transDeclinedBeforeAuth;
            cylelorComLibrary.transactionApprovedByChipPostAuthRequest += transApprovedAfterAuth;

            cylelorComLibrary.emvCardSwipeBlocked += cardSwipeBlocked;
            cylelorComLibrary.emvCardReadError += cardReadError;
            cylelorComLibrary.emvFallBackToMSR += emvFallBack;

            cylelorComLibrary.cardWaitingOnAmount += requestAmount;
            cylelorComLibrary.swipedAuthRequested += authCardSwiped;
            cylelorComLibrary.keyedAuthRequested += authCardKeyed;

            cylelorComLibrary.amountRejected += amountRejected;
            cylelorComLibrary.transactionCancelled += transactionCancelled;
            cylelorComLibrary.emvUnencryptedAuthRequested += unencryptedEMVAuth;
            cylelorComLibrary.unencryptedSwipedAuthRequested += unencryptedSwipedAuth;
            cylelorComLibrary.unencryptedKeyedAuthRequested += unencryptedKeyedAuth;
            cylelorComLibrary.showReceipt += launchReceiptForm;
        }

        public DeviceSybenoIpp320()
        {
            Initialize();
            terminalConfigDescription = "DEFAULT CONFIG";
            DeviceRequiresAmountConfirmation = true;
            setDelegates();
        }

        /// <summary>
        /// Serializes the hard-reset reconnect in resetDeviceStatus when several threads call it.
        /// </summary>
        private object deviceResetLock = new object();
        /// <summary>
        /// Queries the gateway only while the cache is -1. A definite answer is cached, but a
        /// failed query (null) returns false without caching, so the next read tries again.
        /// Example: the first read gets true, emvSupported becomes 1, and later reads skip the
        /// network.
        /// </summary>
        public static bool IsEMVSupported
        {
            get
            {
                if (emvSupported != -1)
                    return Convert.ToBoolean(emvSupported);


                var emvSupportQuery = new EmvSupportQuery();
                var supported = emvSupportQuery.IsEmvSupported();

                if (supported != null)
                {
                    if ((bool)supported)
                    {
                        emvSupported = 1;
                        return true;
                    }

                    emvSupported = 0;
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the terminal to idle. If a collection-mode change set hardResetRequired, it
        /// disconnects, waits half a second, and reconnects and reconfigures when a supported USB
        /// device is still attached. Otherwise it only cancels an unfinished transaction.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public override void resetDeviceStatus()
        {
            if (deviceInitialized)
            {
                try
                {
                    if (deviceRequireHardReset())
                    {
                        lock (deviceResetLock)
                        {
                            disconnect();
                            Thread.Sleep(500);

                            if (IsAnySupportedDeviceConnectedViaUSB())
                            {
                                isPresent = true;

                                // Short-circuits: connect is tried only if the COM port
                                // configures, and setDeviceConfigurations, which clears
                                // hardResetRequired, runs only if both succeed. On failure the
                                // flag stays set, so the next reset tries again.
                                if( setComPortConfigurations() && cylelorComLibrary.connect() )
                                {
                                    setDeviceConfigurations();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only an unfinished transaction is cancelled on the terminal. Marking it
                        // complete keeps later cancel or decline events from prompting again.
                        if (!transactionComplete)
                        {
                            cylelorComLibrary.cancelTransactionBeforeAuth();
                        }

                        transactionComplete = true;
                    }

                    // The LCD text is not reset while the terminal is minimized. The minimized
                    // flag is then cleared, so the next reset does update it.
                    if (!MinimizeTerminal && deviceManager.GetCurrentDevice() != null)
                        resetLCDTextMessage();

                    if (MinimizeTerminal)
                        MinimizeTerminal = false;

                    // After a hard reset this clears the fields only if reconfiguration succeeded,
                    // since ClearTransactionVars acts only while deviceInitialized is true.
                    ClearTransactionVars();
                }
                catch (Exception exc)
                {
                    Log.Write(GetType().Name + " resetDeviceStatus:\r\n" + exc.ToString() + Environment.NewLine + "Failed to reset Sybeno device.");
                }

            }
        }

        /// <summary>
        /// Does nothing unless the device is initialized and not suspended. sleepTerm is sent only
        /// if the device is still on USB, but the state flags are cleared either way. These are the
        /// same flags updateTerminalConfiguration clears to force a full reinitialization.
        /// </summary>
        public override void disconnect()
        {
            if (deviceInitialized && !systemModeSuspend)
            {
                if (IsAnySupportedDeviceConnectedViaUSB())
                    cylelorComLibrary.sleepTerm();

                deviceInitialized = false;
                isPresent = false;
                protectDeviceBootCallFromMultipleThreads = false;
            }
        }

        public override bool isSignatureCaptureSupported()
        {
            return false;
        }

        /// <summary>
        /// The new mode takes effect only through a hard reset. resetDeviceStatus runs
        /// setDeviceConfigurations because hardResetRequired is set, and that method reads
        /// sybenoCollectionMode to enable or disable key entry.
        /// </summary>
        public override void switchCollectionMode(DeviceManager.CollectionMode collectionMode)
        {
            sybenoCollectionMode = collectionMode;
            hardResetRequired = true;
        }

        /// <summary>
        /// Convert.ToDecimal uses the current culture, returns 0 for null and throws
        /// FormatException on non-numeric text. Example: "12.34" becomes 12.34, and
        /// initializeTransaction turns it into 1234 cents.
        /// </summary>
        public override void SwitchToEnterAmountMode(string amount)
        {
            currentTransAmount = Convert.ToDecimal(amount);
            initializeTransaction();
        }

        /// <summary>
        /// Parses the gateway reply stored in TransactionInfo and answers the terminal. For a chip
        /// card it returns the issuer EMV tags and response for the chip to complete the
        /// transaction. Otherwise it marks the sale complete and sends an approval with the auth
        /// code, using 000000 when the reply carries none.
        /// </summary>
        public override void OnUpdateDeviceWithEmvTags()
        {
            string authCode = null;

            serverResponse.parseGatewayResponse(TransactionInfo.gatewayResponse);

            currentTransactionId = serverResponse.getTransactionId();

            if (emvTransaction)
            {
                cylelorComLibrary.sendEMVAuthResponse(serverResponse.getEMVTags(), serverResponse.getResponse(), currentTransactionId);
            }
            else
            {
                authCode = serverResponse.getAuthCode();
                if (string.IsNullOrEmpty(authCode))
                {
                    authCode = "000000";
                }

                transactionComplete = true;
                // Copied to a local so the thread sends the id read here, even if
                // ClearTransactionVars empties the field before the thread runs.
                string transactionId = currentTransactionId;
                // sendAuthApproved runs on its own thread, so this method returns without waiting
                // on the terminal.
                new Thread(() => cylelorComLibrary.sendAuthApproved(transactionId, authCode))
                    .Start();
            }
        }

        /// <summary>
        /// For chip cards the approval notice comes later from the terminal's
        /// transactionApprovedByChipPostAuthRequest event, so only non-EMV sales notify here.
        /// </summary>
        public override void OnTransactionApproved()
        {
            if (!emvTransaction)
                deviceManager.OnTransactionApprovedAfterAuth();
        }

        /// <summary>
        /// Marks the sale complete and tells the terminal the gateway declined, passing the
        /// transaction id and the fixed response code "05". It then shows Declined on the LCD.
        /// </summary>
        public override void OnTransactionDeclined()
        {
            transactionComplete = true;

            serverResponse.parseGatewayResponse(TransactionInfo.gatewayResponse);
            currentTransactionId = serverResponse.getTransactionId();

            new Thread(() => cylelorComLibrary.sendAuthDeclined(currentTransactionId, null, "05"))
                .Start();

            lcdText.Message = FormatString(LCDTextMessage.Declined.ToString());
            deviceManager.OnChangeLCDText(lcdText);
        }

        /// <summary>
        /// Sends currentTransAmount, already in cents, formatted with no decimals. Example: 12.34
        /// dollars became 1234 in initializeTransaction and is sent as "1234".
        /// </summary>
        public override void RequestAmountConfirmation(string Amount)
        {
            cylelorComLibrary.setAmount(currentTransAmount.ToString("0"));

            lcdText.Message = FormatString(LCDTextMessage.WaitingForUser.ToString());
            deviceManager.OnChangeLCDText(lcdText);
            deviceManager.OnGenericDialogBoxMessage("Please provide terminal to the customer to confirm amount.");
        }

        /// <summary>
        /// Asks the terminal library whether the device matches the SDK. Only a
        /// TerminalSDKCompatibilityException triggers pushing the configuration file; any other
        /// exception passes to the caller.
        /// </summary>
        void disableOnlinePINSupport()
        {
            try
            {
                cylelorComLibrary.isDeviceCompatible();
            }
            catch (TerminalSDKCompatibilityException)
            {
                updateTerminalConfiguration();
            }
        }

        /// <summary>
        /// Looked up in the directory of the running assembly.
        /// </summary>
        private const string terminalConfigFileName = "PGCFG003.TGZ";
        /// <summary>
        /// Pushes the configuration file to the terminal, then clears isPresent and the boot guard.
        /// Failures are logged and swallowed, so setDeviceConfigurations carries on.
        /// </summary>
        void updateTerminalConfiguration()
        {
            try
            {
                // CodeBase is a file URI; Uri.LocalPath turns it into a filesystem path for PutFile.
                string currentExecutableDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                string terminalConfigFilePath = Path.Combine(currentExecutableDirectory, terminalConfigFileName);
                cylelorComLibrary.putFile(terminalConfigFilePath);
                // by doing this we forces a full deviceInitialize routine
                protectDeviceBootCallFromMultipleThreads = false;
                isPresent = false;
            }
            catch (Exception exc)
            {
                Log.Write(GetType().Name + " init:\r\n" + exc.ToString() + Environment.NewLine + "Failed to update terminal configuration.");
            }
        }

        /// <summary>
        /// Returns true at once if the device is already initialized. Otherwise the classifier
        /// picks the SDK for the attached device. Legacy connects and configures here and returns
        /// the result; ChipDna leaves deviceInitialized false, cancels the connector worker and
        /// returns false. On any exception the error is logged and shown, and the worker is
        /// cancelled, disposed and removed from workerConnectorList.
        /// </summary>
        protected override bool initializeDevice()
        {
            if (!deviceInitialized)
            {
                try
                {
                    var sybenoDeviceClassifier = new SybenoDeviceClassifier();
                    var sdkToBeUsed = sybenoDeviceClassifier.GetSdkToUseForConnectedDevice();
                    
                    if (sdkToBeUsed == SdkVersion.Legacy)
                    {
                        setComPortConfigurations();

                        if (cylelorComLibrary.connect())
                        {
                            if (!setDeviceConfigurations())
                                return false;

                            return true;
                        }
                        else
                        {
                            var errorMessage = "Failed to restart GW SDK to communicate with device.";
                            Log.Debug(errorMessage);
                            Log.Write(errorMessage);

                            return false;
                        }
                    }
                    else if (sdkToBeUsed == SdkVersion.ChipDna)
                    {
                        deviceInitialized = false;
                        workerConnector.CancelAsync();
                    }
                }
                catch (Exception exc)
                {
                    Log.Write(GetType().Name + " init:\r\n" + exc.ToString() + Environment.NewLine + "Failed to set device in the 'online' state.");
                    ShowDeviceInitializationErrorMessage(exc.ToString());

                    workerConnector.CancelAsync();
                    workerConnector.Dispose();
                    workerConnectorList.Remove(workerConnector);

                    isPresent = false;
                    return false;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs when the connector worker finishes. On success it clears state and shows the idle
        /// LCD text; on failure it marks the reader absent, shows ReaderNotFound and puts the
        /// terminal to sleep. PostConnectionCompletion runs in both cases.
        /// </summary>
        protected override void connectionWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (deviceInitialized)
            {
                deviceManager.WaitForDeviceToLoad = false;
                ClearTransactionVars();
                resetLCDTextMessage();
            }
            else
            {
                isPresent = false;
                lcdText.Message = FormatString(LCDTextMessage.ReaderNotFound.ToString());
                deviceManager.OnChangeLCDText(lcdText);
                cylelorComLibrary.sleepTerm();
            }

            PostConnectionCompletion();
        }

        private bool deviceRequireHardReset()
        {
            return hardResetRequired;
        }

        /// <summary>
        /// The compatibility check, which may push a new configuration, comes first and
        /// setTerminalOnline runs last. Only its success marks the device initialized and clears
        /// hardResetRequired.
        /// </summary>
        protected override bool setDeviceConfigurations()
        {
            disableOnlinePINSupport();
            cylelorComLibrary.setPinBypassOn();

            // The stored check_accept_emv option is overwritten by the gateway's answer whenever
            // the two differ. Because a failed query reads as false, a stored true becomes false
            // in that case.
            acceptEMV = Convert.ToBoolean(Options.ReadKey("check_accept_emv"));
            if (acceptEMV != IsEMVSupported)
            {
                acceptEMV = IsEMVSupported;
                Options.WriteKey("check_accept_emv", acceptEMV.ToString());
            }
            if (acceptEMV)
                cylelorComLibrary.enableEMVContactEntryType();
            else
                cylelorComLibrary.disableEMVContactEntryType();

            // Contactless entry is disabled in every mode.
            cylelorComLibrary.disableNFCEntryType();

            // Key entry is enabled only in KeyIn collection mode.
            if (sybenoCollectionMode == DeviceManager.CollectionMode.KeyIn)
                cylelorComLibrary.enableKeyEntryType(true);
            else
                cylelorComLibrary.disableKeyEntryType();

            Options.ResetTransactionTypeForEmvDevices();

            if (cylelorComLibrary.setTerminalOnline())
            {
                protectDeviceBootCallFromMultipleThreads = true;
                deviceInitialized = true;
                hardResetRequired = false;

                return true;
            }
            else
            {
                isPresent = false;
                return false;
            }
        }

        private bool acceptEMV;

        private void initializeTransaction()
        {
            // convert $ to ¢
            currentTransAmount *= 100;

            // Clears the buffer so fields from the previous card do not carry over;
            // AddTransactionInfoToDeviceBuffer fills it later.
            deviceManager.clearDeviceBuffer();

            deviceManager.deviceBuffer.Add("emv_device", "sybeno_rba");

            cylelorComLibrary.startNewTrans();
        }

        /// <summary>
        /// Does nothing while the device is not initialized, so the transaction fields survive a
        /// failed reconnect. The subclass override resets its own state around this call.
        /// </summary>
        protected virtual void ClearTransactionVars()
        {
            if (deviceInitialized)
            {
                currentTransactionId = "";
                currentTransAmount = 0;
                encryptedTrack1Data = "";
                encryptedTrack2Data = "";
                encryptedKSNData = "";
                verificationMethod = "";
                entryMode = "";
                emvTags = "";
                pinBlockWKSN = "";
                emvTransaction = false;
                chipCardReadError = false;
                maxChipCardReadExceeded = false;
                emvCardHoldersFirstName = string.Empty;
                emvCardHoldersLastName = string.Empty;
            }
        }

        /// <summary>
        /// Copies every captured card field, including empty ones: swiped cards add empty EMV
        /// fields, and chip cards add an empty track 1.
        /// </summary>
        protected void AddTransactionInfoToDeviceBuffer()
        {
            deviceManager.deviceBuffer.Add("txtEntryMode", entryMode);
            deviceManager.deviceBuffer.Add("encrypted_track_1", encryptedTrack1Data);
            deviceManager.deviceBuffer.Add("encrypted_track_2", encryptedTrack2Data);
            deviceManager.deviceBuffer.Add("encrypted_ksn", encryptedKSNData);
            deviceManager.deviceBuffer.Add("emv_tags", emvTags);
            deviceManager.deviceBuffer.Add("verification_method", verificationMethod);
            deviceManager.deviceBuffer.Add("pin_block_w_ksn", pinBlockWKSN);
            deviceManager.deviceBuffer.Add("first_name", emvCardHoldersFirstName);
            deviceManager.deviceBuffer.Add("last_name", emvCardHoldersLastName);
        }

        /// <summary>
        /// Builds the form body for gateway posts: the fixed swipe_token, the URL-encoded security
        /// key and current transaction id, then each parameter with its key and value URL-encoded.
        /// Example: type=void and void_reason "x y" append "&amp;type=void&amp;void_reason=x+y".
        /// </summary>
        protected string GenerateQueryString(Dictionary<string, string> queryParameters)
        {
            string queryData = "swipe_token=true";
            queryData += "&security_key=" + System.Web.HttpUtility.UrlEncode(CredentialStore.GetKeyOrEmpty());
            queryData += "&transaction_id=" + System.Web.HttpUtility.UrlEncode(currentTransactionId);

            foreach (KeyValuePair<string, string> keyValue in queryParameters)
            {
                queryData += "&" + System.Web.HttpUtility.UrlEncode(keyValue.Key) + "=" + System.Web.HttpUtility.UrlEncode(keyValue.Value);
            }

            return queryData;
        }

        /// <summary>
        /// Posts synchronously to the transact URL and keeps the parsed reply in updateResponse,
        /// which is replaced on every call.
        /// </summary>
        private void postAndParseTransactionInfo(Dictionary<string, string> queryData)
        {
            updateResponse = new GatewayResponse();

            string queryString = GenerateQueryString(queryData);
            string gwResponse = GatewayPost.PostData(GatewayInfo.getTransactUrl(), queryString);

            updateResponse.parseGatewayResponse(gwResponse);
        }

        /// <summary>
        /// Handles cardWaitingOnAmount: it closes any prompt, notifies deviceManager and marks the
        /// transaction open, so later cancel or reject events are acted on.
        /// </summary>
        private void requestAmount()
        {
            Device.CloseGenericDlgBox();
            deviceManager.OnCardDataReceived(this);
            transactionComplete = false;
        }

        /// <summary>
        /// Acts only on an open transaction. The modal message box blocks this handler until
        /// dismissed, and then resetTerminalStatus runs.
        /// </summary>
        private void amountRejected()
        {
            Device.CloseGenericDlgBox();

            if (!transactionComplete)
            {
                lcdText.Message = FormatString(LCDTextMessage.AmountRejected.ToString());
                deviceManager.OnChangeLCDText(lcdText);

                MessageBox.Show("The amount was rejected.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                resetTerminalStatus();
            }
        }

        /// <summary>
        /// Marks the transaction complete before showing the warning, so a repeated cancel event is
        /// ignored.
        /// </summary>
        private void transactionCancelled()
        {
            Device.CloseGenericDlgBox();

            if (!transactionComplete)
            {
                transactionComplete = true;

                lcdText.Message = FormatString(LCDTextMessage.SaleCancelled.ToString());
                deviceManager.OnChangeLCDText(lcdText);

                MessageBox.Show("The transaction was cancelled.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                resetTerminalStatus();
            }
        }

        private void launchReceiptForm()
        {

        }

        /// <summary>
        /// The masked tracks are not used; the entry mode reported by the terminal is kept for the
        /// buffer.
        /// </summary>
        private void authCardSwiped(
            string encryptedTrack1, 
            string encryptedTrack2, 
            string encryptedKSN, 
            string maskedTrack1, 
            string maskedTrack2, 
            string entryMode)
        {
            this.entryMode = entryMode;
            ProcessNonEmvTransaction(encryptedTrack1, encryptedTrack2, encryptedKSN);
        }

        private void authCardKeyed(
            string encryptedTrack1, 
            string encryptedTrack2, 
            string encryptedKSN, 
            string maskedTrack1, 
            string maskedTrack2)
        {
            // Key entry is always recorded as "keyed".
            entryMode = "keyed";
            ProcessNonEmvTransaction(encryptedTrack1, encryptedTrack2, encryptedKSN);
        }

        /// <summary>
        /// Shared by swipe and key entry. A new serverResponse is created for
        /// OnUpdateDeviceWithEmvTags to fill, the encrypted data goes to the buffer, and
        /// OnAmountConfirmationComplete hands over to deviceManager.
        /// </summary>
        protected void ProcessNonEmvTransaction(
            string encryptedTrack1, 
            string encryptedTrack2, 
            string encryptedKSN)
        {
            Device.CloseGenericDlgBox();

            serverResponse = new GatewayResponse();

            encryptedTrack1Data = encryptedTrack1;
            encryptedTrack2Data = encryptedTrack2;
            encryptedKSNData = encryptedKSN;

            AddTransactionInfoToDeviceBuffer();

            deviceManager.OnAmountConfirmationComplete();
        }

        /// <summary>
        /// Unencrypted data is refused here, as in the keyed and EMV variants: the handler only
        /// shows the invalid-device error and discards the data.
        /// </summary>
        private void unencryptedSwipedAuth(
            string track1, 
            string track2, 
            string entryMode)
        {
            displayErrorMessageForUnencryptedDevices();
        }

        private void unencryptedKeyedAuth(
            string ccNumber, 
            string ccExp, 
            string cvv = "")
        {
            displayErrorMessageForUnencryptedDevices();
        }

        /// <summary>
        /// emvTransaction is set before deviceManager is notified, so a callback that reads it sees
        /// a chip sale. Any read error left from an earlier card is cleared.
        /// </summary>
        private void emvCardInserted()
        {
            emvTransaction = true;
            deviceManager.OnCardDataReceived(this);
            transactionComplete = false;

            chipCardReadError = false;

            Device.CloseGenericDlgBox();
        }

        /// <summary>
        /// Ignored when the device is marked absent. Otherwise it keeps the cardholder name and
        /// starts fresh response objects for this chip sale.
        /// </summary>
        private void emvAuthPrep(
            string maskedCCNumber, 
            string ccExp, 
            string firstName, 
            string lastName)
        {
            if (!isPresent)
                return;

            emvCardHoldersFirstName = firstName;
            emvCardHoldersLastName = lastName;
            serverResponse = new GatewayResponse();
            updateResponse = new GatewayResponse();
        }

        /// <summary>
        /// Chip reads supply only track 2, so track 1 is emptied. All fields go to the buffer
        /// before deviceManager continues the sale.
        /// </summary>
        private void emvAuthRequest(
            string encryptedTrack2, 
            string encryptedKSN, 
            string verificationMethod, 
            string txtEntryMode, 
            string EMVTags, 
            string pinBlockWKSN)
        {
            Device.CloseGenericDlgBox();

            encryptedTrack1Data = "";
            encryptedTrack2Data = encryptedTrack2;
            encryptedKSNData = encryptedKSN;
            this.verificationMethod = verificationMethod;
            entryMode = txtEntryMode;
            emvTags = EMVTags;
            this.pinBlockWKSN = pinBlockWKSN;

            AddTransactionInfoToDeviceBuffer();

            deviceManager.OnAmountConfirmationComplete();
        }
        
        /// <summary>
        /// Handles a void requested by the terminal. It marks the sale complete, shows Declined,
        /// and posts a void with the terminal's reason, waiting for the reply before warning the
        /// operator and resetting.
        /// </summary>
        private void emvICCVoid(string voidReason)
        {
            transactionComplete = true;

            lcdText.Message = FormatString(LCDTextMessage.Declined.ToString());
            deviceManager.OnChangeLCDText(lcdText);

            var queryData = new Dictionary<string, string>()
            {
                { "type", "void" },
                { "void_reason", voidReason }
            };

            postAndParseTransactionInfo(queryData);

            MessageBox.Show("The transaction was cancelled by the issuing bank. The customer must contact the card issuer.", "Declined", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            resetTerminalStatus();
        }

        /// <summary>
        /// Posts the chip's final tags as an update. When the terminal also returned a signature,
        /// it is sent with them and deviceManager is told signature capture is done.
        /// </summary>
        private void emvUpdate(string EMVConfirmTags, string Signature)
        {
            transactionComplete = true;

            var queryData = getEmvUpdateQueryData(EMVConfirmTags, Signature);
            postAndParseTransactionInfo(queryData);

            if( Signature.Length > 0)
                deviceManager.OnSignatureRequestComplete();
        }

        /// <summary>
        /// Example: an empty Signature yields only type and emv_auth_request_data; a non-empty one
        /// adds signature_image.
        /// </summary>
        private Dictionary<string, string> getEmvUpdateQueryData(string EMVConfirmTags, string Signature)
        {
            var queryData = new Dictionary<string, string>()
            {
                { "type", "update" },
                { "emv_auth_request_data", EMVConfirmTags }
            };

            if (Signature.Length > 0)
                queryData.Add("signature_image", Signature);

            return queryData;
        }

        /// <summary>
        /// Pulling the card mid-sale cancels it with a warning; pulling it after a read error just
        /// restores the idle text. After fallback the prompt is left open so the swipe request
        /// stays visible. emvTransaction is cleared for the next card.
        /// </summary>
        private void emvCardRemoved()
        {
            if (!safeToRemoveEmvCard())
            {
                Device.CloseGenericDlgBox();
                transactionComplete = true;

                lcdText.Message = FormatString(LCDTextMessage.CardRemoved.ToString());
                deviceManager.OnChangeLCDText(lcdText);

                MessageBox.Show("The chip card was unexpectedly removed. Transaction cancelled.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                resetTerminalStatus();
            }
            else if (chipCardReadError)
            {
                chipCardReadError = false;
                resetLCDTextMessage();
            }

            if (!maxChipCardReadExceeded)
                Device.CloseGenericDlgBox();

            emvTransaction = false;
        }

        /// <summary>
        /// Removal is expected once the sale is finished, after a read error, or after fallback to
        /// swipe; the subclass adds its own case.
        /// </summary>
        protected virtual bool safeToRemoveEmvCard()
        {
            return transactionComplete || chipCardReadError || maxChipCardReadExceeded;
        }

        /// <summary>
        /// Acts only on an open transaction, marking it complete first so the decline is reported
        /// once.
        /// </summary>
        private void transDeclinedBeforeAuth()
        {
            if (!transactionComplete)
            {
                transactionComplete = true;

                lcdText.Message = FormatString(LCDTextMessage.Declined.ToString());
                deviceManager.OnChangeLCDText(lcdText);

                MessageBox.Show("The chip card was rejected. Please remove card.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                resetTerminalStatus();
            }
        }

        /// <summary>
        /// Reports the chip's approval straight to deviceManager. The subclass overrides it to also
        /// wait for the gateway approval.
        /// </summary>
        protected virtual void transApprovedAfterAuth()
        {
            deviceManager.OnTransactionApprovedAfterAuth();
        }

        /// <summary>
        /// The prompt runs on a new thread, so the handler returns without waiting on the UI calls.
        /// IsBackground keeps that thread from holding the process open.
        /// </summary>
        private void cardSwipeBlocked()
        {
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;

                lcdText.Message = FormatString(LCDTextMessage.InsertChipCard.ToString());
                deviceManager.OnChangeLCDText(lcdText);
                deviceManager.OnGenericDialogBoxMessage("Chip card detected. Please insert card.");
            }).Start();
        }

        /// <summary>
        /// The flag makes removing the card safe, so the card can be reinserted without cancelling
        /// the sale.
        /// </summary>
        private void cardReadError(int numberOfRetriesBeforeSwipeAllowed)
        {
            chipCardReadError = true;

            lcdText.Message = FormatString(LCDTextMessage.CardReadError.ToString());
            deviceManager.OnChangeLCDText(lcdText);
            deviceManager.OnGenericDialogBoxMessage("Error reading chip card. Please insert card again.");
        }

        /// <summary>
        /// After too many chip attempts the terminal accepts a swipe. With no amount set yet, the
        /// prompt asks only for a swipe; otherwise it also asks for the amount to be confirmed on
        /// the terminal.
        /// </summary>
        private void emvFallBack()
        {
            maxChipCardReadExceeded = true;

            if (currentTransAmount == 0)
            {
                lcdText.Message = FormatString(LCDTextMessage.SwipeCard.ToString());
                deviceManager.OnChangeLCDText(lcdText);

                deviceManager.OnGenericDialogBoxMessage("The maximum number of chip card attempts has been exceeded. Please swipe card.");
            }
            else
            {
                lcdText.Message = FormatString(LCDTextMessage.WaitingForUser.ToString());
                deviceManager.OnChangeLCDText(lcdText);

                deviceManager.OnGenericDialogBoxMessage("The maximum number of chip card attempts has been exceeded. Please swipe card and provide terminal to the customer to confirm amount.");
            }
        }

        private void unencryptedEMVAuth(
            string track1, 
            string track2, 
            string verificationMethod, 
            string txtEntryMode, 
            string EMVTags, 
            string pinBlockWKSN)
        {
            displayErrorMessageForUnencryptedDevices();
        }

        protected void TraceLogger(string line)
        {
        }

        protected void PinpadLogger(string line)
        {
        }

        /// <summary>
        /// Shows ReaderNotFound and a modal error without changing any transaction state.
        /// </summary>
        private void displayErrorMessageForUnencryptedDevices()
        {
            lcdText.Message = FormatString(LCDTextMessage.ReaderNotFound.ToString());
            deviceManager.OnChangeLCDText(lcdText);
            MessageBox.Show("Invalid Device. Please contact customer service.", "SwIPe Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
