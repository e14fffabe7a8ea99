using Creditcall.ChipDna;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// This class provides the interface to work with all the different EMV devices that can be used with
    /// SwIPe.
    /// </summary>
    class ChipDnaOmniDevice : Device
    {
        /// <summary>
        /// How many times to try brief failures when confirming the transaction
        /// </summary>
        private const int MAX_CONFIRM_ATTEMPTS = 3;

        #region Fields

        /// <summary>
        /// The ChipDNA Client object that allows this application to communicate with the ChipDNA server.
        /// </summary>
        private ClientHelper chipDnaClientLib;

        /// <summary>
        /// Is this device available for usage.
        /// </summary>
        private bool isAvailable = false;

        /// <summary>
        /// The models of physical device this wrapper is being used for
        /// </summary>
        private PhysicalDeviceType? physicalDeviceType;

        #endregion

        #region Events

        /// <summary>
        /// Fires when the device is ready for the amount.
        /// </summary>
        public event EventHandler ReadyForAmount;

        /// <summary>
        /// Fires when ChipDNA tells us the transaction is completed.
        /// </summary>
        public event EventHandler<ChipDnaTransactionCompleteEventArgs> TransactionCompleted;

        /// <summary>
        /// Fires when ChipDNA gives us the correct physical device ID
        /// </summary>
        public event EventHandler<CorrectedDeviceIdEventArgs> GotCorrectedDeviceId;

        /// <summary>
        /// Fires when ChipDNA reports that the device is disconnected
        /// </summary>
        public event EventHandler DeviceDisconnected;

        /// <summary>
        /// Fires when ChipDNA reports that the device cannot be registered
        /// </summary>
        public event EventHandler<string> RegistrationFailed;

        /// <summary>
        /// Fires when ChipDNA reports that the credentials are not valid for connecting to the server
        /// </summary>
        public event EventHandler CredentialsRejected;
        #endregion
        #region Properties

        public bool IsAvailable
        {
            get { return isAvailable; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// This method is a simple override that doesn't really do anything anymore
        /// </summary>
        public override bool detectDevices()
        {
            return false;
        }

        /// <summary>
        /// This method disconnects the device. 
        /// </summary>
        public override void disconnect()
        {
            // Marks the device unavailable and raises DeviceDisconnected. It does not dispose or
            // unsubscribe the client; ShutDown does that.
            isAvailable = false;
            DeviceDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns a boolean value to indicate whether or not the device allows for signature capture.
        /// </summary>
        /// <returns>True if the device allows for signature capture. False, otherwise.</returns>
        public override bool isSignatureCaptureSupported()
        {
            return false;
        }

        private static List<PhysicalDeviceType> DevicesSupportingCardKeyIn()
        {
            return new List<PhysicalDeviceType>() { PhysicalDeviceType.SybenoIpp320,
                                                    PhysicalDeviceType.SybenoLane3000,
                                                    PhysicalDeviceType.SybenoLane5000,
                                                    PhysicalDeviceType.SybenoLane7000 };
        }

        /// <summary>
        /// Returns a boolean value to indicate whether or not the device allows for card key in
        /// or not.
        /// </summary>
        public override bool IsCardKeyInSupported()
        {
            // A device with no type does not key cards.
            if (this.physicalDeviceType.HasValue && ChipDnaOmniDevice.DevicesSupportingCardKeyIn().Contains(this.physicalDeviceType.Value))
                return true;

            return false;
        }

        /// <summary>
        /// This method resets the state of the EMV device to ready.
        /// This should only be called after a transaction is completed and the resulting thank you screen has been dismissed.
        /// </summary>
        public override void resetDeviceStatus()
        {
            try
            {
                if (isAvailable)
                {
                    // TerminateTransaction is only called while the device is available. Any
                    // exception is swallowed, so the reset never fails the caller.
                    this.chipDnaClientLib.TerminateTransaction(null);
                }
            }
            catch { }
        }

        public ChipDnaOmniDevice(ClientHelper chipDnaClientLib, DeviceManager deviceManager, PhysicalDeviceType? deviceType)
        {
            this.chipDnaClientLib = chipDnaClientLib;
            this.deviceManager = deviceManager;
            this.physicalDeviceType = deviceType;

            // Subscribes before any connect, so events raised during StartUp are handled.
            this.SubscribeToChipDnaEvents();
            Options.ResetOptionSettingsForChipDNADevices();
        }

        /// <summary>
        /// Connects to and configures ChipDNA, launching the server first if needed. 
        /// If a connection to ChipDNA can't be made or the terminal configuration is 
        /// wrong, the program terminates.
        /// </summary>
        public void StartUp()
        {
            TryLaunchChipDna(30 * 1000); // Wait up to 30 seconds for ChipDNA to start up
            TryConnectToChipDna(2);
            Log.Debug("Successfully connected to ChipDNA server.");
        }

        /// <summary>
        /// Launches the ChipDNA server application, waiting up to 30sec for ChipDNA
        /// to start up.
        /// </summary>
        private void TryLaunchChipDna(int maxWaitTime)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            Log.Debug("Starting ChipDNA server");
            ChipDnaServerProcess.ExecuteChipDnaServer();

            // Polls once a second until the server reports that it is running or maxWaitTime
            // milliseconds have passed. The wait can run past maxWaitTime by up to one poll.
            while (!ChipDnaServerProcess.IsRunning && stopwatch.ElapsedMilliseconds < maxWaitTime)
            {
                Thread.Sleep(1000);
            }

            stopwatch.Stop();

            if (!ChipDnaServerProcess.IsRunning)
            {
                ExitOnChipDnaConnectionError("ChipDNA Server could not be started");
            }
        }


        /// <summary>
        /// Performs retrying connection to ChipDNA up to the number of maximum attempts
        /// specified. If ChipDNA still doesn't connect, the program terminates.
        /// </summary>
        /// <param name="maxConnectionAttempts">Maximum number of connection attempts to make.</param>
        private void TryConnectToChipDna(int maxConnectionAttempts)
        {
            string errorMessage = String.Empty;

            for (int i = 0; i < maxConnectionAttempts; i++)
            {
                Log.Debug(String.Format("Attempt {0} to connect to ChipDNA server.", i + 1));
                
                // Each attempt, including the first, waits 2 s first. This gives the server time
                // to accept connections after it starts.
                Thread.Sleep(2000);

                if (DoConnectAndConfigure(out errorMessage))
                {
                    return;
                }
                else if (IsCredentialError(errorMessage))
                {
                    this.OnCredentialsRejected(errorMessage);
                    return;
                }
            }

            // This is only reached when every attempt failed with a non-credential error.
            // errorMessage holds the last attempt's error, and the call ends the process.
            this.ExitOnChipDnaConnectionError(errorMessage + Environment.NewLine + "SwIPe will now terminate. Please restart SwIPe.");
        }

        /// <summary>
        /// Unsubscribes from ChipDNA events and disposes the ChipDNA client.
        /// </summary>
        public void ShutDown()
        {
            UnsubscribeFromChipDnaEvents();
            // Unsubscribes before disposing, so no handler runs against a disposed client.
            chipDnaClientLib.Dispose();
        }

        /// <summary>
        /// Provides the format required by ChipDNA to complete a transaction successfully.
        /// </summary>
        /// <param name="transactionAmountString">The transaction amount</param>
        /// <returns>Transaction Amount in string format.</returns>
        private String GetAmountStringWithTwoDecimalPlaces(String transactionAmountString)
        {
            // A missing point gets ".00" added, so the padding loop and the cut that follow can
            // always find a point. Input with no digits before the point, such as ".5", passes
            // through as ".50".
            if (transactionAmountString.IndexOf('.') == -1)
            {
                transactionAmountString += ".00";
            }

            // Pads until at least two digits follow the point, since the loop runs while the point
            // sits at one of the last two positions. For example, "5." becomes "5.00" and "5.1"
            // becomes "5.10", while "5.25" is left as it is.
            while (transactionAmountString.IndexOf('.') >= transactionAmountString.Length - 2)
            {
                transactionAmountString += "0";
            }

            // Cuts the string to exactly two decimals by truncating, not rounding. For example,
            // "5.129" becomes "5.12", and "5" becomes "5.00" by way of the earlier steps.
            transactionAmountString = transactionAmountString.Substring(0, transactionAmountString.IndexOf('.') + 3);

            return transactionAmountString;
        }

        /// <summary>
        /// Manages the client parameters set that will be passed to ChipDNA as input for a new transaction.
        /// </summary>
        /// <param name="orderInformation">Dictionary containing the information provided by the gateway.</param>
        /// <param name="isSourceKeyEntry">Identifies if the transaction was performed through manual card key entry.</param>
        /// <returns>Returns ChipDNA parameter set containing the transaction input data.</returns>
        private ParameterSet GetOrderInformationParameters(Dictionary<string, string> orderInformation, bool isSourceKeyEntry)
        {
            ParameterSet csparameters = new ParameterSet();
            string cardholderAddress = string.Empty;
            
            // Get order data from Authorize Card request, if present
            string billingAddress1 = string.Empty;
            if (orderInformation.ContainsKey("address1") && !string.IsNullOrEmpty(orderInformation["address1"]))
            {
                billingAddress1 = orderInformation["address1"].Trim();
            }

            string billingCity = string.Empty;
            if (orderInformation.ContainsKey("city") && !string.IsNullOrEmpty(orderInformation["city"]))
            {
                billingCity = orderInformation["city"].Trim();
            }

            string billingState = string.Empty;
            if (orderInformation.ContainsKey("state") && !string.IsNullOrEmpty(orderInformation["state"]))
            {
                billingState = orderInformation["state"].Trim();
            }
            
            string billingCountry = string.Empty;
            if (orderInformation.ContainsKey("country") && !string.IsNullOrEmpty(orderInformation["country"]))
            {
                billingCountry = orderInformation["country"].Trim();
            }

            string billingZipCode = string.Empty;
            if (orderInformation.ContainsKey("zip") && !string.IsNullOrEmpty(orderInformation["zip"]))
            {
                billingZipCode = orderInformation["zip"].Trim();
            }

            string poNumber = string.Empty;
            if (orderInformation.ContainsKey("po_number") && !string.IsNullOrEmpty(orderInformation["po_number"]))
            {
                poNumber = orderInformation["po_number"].Trim();
            }

            string tax = string.Empty;
            if (orderInformation.ContainsKey("tax") && !string.IsNullOrEmpty(orderInformation["tax"]))
            {
                tax = orderInformation["tax"].Trim();
            }
            
            // Set parameters so that transaction can be included in AVS fraud checking
            if (!string.IsNullOrEmpty(billingAddress1))
            {
                csparameters.Add("BILLING_ADDRESS_1", billingAddress1);
            }

            if (!string.IsNullOrEmpty(billingCity))
            {
                csparameters.Add("BILLING_CITY", billingCity);
            }

            if (!string.IsNullOrEmpty(billingState))
            {
                csparameters.Add("BILLING_STATE", billingState);
            }

            if (!string.IsNullOrEmpty(billingCountry))
            {
                csparameters.Add("BILLING_COUNTRY", billingCountry);
            }

            if (!string.IsNullOrEmpty(billingZipCode))
            {
                csparameters.Add("BILLING_ZIP_CODE", billingZipCode);
            }

            if (!string.IsNullOrEmpty(poNumber))
            {
                csparameters.Add("PO_NUMBER", poNumber);
            }

            if (!string.IsNullOrEmpty(tax))
            {
                // The tax goes out with its decimal point removed, the same way as the amount.
                // Unlike the amount, it is not normalised to two decimals first, so "1.5" becomes
                // "15".
                csparameters.Add("TAX_AMOUNT", tax.Replace(".", ""));
            }
            
            // Cardholder address and zip are only added for manually keyed cards. Billing fields
            // are always added when present.
            if (isSourceKeyEntry)
            {
                // Populate the cardholder address parameter if we are in key entry
                if (!string.IsNullOrEmpty(billingAddress1))
                {
                    cardholderAddress += billingAddress1 + " ";
                }

                if (!string.IsNullOrEmpty(billingCity))
                {
                    cardholderAddress += billingCity + " ";
                }

                if (!string.IsNullOrEmpty(billingState))
                {
                    cardholderAddress += billingState + " ";
                }
                
                // The address is only sent when at least one of street, city or state is present.
                // A country on its own is therefore never sent as CARDHOLDER_ADDRESS. The parts
                // are joined by spaces, and the trailing space is trimmed.
                if (!string.IsNullOrEmpty(cardholderAddress))
                {
                    if (!string.IsNullOrEmpty(billingCountry))
                    {
                        cardholderAddress += billingCountry;
                    }

                    csparameters.Add("CARDHOLDER_ADDRESS", cardholderAddress.Trim());
                }

                if (!string.IsNullOrEmpty(billingZipCode))
                {
                    csparameters.Add("CARDHOLDER_ZIPCODE", billingZipCode);
                }
            }

            return csparameters;
        }
        
        /// <summary>
        /// Creates the parameter set for ChipDNA to know what transaction to process and calls for its initialization.
        /// </summary>
        /// <param name="transactionAmountString">Transaction Amount.</param>
        public bool InitializeChipDnaTransaction(string transactionAmountString, Dictionary<string, string> orderInformation)
        {
            try
            {
                // Insert the amount to the ChipDNA payment engine
                transactionAmountString = this.GetAmountStringWithTwoDecimalPlaces(transactionAmountString);
                // ChipDNA takes the amount in minor units with no separator, so "12.30" is sent as
                // "1230". The value is also stored in TransactionInfo because
                // PerformConfirmTransaction later resends it.
                TransactionInfo.transAmountChipDNAFormat = transactionAmountString.Replace(".", "");

                ParameterSet csparameters = new ParameterSet();
                csparameters.Add("AMOUNT", TransactionInfo.transAmountChipDNAFormat);

                // Use <YearMonthDayHourMinSec> for transaction reference if order_id not provided
                string transactionReference = DateTime.Now.ToString("POS-yyyyMMddHHmmss");
                if (orderInformation.ContainsKey("order_id") && !string.IsNullOrEmpty(orderInformation["order_id"]))
                {
                    transactionReference = orderInformation["order_id"];
                }
                
                // The reference is kept in TransactionInfo so that a later confirm uses the same
                // reference as the start of the transaction.
                TransactionInfo.transactionReference = transactionReference;
                csparameters.Add("REFERENCE", TransactionInfo.transactionReference);

                // Process add_customer
                if ((orderInformation.ContainsKey("customer_vault")) && (orderInformation["customer_vault"] == "add_customer"))
                {
                    csparameters.Add("CUSTOMER_VAULT_COMMAND", "add-customer");
                }

                if ((orderInformation.ContainsKey("customer_vault_id")) && !string.IsNullOrEmpty(orderInformation["customer_vault_id"]))
                {
                    csparameters.Add("CUSTOMER_VAULT_ID", orderInformation["customer_vault_id"]);
                }

                // Select the transaction
                csparameters.Add("TRANSACTION_TYPE", "Sale");

                // Let ChipDNA confirm the transaction automatically when the transaction type is Sale
                if (Options.GetTypeOfTransaction() == TransactionType.Sale)
                {
                    csparameters.Add("AUTO_CONFIRM", "true");
                }

                bool isSourceKeyEntry = this.deviceManager.GetDeviceCollectionMode() == DeviceManager.CollectionMode.KeyIn;
                if (isSourceKeyEntry)
                {
                    csparameters.Add("PAN_KEY_ENTRY", "True");
                }
                
                // Get order info
                csparameters.Add(this.GetOrderInformationParameters(orderInformation, isSourceKeyEntry));
                
                // Merchant defined data variables
                for (int mddField = 1; mddField <= 20; mddField++)
                {
                    String orderInfoKey = String.Format("merchant_defined_field_{0}", mddField);
                    string value;
                    if (orderInformation.TryGetValue(orderInfoKey, out value))
                    {
                        csparameters.Add("MERCHANT_DEFINED_FIELD_" + mddField.ToString("00"), value);
                    }
                }
                
                Response startTransactionReturn = chipDnaClientLib.StartTransaction(csparameters);
                string returnedErrorsParam;
                
                // Any ERRORS value means the transaction did not start. The outcome is reported
                // through TransactionCompleted instead of an exception, and the method returns
                // false.
                if (startTransactionReturn.GetValue("ERRORS", out returnedErrorsParam))
                {
                    TransactionResultCode resultCode = TransactionResultCode.Error;
                    ValidationErrorCode validationErrorCode;
                    // Credential errors are checked first, so they take priority over the
                    // ValidationErrorCode mapping. When the whole ERRORS string does not parse as
                    // a single ValidationErrorCode, resultCode stays Error. A list with a comma
                    // only matches through the credential check.
                    if (IsCredentialError(returnedErrorsParam))
                    {
                        resultCode = TransactionResultCode.CredentialsRejected;
                        OnCredentialsRejected(returnedErrorsParam);
                    }
                    else if (Enum.TryParse(returnedErrorsParam, out validationErrorCode))
                    {
                        // Determine whether this was a duplicate order ID supplied.
                        if (validationErrorCode == ValidationErrorCode.DuplicateOrderId)
                        {
                            resultCode = TransactionResultCode.DuplicateOrderId;
                        }
                        else
                        {
                            resultCode = TransactionResultCode.Error;
                        }
                    }

                    EventHandler<ChipDnaTransactionCompleteEventArgs> handler = this.TransactionCompleted;
                    handler?.Invoke(this, new ChipDnaTransactionCompleteEventArgs(resultCode, null, returnedErrorsParam, null));
                    return false;
                }

                Log.Debug("Transaction started");
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return false;
            }
        }
        #region event Handling

        /// <summary>
        /// Takes a comma-separated ERRORS list and returns true when any entry, after trimming,
        /// names one of the two credential error codes. A null or empty string returns false.
        /// </summary>
        private static bool IsCredentialError(string errors)
        {
            if (String.IsNullOrEmpty(errors))
                return false;
            return errors
                .Split(',')
                .Select(error => error.Trim())
                .Any(error => error == PaymentEngineErrorCode.InvalidMerchantPemKey.ToString()
                              || error == PaymentEngineErrorCode.MerchantVerificationFailed.ToString());
        }

        /// <summary>
        /// Marks the device unavailable before raising the event, so listeners already see
        /// IsAvailable as false.
        /// </summary>
        private void OnCredentialsRejected(string errors)
        {
            Log.Write("ChipDNA rejected the security key: " + errors);
            this.isAvailable = false;
            this.CredentialsRejected?.Invoke(this, EventArgs.Empty);
        }

        private void ExitOnChipDnaConnectionError(string outputMessage)
        {
            MessageBox.Show("An error has occurred: " + outputMessage, "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // The server is stopped before the process exits.
            ChipDnaServerProcess.TerminateChipDnaServer();
            // Ends the process at once with the current exit code. Code after this call in a
            // caller does not run.
            System.Environment.Exit(System.Environment.ExitCode);
        }

        /// <summary>
        /// Connects to ChipDNA and an error message is output in case of ChipDNA connection failure.
        /// </summary>
        /// <returns>True if the connection succeeded. False, otherwise.</returns>
        private bool DoConnectAndConfigure(out string errorMessage)
        {
            bool connectionSuccessful = false;
            try
            {
                Response response = this.chipDnaClientLib.ConnectAndConfigure(null);

                // Success means the response has no ERRORS key. When the key is missing,
                // errorMessage is left as GetValue set it.
                if (!response.GetValue("ERRORS", out errorMessage))
                {
                    connectionSuccessful = true;
                }
            }
            catch (Exception e)
            {
                errorMessage = "Card reader initialization failed during ConnectAndConfigure";
                String errorString = errorMessage + ": " + e;
                Log.Debug(errorString);
                Log.Write(errorString);
            }
            return connectionSuccessful;
        }

        /// <summary>
        /// Instructs chipDna to update its device configuration.
        /// Handles any errors during this process and terminates the app if it fails.
        /// </summary>
        internal void RequestUpdateOfDeviceConfig()
        {
            // After this has returned to the caller, ChipDNA's TmsUpdateEvent will be fired when it's complete
            this.isAvailable = false;

            string errorMessage;
            if (!this.DoConnectAndConfigure(out errorMessage))
            {
                // A credential failure returns before RequestTmsUpdate, so no update is requested
                // with rejected credentials.
                if (IsCredentialError(errorMessage))
                {
                    this.OnCredentialsRejected(errorMessage);
                    return;
                }
                this.ExitOnChipDnaConnectionError(errorMessage + Environment.NewLine + "SwIPe will now terminate. Please restart SwIPe.");
            }

            // Only reached after a successful connect. The exit branch above never returns.
            this.chipDnaClientLib.RequestTmsUpdate(new ParameterSet());
        }

        /// <summary>
        /// Subscribes to ChipDNA events in the Device Wrapper.
        /// </summary>
        private void SubscribeToChipDnaEvents()
        {
            this.chipDnaClientLib.CardDetailsEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_CardDetailsEvent);
            this.chipDnaClientLib.CardNotificationEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_CardNotificationEvent);
            this.chipDnaClientLib.ConfigurationUpdateEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_ConfigurationUpdateEvent);
            this.chipDnaClientLib.ConnectAndConfigureEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_ConnectAndConfigureEvent);
            this.chipDnaClientLib.DccRateInformationEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_DccRateInformationEvent);
            this.chipDnaClientLib.DeferredAuthorizationEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_DeferredAuthorizationEvent);
            this.chipDnaClientLib.ErrorEvent += new EventHandler<ClientHelperErrorEventArgs>(this.ChipDnaClientLib_ErrorEvent);
            this.chipDnaClientLib.OpenPassThruSessionResponseEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_OpenPassThruSessionResponseEvent);
            this.chipDnaClientLib.PaymentDeviceAvailabilityChangeEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_PaymentDeviceAvailabilityChangeEvent);
            this.chipDnaClientLib.SendPassThruCommandResponseEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_SendPassThruCommandResponseEvent);
            this.chipDnaClientLib.TmsUpdateEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_TmsUpdateEvent);
            this.chipDnaClientLib.TransactionFinishedEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_TransactionFinishedEvent);
            this.chipDnaClientLib.TransactionPauseEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_TransactionPauseEvent);
            this.chipDnaClientLib.TransactionUpdateEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_TransactionUpdateEvent);
            this.chipDnaClientLib.UpdateTransactionParametersFinishedEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_UpdateTransactionParametersFinishedEvent);
            this.chipDnaClientLib.VoiceReferralEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_VoiceReferralEvent);
            this.chipDnaClientLib.SignatureVerificationRequestedEvent += new EventHandler<EventParameters>(this.ChipDnaClientLib_SignatureVerificationRequestedEvent);
        }

        /// <summary>
        /// Unsubscribes from ChipDNA events in Device Wrapper.
        /// </summary>
        private void UnsubscribeFromChipDnaEvents()
        {
            this.chipDnaClientLib.CardDetailsEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_CardDetailsEvent);
            this.chipDnaClientLib.CardNotificationEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_CardNotificationEvent);
            this.chipDnaClientLib.ConfigurationUpdateEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_ConfigurationUpdateEvent);
            this.chipDnaClientLib.ConnectAndConfigureEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_ConnectAndConfigureEvent);
            this.chipDnaClientLib.DccRateInformationEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_DccRateInformationEvent);
            this.chipDnaClientLib.DeferredAuthorizationEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_DeferredAuthorizationEvent);
            this.chipDnaClientLib.ErrorEvent -= new EventHandler<ClientHelperErrorEventArgs>(this.ChipDnaClientLib_ErrorEvent);
            this.chipDnaClientLib.OpenPassThruSessionResponseEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_OpenPassThruSessionResponseEvent);
            this.chipDnaClientLib.PaymentDeviceAvailabilityChangeEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_PaymentDeviceAvailabilityChangeEvent);
            this.chipDnaClientLib.SendPassThruCommandResponseEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_SendPassThruCommandResponseEvent);
            this.chipDnaClientLib.TmsUpdateEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_TmsUpdateEvent);
            this.chipDnaClientLib.TransactionFinishedEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_TransactionFinishedEvent);
            this.chipDnaClientLib.TransactionPauseEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_TransactionPauseEvent);
            this.chipDnaClientLib.TransactionUpdateEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_TransactionUpdateEvent);
            this.chipDnaClientLib.UpdateTransactionParametersFinishedEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_UpdateTransactionParametersFinishedEvent);
            this.chipDnaClientLib.VoiceReferralEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_VoiceReferralEvent);
            this.chipDnaClientLib.SignatureVerificationRequestedEvent -= new EventHandler<EventParameters>(this.ChipDnaClientLib_SignatureVerificationRequestedEvent);
        }

        /// <summary>
        /// Performs confirmation of the transaction and handles situation of communication failure scenarios.
        /// </summary>
        private void PerformConfirmTransaction()
        {
            Response confirmTransactionResponse;
            string confirmCommandResponse = null;
            ParameterSet csparameters = new ParameterSet();
            
            csparameters.Add("AMOUNT", TransactionInfo.transAmountChipDNAFormat);
            csparameters.Add("REFERENCE", TransactionInfo.transactionReference);

            // Tries the confirm up to MAX_CONFIRM_ATTEMPTS times and stops at the first response
            // without ERRORS.
            for (int i = 1; i <= MAX_CONFIRM_ATTEMPTS; ++i)
            {
                if (i != 1)
                {
                    Log.Debug(String.Format("Last confirm failed. Attempting confirm, try number: {0}", i));
                }

                confirmTransactionResponse = this.chipDnaClientLib.ConfirmTransaction(csparameters);
                string transactionResultResponseParam;
                if (confirmTransactionResponse.GetValue("TRANSACTION_RESULT", out transactionResultResponseParam))
                {
                    Log.Debug("Confirmed Transaction Result: " + transactionResultResponseParam);
                }
                
                bool confirmTransactionErrors = confirmTransactionResponse.GetValue("ERRORS", out confirmCommandResponse);
                
                if (!confirmTransactionErrors) {
                    break;
                }
            }

            // A non-empty value here means the last attempt still returned errors, because a
            // successful attempt ends the loop with no ERRORS value. The sale is treated as
            // authorised but not captured, and the user is told to capture it at the gateway.
            if (!string.IsNullOrEmpty(confirmCommandResponse))
            {
                Log.Debug(confirmCommandResponse);
                MessageBox.Show("The transaction was successful, but has not been captured. Please log in to the gateway to complete the transaction." + Environment.NewLine + Environment.NewLine + "Capture issue: " + confirmCommandResponse, "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void HandleTransactionFinishedErrors(string error, string transactionId)
        {
            TransactionResultCode transactionResult = TransactionResultCode.Error;

            PaymentEngineErrorCode paymentEngineErrorCode;
            // The IsDefined check stops numeric strings from parsing into enum values;
            // Enum.TryParse would accept "5" on its own. Payment-engine codes are tried before
            // payment-device codes. Unknown text falls through as Error, with the raw error kept
            // as the message.
            if ((Enum.IsDefined(typeof(PaymentEngineErrorCode), error)) && (Enum.TryParse(error, out paymentEngineErrorCode)))
            {
                switch (paymentEngineErrorCode)
                {
                    case PaymentEngineErrorCode.InvalidTerminalInitialization:
                        transactionResult = TransactionResultCode.TmsUpdateNeeded;
                        error = "Terminal configuration error.";
                        break;
                    case PaymentEngineErrorCode.TransactionRejectedByMerchant:
                        transactionResult = TransactionResultCode.Declined;
                        error = "Rejected Transaction";
                        break;
                    case PaymentEngineErrorCode.TransactionConfirmationFailed:
                        transactionResult = TransactionResultCode.ConfirmTransactionFailed;
                        error = "Capture Failed";
                        break;
                    case PaymentEngineErrorCode.OperationCancelled:
                        transactionResult = TransactionResultCode.Terminated;
                        break;
                    case PaymentEngineErrorCode.InvalidMerchantPemKey:
                    case PaymentEngineErrorCode.MerchantVerificationFailed:
                        transactionResult = TransactionResultCode.CredentialsRejected;
                        // Credential codes also mark the device unavailable, as well as reporting
                        // the result.
                        this.OnCredentialsRejected(error);
                        break;
                    default:
                        transactionResult = TransactionResultCode.Error;
                        break;
                }
            }
            else
            {
                PaymentDeviceErrorCode paymentDeviceErrorCode;
                if ((Enum.IsDefined(typeof(PaymentDeviceErrorCode), error)) && (Enum.TryParse(error, out paymentDeviceErrorCode)))
                {
                    switch (paymentDeviceErrorCode)
                    {
                        case PaymentDeviceErrorCode.PinProcessingFailure:
                            transactionResult = TransactionResultCode.Declined;
                            error = "Pin pad invalid data.";
                            break;
                        case PaymentDeviceErrorCode.VoiceReference:
                            transactionResult = TransactionResultCode.TmsUpdateNeeded;
                            error = "Terminal configuration error.";
                            break;
                        case PaymentDeviceErrorCode.CustomerRejectedAmount:
                            transactionResult = TransactionResultCode.AmountRejected;
                            error = "Customer rejected amount";
                            break;
                        case PaymentDeviceErrorCode.CustomerCanceled:
                            transactionResult = TransactionResultCode.CanceledByCustomer;
                            error = "Customer canceled transaction";
                            break;
                        case PaymentDeviceErrorCode.UserCancel:
                            transactionResult = TransactionResultCode.Terminated;
                            break;
                        case PaymentDeviceErrorCode.CardRemoved:
                            transactionResult = TransactionResultCode.ChipCardUnexpectedlyRemoved;
                            error = "The chip card was unexpectedly removed";
                            break;
                        case PaymentDeviceErrorCode.CardCompletionError:
                            transactionResult = TransactionResultCode.ChipCompletionFailure;
                            break;
                        case PaymentDeviceErrorCode.TransactionTimeout:
                            transactionResult = TransactionResultCode.SessionExpired;
                            error = "Transaction timed out";
                            break;
                        default:
                            transactionResult = TransactionResultCode.Error;
                            break;
                    }
                }
            }

            // One TransactionCompleted is raised per error. A comma-separated ERRORS list
            // therefore raises the event once for each entry.
            EventHandler<ChipDnaTransactionCompleteEventArgs> transactionCompletedHandler = this.TransactionCompleted;
            transactionCompletedHandler?.Invoke(this, new ChipDnaTransactionCompleteEventArgs(transactionResult, transactionId, error, null));
        }

        #region ChipDNA Event Handlers

        /// <summary>
        /// This is the debug output for the "VoiceReferralEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_VoiceReferralEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA VoiceReferralEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "UpdateTransactionParametersFinishedEvent" 
        /// from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_UpdateTransactionParametersFinishedEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA TransactionPauseEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "TransactionPauseEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_TransactionPauseEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA TransactionPauseEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "TmsUpdateEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_TmsUpdateEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA TmsUpdateEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "SendPassThruCommandResponseEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_SendPassThruCommandResponseEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA SendPassThruCommandResponseEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "OpenPassThruSessionResponseEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_OpenPassThruSessionResponseEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA ErrorEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "ErrorEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_ErrorEvent(object sender, ClientHelperErrorEventArgs e)
        {
            Log.Debug("ChipDNA ErrorEvent:\n" + e.RaisedException.ToString());
        }

        /// <summary>
        /// This is the debug output for the "DeferredAuthorizationEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_DeferredAuthorizationEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA DccRateInformationEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "DccRateInformationEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_DccRateInformationEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA DccRateInformationEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "ConfigurationUpdateEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_ConfigurationUpdateEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA ConfigurationUpdateEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "CardNotificationEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_CardNotificationEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA CardNotificationEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// This is the debug output for the "CardDetailsEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_CardDetailsEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA CardDetailsEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// Connect and check the SDK integration and compatibility with ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_ConnectAndConfigureEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA ConnectAndConfigureEvent:\n" + this.ChipDnaEventParametersToShortString(e));

            string errorParameters;
            if (e.GetValue("ERRORS", out errorParameters))
            {
                if (IsCredentialError(errorParameters))
                {
                    this.OnCredentialsRejected(errorParameters);
                    return;
                }

                // A non-credential connect error is reported as a registration failure.
                RegistrationFailed?.Invoke(this, errorParameters);
            }
        }

        /// <summary>
        /// Returns whether or not the signature was OK. Additional data entered in the "SignatureVerificationData" is not captured by SwIPe.
        /// </summary>
        private void ChipDnaClientLib_SignatureVerificationRequestedEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA SignatureVerificationRequestedEvent:\n" + this.ChipDnaEventParametersToShortString(e));

            // Always reports the signature as verified. ChipDNA goes on without operator input.
            ParameterSet csparameters = new ParameterSet();
            csparameters.Add("SIGNATURE_VERIFICATION_RESULT", "true");
            this.chipDnaClientLib.ContinueSignatureVerification(csparameters);
        }

        private void ChipDnaClientLib_TransactionFinishedEvent(object sender, EventParameters e)
        {
            // Closes any open generic dialog before the result is handled.
            Device.CloseGenericDlgBox();

            Log.Debug("ChipDNA TransactionFinishedEvent:\n" + this.ChipDnaEventParametersToShortString(e));

            EventHandler<ChipDnaTransactionCompleteEventArgs> handler = this.TransactionCompleted;
            
            // Get transaction ID
            string transactionId;
            e.GetValue("TRANSACTION_ID", out transactionId);

            // Check for transaction errors
            string errorParameters;
            if (e.GetValue("ERRORS", out errorParameters))
            {
                // A list with commas is split, and each entry is handled separately without being
                // trimmed. A single error, or an empty ERRORS value, is passed on whole.
                if (!string.IsNullOrEmpty(errorParameters) && errorParameters.Contains(','))
                {
                    var errors = errorParameters.Split(',');

                    foreach (var error in errors)
                    {
                        this.HandleTransactionFinishedErrors(error, transactionId);
                    }
                }
                else
                {
                    this.HandleTransactionFinishedErrors(errorParameters, transactionId);
                }
            }
            else
            {
                string transactionResultParameters;
                e.GetValue("TRANSACTION_RESULT", out transactionResultParameters);

                string signatureVerificationRequiredParameters;
                e.GetValue("SIGNATURE_VERIFICATION_REQUIRED", out signatureVerificationRequiredParameters);

                string signatureCapturedParameters;
                e.GetValue("SIGNATURE_CAPTURED", out signatureCapturedParameters);

                string signatureImageParameters;
                e.GetValue("SIGNATURE_IMAGE", out signatureImageParameters);

                string signatureImageMediaTypeParameters;
                e.GetValue("SIGNATURE_IMAGE_MEDIA_TYPE", out signatureImageMediaTypeParameters);

                string referenceParameter;
                e.GetValue("REFERENCE", out referenceParameter);

                string receiptDataParameters;
                e.GetValue("RECEIPT_DATA", out receiptDataParameters);

                string acquirerResponseCodeParameters;
                e.GetValue("ACQUIRER_RESPONSE_CODE", out acquirerResponseCodeParameters);

                string cardEaseReferenceParameters;
                e.GetValue("CARDEASE_REFERENCE", out cardEaseReferenceParameters);

                string cardHashCollectionParameters;
                e.GetValue("CARD_HASH_COLLECTION", out cardHashCollectionParameters);

                string cardHashParameters;
                e.GetValue("CARD_HASH", out cardHashParameters);

                string cardReferenceParameters;
                e.GetValue("CARD_REFERENCE", out cardReferenceParameters);

                string authDtTmParameters;
                e.GetValue("AUTH_DATE_TIME", out authDtTmParameters);

                string totalAmountParameters;
                e.GetValue("TOTAL_AMOUNT", out totalAmountParameters);

                string panMaskedParameters;
                e.GetValue("PAN_MASKED", out panMaskedParameters);

                string cardSchemeIdParameters;
                e.GetValue("CARD_SCHEME_ID", out cardSchemeIdParameters);

                string expiryDateParameters;
                e.GetValue("EXPIRY_DATE", out expiryDateParameters);

                string merchantNameParameters;
                e.GetValue("MERCHANT_NAME", out merchantNameParameters);

                string aidParameters;
                e.GetValue("AID", out aidParameters);

                string cardSchemeParameters;
                e.GetValue("CARD_SCHEME", out cardSchemeParameters);

                string panSequenceParameters;
                e.GetValue("PAN_SEQUENCE", out panSequenceParameters);

                string transactionSourceParameters;
                e.GetValue("TRANSACTION_SOURCE", out transactionSourceParameters);

                string transactionTypeParameters;
                e.GetValue("TRANSACTION_TYPE", out transactionTypeParameters);

                string authCodeParameters;
                e.GetValue("AUTH_CODE", out authCodeParameters);

                string merchantIdMaskedParameters;
                e.GetValue("MERCHANT_ID_MASKED", out merchantIdMaskedParameters);

                string terminalIdMaskedParameters;
                e.GetValue("TERMINAL_ID_MASKED", out terminalIdMaskedParameters);

                TransactionResultCode transactionResultCode;
                string transactionResultMessage = null;
                string imageData = null;
                // Matching ignores case. Only an approved result carries the signature image, and
                // any unrecognised value is reported as Error. The code assumes TRANSACTION_RESULT
                // is present when ERRORS is absent.
                switch (transactionResultParameters.ToLower())
                {
                    case "approved":
                        transactionResultCode = TransactionResultCode.Approved;
                        imageData = signatureImageParameters;
                        break;
                    case "declined":
                        transactionResultCode = TransactionResultCode.Declined;
                        transactionResultMessage = "Declined";
                        break;
                    case "retryfailedrequest":
                        transactionResultCode = TransactionResultCode.Declined;
                        transactionResultMessage = "Retry";
                        break;
                    default:
                        transactionResultCode = TransactionResultCode.Error;
                        transactionResultMessage = "An unknown result code was received";
                        break;
                }
                
                handler?.Invoke(this, new ChipDnaTransactionCompleteEventArgs(transactionResultCode, transactionId, transactionResultMessage, imageData));
            }
        }

        /// <summary>
        /// This is the debug output for the "TransactionUpdateEvent" from ChipDNA.
        /// </summary>
        private void ChipDnaClientLib_TransactionUpdateEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA TransactionUpdateEvent:\n" + this.ChipDnaEventParametersToShortString(e));
        }

        /// <summary>
        /// Handler for ChipDNA's event saying whether the device is available for a transaction or not.
        /// </summary>
        private void ChipDnaClientLib_PaymentDeviceAvailabilityChangeEvent(object sender, EventParameters e)
        {
            Log.Debug("ChipDNA PaymentDeviceAvailabilityChangeEvent:\n" + this.ChipDnaEventParametersToShortString(e));

            string isAvailableParameter;
            e.GetValue("IS_AVAILABLE", out isAvailableParameter);
            string paymentDeviceModelParameter;
            e.GetValue("PAYMENT_DEVICE_MODEL", out paymentDeviceModelParameter);
            
            // Only a value of "true", in any case, counts as available. A missing value counts as
            // unavailable.
            if ((isAvailableParameter != null) && (isAvailableParameter.ToLower() == "true"))
            {
                // fire that we got ready for amount
                this.isAvailable = true;
                // Clearing WaitForDeviceToLoad tells DeviceManager that the reader has loaded.
                this.deviceManager.WaitForDeviceToLoad = false;
                Options.ResetTransactionTypeForEmvDevices();
                Log.Debug("Ready for amount");
                this.ReadyForAmount?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                this.isAvailable = false;

                // Check reason for unavailability - might be that the config supplied was incorrect and ChipDNA has provided a corrected
                // physicalDeviceId
                string availabilityErrorMessage;
                bool availabilityErrors = e.GetValue("AVAILABILITY_ERROR", out availabilityErrorMessage);
                
                if (availabilityErrors)
                {
                    if (availabilityErrorMessage == "DeviceIdMismatch")
                    {
                        // Get the correct ID from ChipDNA and set up to requery
                        string errorInformation;
                        if (e.GetValue("AVAILABILITY_ERROR_INFORMATION", out errorInformation))
                        {
                            // <PaymentDeviceAvailabilityErrorInformation><Name>PHYSICAL_DEVICE_ID</Name><Value>123456789</Value>
                            const String REGEX_TO_GET_ID = "<PaymentDeviceAvailabilityErrorInformation><Name>PHYSICAL_DEVICE_ID</Name><Value>(.*?)</Value>";

                            Regex regex = new Regex(REGEX_TO_GET_ID);
                            Match match = regex.Match(errorInformation);
                            if (match.Success)
                            {
                                string physicalDeviceId = match.Groups[1].Value;
                                EventHandler<CorrectedDeviceIdEventArgs> correctedIdHandler = this.GotCorrectedDeviceId;
                                correctedIdHandler?.Invoke(this, new CorrectedDeviceIdEventArgs(physicalDeviceId));
                            }
                            else
                            {
                                String debugString = "Could not get device ID from error text: " + errorInformation;
                                Log.Debug(debugString);
                                Log.Write(debugString);
                            }
                        }
                    }
                    else if (availabilityErrorMessage == "DeviceNotConfigured")
                    {
                        // If ChipDNA is waiting for a card reader reboot, and the card reader hasn't been rebooted yet, the DeviceManager will start watching
                        // for the card reader to reboot. WaitForDeviceToLoad will be false when the card reader has rebooted.
                        deviceManager.IsCardReaderRebootExpected = true;
                    }
                }
            }
        }
        #endregion ChipDNA Event Handlers

        /// <summary>
        /// This method takes a EventParameters object and returns a concatenated 
        /// string containing the names and corresponding values of the 
        /// EventParameters objects parameters.
        /// This is just used for debugging.
        /// </summary>
        /// <returns> Returns a concatenated string containing the names and 
        /// corresponding values of the EventParameters objects parameters.
        /// </returns>
        private String ChipDnaEventParametersToShortString(EventParameters e)
        {
            var s = new System.Text.StringBuilder();
            
            foreach (Parameter parameter in e.ToList())
            {
                s.AppendFormat("{0} = {1}, ", parameter.Key, parameter.Value);
            }

            if (s.Length > 0)
            {
                // Removes only the last character, which is the trailing space. The trailing comma
                // stays.
                s.Remove(s.Length - 1, 1);
            }
            return s.ToString();
        }
        #endregion
        #endregion
    }
}
