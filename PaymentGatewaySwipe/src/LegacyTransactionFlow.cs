/*
 * Drives one card transaction through a chain of steps: card data, track check, amount, order
 * info, optional amount confirmation on the reader, gateway post, optional signature, then
 * approval and reset. A step that needs the reader or the user stops, and a device manager event
 * or NotifyAmountIsAvailable resumes the chain. Every device manager event handler is marshalled
 * onto the terminal's UI thread first. Progress is kept in the static TransactionInfo fields and
 * the device manager's deviceBuffer, which later steps read. A failed step calls
 * RestartTransactionFlow, which resets the terminal and queues a session check.
 */
using PaymentGatewaySwipe.Properties;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Diagnostics;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// The terminal is both the UI the steps update and the control used to reach the UI thread.
    /// </summary>
    internal class LegacyTransactionFlow : ITransactionFlow
    {
        private Terminal terminal;
        private DeviceManager deviceManager;

        /**
         * The class constructor - intitializes attributes and
         * registers the device manager's event handlers
         */
        public LegacyTransactionFlow( Terminal terminal, DeviceManager deviceManager )
        {
            this.terminal = terminal;
            this.deviceManager = deviceManager;

            // A failure to subscribe is logged with its full stack and rethrown wrapped, with the
            // original as the inner exception, so construction fails instead of producing a partly
            // wired flow.
            try
            {
                deviceManager.AmountConfirmationError +=
                    new EventHandler( deviceManager_AmountConfirmationError );
                deviceManager.CardRequestError +=
                    new EventHandler( deviceManager_CardRequestError );
                deviceManager.AmountConfirmationComplete +=
                    new EventHandler( deviceManager_AmountConfirmationComplete );
                deviceManager.SignatureRequested +=
                    new EventHandler( deviceManager_SignatureRequested );
                deviceManager.SignatureRequestComplete +=
                    new EventHandler( deviceManager_SignatureRequestComplete );
                deviceManager.ChangeLCDText +=
                    new ChangeLCDEventHandler( deviceManager_ChangeLCDText );
                deviceManager.ShowGenericDlgBoxMsg +=
                    new ShowGenericDlgBoxMsgEventHandler( deviceManager_GenericDlgBoxMsg );
                deviceManager.DeviceStatusChanged +=
                    new EventHandler( deviceManager_DeviceStatusChanged );
                deviceManager.SybenoTransactionApproved +=
                    new EventHandler( deviceManager_TransactionApprovedForSybeno );
                deviceManager.CardDataReceived +=
                    new EventHandler( deviceManager_CardDataReceived );
            }
            catch ( System.Exception e )
            {
                Log.Write( "Failed to register for device manager events:\r\n" + e.ToString() );
                throw new System.Exception( "Failed to register for device manager events:\r\n" + e.Message, e );
            }

            try
            {
                // The device manager's encrypted-device setting follows the static
                // IsProtectedByMerchantDefender flag, whose initial value is false. A failure here
                // also aborts construction.
                deviceManager.setDoesRequireEncryptedDevice( GatewayInfo.IsProtectedByMerchantDefender );
            }
            catch ( System.Exception e )
            {
                Log.Write( "Failed to update protected mode:\r\n" + e.ToString() );
                throw new System.Exception( "Failed to update protected mode:\r\n" + e.Message, e );
            }
        }

        // This needs to be called once we know the settings and the plugins are loded, so typically
        // from the dashboard activation handler
        public Dictionary<string, string> RegisterDevices()
        {
            // Maps a device label to the message of the exception that stopped its registration,
            // so an empty result means every reader registered. Each reader has its own try block,
            // so one failing reader does not stop the rest.
            Dictionary<string, string> deviceExceptionMessages = new Dictionary<string, string>();

            // MagtekSwipe simulates a user keyboard swipe so it will work in all modes.
            try
            {
                var device = new DeviceMagtekSwipe();
                Log.Debug( "Registering " + device.GetType() );
                deviceManager.RegisterDeviceController( device );
            }
            catch ( Exception e )
            {
                deviceExceptionMessages.Add( "Magtek Swipe", e.Message );
                Log.Write( "MagtekSwipe init:\r\n" + e.ToString() );
            }

            // IPad simulates a user keyboard swipe so it will work in all modes.
            try
            {
                var device = new DeviceIpad();
                Log.Debug( "Registering " + device.GetType() );
                deviceManager.RegisterDeviceController( device );
            }
            catch ( Exception e )
            {
                deviceExceptionMessages.Add( "IPad", e.Message );
                Log.Write( "IPad init:\r\n" + e.ToString() );
            }

            // The SecureMag direct device driver,
            // frequently used in DUKPT mode.
            try
            {
                var device = new DeviceSecureMag();
                Log.Debug( "Registering " + device.GetType() );
                deviceManager.RegisterDeviceController( device );
            }
            catch ( Exception e )
            {
                deviceExceptionMessages.Add( "SecureMag", e.Message );
                Log.Write( "SecureMag init:\r\n" + e.ToString() );
            }

            // The SecureKey direct device driver,
            // frequently used in DUKPT mode.
            try
            {
                var device = new DeviceSecureKey();
                Log.Debug( "Registering " + device.GetType() );
                deviceManager.RegisterDeviceController( device );
            }
            catch ( Exception e )
            {
                deviceExceptionMessages.Add( "SecureKey", e.Message );
                Log.Write( "SecureKey init:\r\n" + e.ToString() );
            }

            // Replaces the connector's list with the two Sybeno models in this order. The
            // connector moves to the next entry on a failed connection, so this order decides
            // which model is checked first.
            deviceManager.
                sybenoConnector.
                SetSupportedDevices( new List<DeviceSybeno>(
                    new DeviceSybeno[] { new DeviceSybenoIsc250(), new DeviceSybenoIpp320(), }
                ));

            foreach ( DeviceSybeno device in deviceManager.sybenoConnector.GetSupportedDevices() )
            {
                try
                {
                    Log.Debug( "Registering " + device.GetType() );
                    deviceManager.RegisterDeviceController( device );
                } catch ( Exception e )
                {
                    // Keys here are type names, for example DeviceSybenoIpp320. Dictionary.Add
                    // throws on a repeated key, so these must stay distinct from the four fixed
                    // labels above.
                    deviceExceptionMessages.Add( device.GetType().Name, e.Message );
                    Log.Write( device.GetType().Name + " init:\r\n" + e.ToString() );
                }
            }

            return deviceExceptionMessages;
        }

        /// <summary>
        /// Reached directly from the card-data handler for Sybeno readers, or from the one-second
        /// LCD timer for other readers.
        /// </summary>
        private void OnReceivedSwipe()
        {
            Log.Debug( "Controller(L) - Received swipe" );

            terminal.setFocus();
            // Sybeno readers skip track validation. Other readers restart the flow on a bad
            // read.
            if ( deviceManager.GetCurrentDevice().deviceType != Device.DeviceType.Sybeno && !validateTrackData() )
            {
                RestartTransactionFlow();
                return;
            }

            terminal.StartClearCardDataTimer();
            OnAuthenticatedTransaction();
        }

        /// <summary>
        /// AddCustomer skips the amount prompt and goes straight on. For other types the chain
        /// stops after askForAmount and is resumed through NotifyAmountIsAvailable.
        /// </summary>
        private void OnAuthenticatedTransaction()
        {
            Log.Debug( "Controller(L) - Authenticated transaction" );

            if ( Options.GetTypeOfTransaction() != TransactionType.AddCustomer )
            {
                terminal.askForAmount();
                return;
            }

            OnReceivedAmount();
        }

        /// <summary>
        /// Public way back into the chain once the amount is known. Later steps read it from
        /// TransactionInfo.transAmount.
        /// </summary>
        public void NotifyAmountIsAvailable()
        {
            OnReceivedAmount();
        }

        private void OnReceivedAmount()
        {
            Log.Debug( "Controller(L) - Received amount" );

            // The amount is sent to an Sybeno reader before order info is asked for.
            if (deviceManager.GetCurrentDevice().deviceType == Device.DeviceType.Sybeno)
            {
                deviceManager.AcceptAmount(TransactionInfo.transAmount);
            }  

            // A false result from askForOrderInfo restarts the flow, so nothing is posted.
            if ( !terminal.askForOrderInfo() )
            {
                RestartTransactionFlow();
                return;
            }

            OnReceivedOrderInfo();
        }

        private void OnReceivedOrderInfo()
        {
            Log.Debug( "Controller(L) - Received order info" );

            // Confirmation on the reader is requested in two cases. The first is e-signature: the
            // type is not AddCustomer, the reader supports signature capture and check_ESign
            // parses to Checked. The second is a device that always demands confirmation.
            // check_ESign must hold a CheckState name or Enum.Parse throws, and it is read only
            // when the first two tests pass. After the request the chain resumes in
            // deviceManager_AmountConfirmationComplete, or restarts from
            // deviceManager_AmountConfirmationError.
            if ( ( ( (
                        Options.GetTypeOfTransaction() != TransactionType.AddCustomer
                    )
                    && deviceManager.isSignatureCaptureSupported()
                    && ( CheckState ) Enum
                        .Parse( typeof( CheckState ), Options.ReadKey( "check_ESign" ) ) == CheckState.Checked
                 )
                || deviceManager.GetCurrentDevice().DeviceRequiresAmountConfirmation )
             )
            {
                deviceManager.RequestAmountConfirmation( TransactionInfo.transAmount );
                return;
            }

            OnReceivedAmountConfirmation();
        }

        /// <summary>
        /// Reached directly or from the confirmation-complete event. A post that is not approved
        /// restarts the flow.
        /// </summary>
        private void OnReceivedAmountConfirmation()
        {
            Log.Debug( "Controller(L) - Received amount confirmation" );

            if ( !processTransactionRequest() )
            {
                RestartTransactionFlow();
                return;
            }

            OnProcessedTransaction();
        }

        private void OnProcessedTransaction()
        {
            Log.Debug( "Controller(L) - Transaction processing finished" );

            // EMV tags from the gateway response are sent to an Sybeno reader before any
            // signature is asked for.
            if ( deviceManager.GetCurrentDevice().deviceType == Device.DeviceType.Sybeno )
            {
                deviceManager.OnUpdateDeviceWithEmvTags();
            }

            // When a signature is wanted the chain stops here.
            // deviceManager_SignatureRequestComplete later stores the signature and calls
            // OnSignatureReceived.
            if ( deviceManager.shouldSignatureBeCaptured() )
            {
                deviceManager.RequestSignature();
                return;
            }

            OnSignatureReceived();
        }

        /// <summary>
        /// Posts any captured signature to the gateway before telling the device manager the
        /// transaction was approved.
        /// </summary>
        private void OnSignatureReceived()
        {
            Log.Debug( "Controller(L) - Received signature" );

            updateSignature();
            deviceManager.OnTransactionApproved();

            // Only non-Sybeno readers finish here. Sybeno sales finish on
            // SybenoTransactionApproved, which restarts the flow.
            if ( deviceManager.GetCurrentDevice().deviceType == Device.DeviceType.NotSybeno )
            {
                // AddCustomer gets its own message and no receipt. A sale prints the receipt for
                // the ID that processTransactionRequest saved under last_transaction_id.
                if ( Options.GetTypeOfTransaction() != TransactionType.AddCustomer )
                {
                    terminal.changeLCDText( "Approved" );
                    terminal.printReceipt( Options.ReadKey( "last_transaction_id" ) );
                }
                else
                {
                    terminal.changeLCDText( "Customer Added" );
                }

                terminal.minimizeTerminal();
                RestartTransactionFlow();
            }
        }

        /// <summary>
        /// This error event, like the card-request error below, abandons the current transaction
        /// and resets the terminal.
        /// </summary>
        public void deviceManager_AmountConfirmationError( object sender, EventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                RestartTransactionFlow();
            } );
        }

        public void deviceManager_CardRequestError( object sender, EventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                RestartTransactionFlow();
            } );
        }

        /// <summary>
        /// Resumes the chain after the reader has confirmed the amount.
        /// </summary>
        public void deviceManager_AmountConfirmationComplete( object sender, EventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                OnReceivedAmountConfirmation();
            } );
        }

        public void deviceManager_SignatureRequested( object sender, EventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                terminal.changeLCDText( "Approved. Sign.." );
            } );
        }

        public void deviceManager_SignatureRequestComplete( object sender, EventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                // The signature is copied only when the reader put one in deviceBuffer; otherwise
                // TransactionInfo.signatureBuffer keeps its current value. updateSignature posts
                // it only when it is non-empty.
                if ( deviceManager.deviceBuffer.ContainsKey( "signature" ) )
                    TransactionInfo.signatureBuffer = deviceManager.deviceBuffer[ "signature" ];

                // Exceptions from the finishing steps do not escape the device event; the flow
                // restarts instead.
                try
                {
                    OnSignatureReceived();
                }
                catch { RestartTransactionFlow(); }
            } );
        }

        protected void deviceManager_ChangeLCDText( object sender, ChangeLCDEventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                terminal.changeLCDText( e.Message );
                terminal.setFocus();
                // Refresh repaints at once, so the new text shows before any further work on the
                // UI thread.
                terminal.Refresh();
            } );
        }

        protected void deviceManager_GenericDlgBoxMsg( object sender, string e)
        {
            CallOnUiThread( terminal, () =>
            {
                terminal.ShowGenericDialogBoxMessage( e );
            } );
        }

        /// <summary>
        /// Any change in device status abandons the transaction in progress.
        /// </summary>
        public void deviceManager_DeviceStatusChanged( object sender, EventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                terminal.HandleDeviceStatusChanged();
                RestartTransactionFlow();
            } );
        }

        /// <summary>
        /// Sybeno sales end here rather than in OnSignatureReceived, which leaves them running.
        /// </summary>
        protected void deviceManager_TransactionApprovedForSybeno( object sender, EventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                terminal.HandleTransactionApprovedForSybeno();
                RestartTransactionFlow();
            } );
        }

        public void deviceManager_CardDataReceived( object sender, EventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                // Sybeno card data goes straight on. Other readers show the LCD message first
                // and continue when the timer ticks.
                if ( deviceManager.GetCurrentDevice().deviceType == Device.DeviceType.Sybeno )
                {
                    OnReceivedSwipe();
                    return;
                }

                terminal.HandleCardDataReceived();

                // Interim Solution: Giving time to the user to view the displayed LCD message
                System.Windows.Forms.Timer timerLcd = new System.Windows.Forms.Timer();
                // A new timer is made for each card-data event. It gives the LCD message 1000 ms
                // before the swipe is handled.
                timerLcd.Interval = 1000;
                timerLcd.Tick += new EventHandler( timerLcd_Tick );
                timerLcd.Start();
            } );
        }

        /// <summary>
        /// Stopping the timer first makes it fire only once. The sender is the timer created in
        /// deviceManager_CardDataReceived.
        /// </summary>
        private void timerLcd_Tick( object sender, System.EventArgs e )
        {
            ( sender as System.Windows.Forms.Timer ).Stop();
            OnReceivedSwipe();
        }

        /// <summary>
        /// From another thread, Invoke runs the method synchronously on the control's UI thread and
        /// any exception raised there is swallowed. On the UI thread the method runs directly and
        /// exceptions reach the caller.
        /// </summary>
        private void CallOnUiThread( Control control, MethodInvoker method )
        {
            if ( control.InvokeRequired )
            {
                try
                {
                    control.Invoke( method );
                }
                catch ( Exception )
                { }
            }
            else
                method.Invoke();
        }

        /**
         * This is public so that other code can call it to restart the
         * transaction flow on critical errors.
         */
        public void RestartTransactionFlow()
        {
            terminal.resetTerminal();
            terminal.QueueSessionCheck();
        }

        /**
         * Checks the validity of the card data. 
         * Shows messages and returns false for invalid data.
         */
        internal bool validateTrackData()
        {
            // Delegates the check to the static DeviceManager.validateTrackData on the raw
            // deviceBuffer.
            Boolean isInvalidRead = !DeviceManager.validateTrackData( deviceManager.deviceBuffer );

            if ( isInvalidRead )
            {
                terminal.changeLCDText( "Error - Bad Read" );
                // Refresh paints the error before Thread.Sleep blocks the UI thread for 2000 ms,
                // keeping the message visible for two seconds. The caller then restarts the flow.
                terminal.Refresh();
                Thread.Sleep( 2000 );
                return false;
            }

            return true;
        }

        internal bool processTransactionRequest()
        {
            terminal.changeLCDText( "Processing....." );
            terminal.Refresh();

            // The type is read from options on every post and lower-cased, so Sale becomes sale.
            TransactionInfo.typeOfTrans = Options.ReadKey( "type_of_trans" ).ToLower();
            // Resetting to an empty collection before the post means a thrown exception leaves
            // Count at 0, which the else branch reports as a connection error.
            TransactionInfo.responseTokens = new NameValueCollection();

            try
            {
                string ActionPost = "";
                // With e-signature enabled the post gets the extra field industry=retail. If
                // check_ESign is not a CheckState name, Enum.Parse throws inside this try, and the
                // flow ends on the connection-error path.
                if ( deviceManager.isSignatureCaptureSupported() && ( CheckState ) Enum
                        .Parse( typeof( CheckState ), Options.ReadKey( "check_ESign" ) ) == CheckState.Checked )
                {
                    ActionPost = "&industry=retail";
                }
                // Minimizing is blocked while the post is in flight and allowed again on both
                // outcomes below.
                terminal.canTerminalMinimize = false;
                // The body is the card and transaction fields built from deviceBuffer, followed by
                // ActionPost.
                TransactionInfo.responseTokens = processResponse( GatewayPost.PostData( GatewayInfo.getTransactUrl(),
                    ( TransactionInfo.getTransactPost( deviceManager.deviceBuffer ) ) + ActionPost ) );
            }
            catch ( Exception )
            {
            }
            // Only response_code 100 counts as approval. On an empty collection the indexer
            // returns null, so a failed post reaches the else branch.
            if ( TransactionInfo.responseTokens[ "response_code" ] == "100" )
            {
                // A blank transactionid leaves the previous TransactionInfo.transactionId in
                // place, and that value is what gets saved.
                if ( TransactionInfo.responseTokens[ "transactionid" ] != "" )
                {
                    TransactionInfo.transactionId = TransactionInfo.responseTokens[ "transactionid" ];
                }

                // Saved so that OnSignatureReceived can print the receipt for this transaction.
                Options.WriteKey( "last_transaction_id", TransactionInfo.transactionId );
                terminal.canTerminalMinimize = true;

                return true;
            }
            else
            {
                TransactionInfo.transactionId = TransactionInfo.responseTokens[ "transactionid" ];
                deviceManager.OnTransactionDeclined();

                // Connection Error
                string description = string.Empty;
                // Failures are classed in order: no tokens at all, then response 3, then any other
                // reply as a decline.
                if ( TransactionInfo.responseTokens.Count == 0 )
                {
                    terminal.changeLCDText( "Connection Error" );
                    description = "Please check your internet connection or network settings and try again. If you continue to receive this message, please contact your IT Administrator.\n\nIf you have received this error while a transaction was in-process, please double check if the transaction was approved or declined before resubmitting.";
                    MessageBox.Show( description, "Connection Error", MessageBoxButtons.OK,
                        MessageBoxIcon.Error, MessageBoxDefaultButton.Button1 );
                }
                // Gateway Error
                else if ( TransactionInfo.responseTokens[ "response" ] == "3" )
                {
                    terminal.changeLCDText( "Gateway Error" );
                    description = "A gateway error has occurred. The response was : ";
                    description += TransactionInfo.responseTokens[ "responsetext" ];
                    MessageBox.Show( description, "Gateway Error", MessageBoxButtons.OK,
                        MessageBoxIcon.Error );
                }
                // Declined / Transaction Declined
                else
                {
                    terminal.changeLCDText( "Declined" );
                    description = "The transaction has been declined. The processor response was : ";
                    description += TransactionInfo.responseTokens[ "responsetext" ];
                    MessageBox.Show( description, "Transaction Declined", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning );
                }
                terminal.canTerminalMinimize = true;
                // Minimizes the terminal before returning false; the caller then restarts the
                // flow.
                terminal.minimizeTerminal();
                return false;
            }
        }

        /// <summary>
        /// Runs only when a signature buffer with content exists. It posts
        /// TransactionInfo.getSignaturePost() to the same transact URL as the sale.
        /// </summary>
        public void updateSignature()
        {
            if ( TransactionInfo.signatureBuffer != null && TransactionInfo.signatureBuffer.Length > 0 )
            {
                terminal.canTerminalMinimize = false;
                try
                {
                    NameValueCollection processResponseTokens =
                        processResponse(
                            GatewayPost.PostData(
                                GatewayInfo.getTransactUrl(),
                                TransactionInfo.getSignaturePost()
                            )
                        );

                    // Only an empty reply is reported, and exceptions are swallowed, so
                    // updateSignature never stops the approval that follows it.
                    if ( processResponseTokens.Count == 0 )
                    {
                        // Connection Error
                        terminal.changeLCDText( "Connection Error" );
                        MessageBox.Show( "Please check your internet connection or network settings and try again.If you continue to receive this message, please contact your IT Administrator.", "Connection Error" );
                    }
                }
                catch ( Exception )
                {
                }
                terminal.canTerminalMinimize = true;
            }
        }

        /// <summary>
        /// Keeps the raw reply in TransactionInfo.gatewayResponse, then splits it as a URL-decoded
        /// query string. For example, response=3&amp;responsetext=X gives the tokens response and
        /// responsetext.
        /// </summary>
        private static NameValueCollection processResponse( String response )
        {
            TransactionInfo.gatewayResponse = response;

            return HttpUtility.ParseQueryString( response );
        }
    }
}
