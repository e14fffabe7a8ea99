/*
 * Runs the card-transaction cycle for one Terminal against a ChipDnaOmniDevice. The device's
 * ReadyForAmount event leads to an amount prompt, and NotifyAmountIsAvailable collects order
 * details and starts the device transaction. TransactionCompleted then routes the result code to
 * LCD text, message boxes, gateway updates and receipt printing before returning to the amount
 * prompt. Terminal work goes through CallOnUiThread, so handlers behave the same whichever thread
 * raises them. The volatile flags isInTransaction and isReportingResult are shared between the UI
 * thread and device events. Device must be assigned before any method that reaches it runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Web;
using System.Linq;

namespace PaymentGatewaySwipe
{
    internal class ChipDnaTransactionFlow : ITransactionFlow
    {
        /// <summary>
        /// Receives all LCD text, prompts and receipts, and is also the control whose thread
        /// CallOnUiThread marshals to.
        /// </summary>
        private Terminal terminal;
        /// <summary>
        /// Backing field for Device; RestartTransactionFlow, OnUserEnteredAmount and the
        /// TmsUpdateNeeded case dereference it without a null check.
        /// </summary>
        private ChipDnaOmniDevice device;

        // Set on the UI thread, cleared by device events that complete the transaction.
        private volatile bool isInTransaction;

        // Set once a result has arrived, covering the delivery of that result and
        // the flow's re-entry to the start screen.
        private volatile bool isReportingResult;

        // A transaction running longer than this is treated as lost.
        private static readonly TimeSpan StuckTransactionLimit = TimeSpan.FromMinutes( 15 );

        /// <summary>
        /// Stamped in OnUserEnteredAmount just before the device transaction starts;
        /// IsTransactionLost measures elapsed time from it.
        /// </summary>
        private DateTime transactionStartedUtc;
        /// <summary>
        /// Limits the lost-transaction log line to once per transaction; it is reset each time a
        /// new transaction is armed.
        /// </summary>
        private bool loggedStuckTransaction;

        public ChipDnaOmniDevice Device
        {
            get
            {
                return device;
            }
            set
            {
                // Reassigning the same instance does nothing, so this setter never subscribes
                // events twice; assigning null only detaches the old device.
                if ( device != value )
                {
                    if ( device != null )
                    {
                        UnregisterDeviceEvents( device );
                    }

                    if ( value != null )
                    {
                        RegisterDeviceEvents( value );
                    }

                    device = value;

                    // A different device cannot be carrying the previous transaction.
                    isInTransaction = false;
                }
            }
        }

        public ChipDnaTransactionFlow( Terminal terminal )
        {
            this.terminal = terminal;
        }

        public bool IsInTransaction
        {
            get
            {
                // A transaction that never reports back must not leave the terminal
                // locked.
                return isInTransaction && !IsTransactionLost;
            }
        }

        // With no result event coming, a transaction past the limit is released so
        // the session check can still run.
        public bool IsTransactionLost
        {
            get
            {
                // A transaction is lost only when it is flagged, no result is being reported, and
                // the limit has elapsed. Checked 14 minutes 59 seconds after arming, it is still
                // live; at exactly 15 minutes the difference is not below the limit, so it counts
                // as lost. While a result is being reported, a message box left open cannot make
                // it lost.
                if ( !isInTransaction
                    || isReportingResult
                    || ( DateTime.UtcNow - transactionStartedUtc < StuckTransactionLimit ) )
                {
                    return false;
                }

                // The property is read repeatedly, so this flag keeps the log to one entry; the
                // transaction itself stays flagged and is only ignored by IsInTransaction.
                if ( !loggedStuckTransaction )
                {
                    loggedStuckTransaction = true;
                    Log.Write(
                        "ChipDNA transaction started at " + transactionStartedUtc.ToLocalTime().ToString( "HH:mm:ss" )
                        + " has not finished; treating it as lost" );
                }

                return true;
            }
        }

        /// <summary>
        /// Public and unguarded: calling it again for a device already registered adds each handler
        /// a second time, so each event would be handled twice.
        /// </summary>
        public void RegisterDeviceEvents( ChipDnaOmniDevice device )
        {
            device.ReadyForAmount += Device_ReadyForAmount;
            device.TransactionCompleted += Device_TransactionCompleted;
            device.DeviceDisconnected += Device_DeviceDisconnected;
            device.RegistrationFailed += Device_RegistrationFailed;
        }

        /// <summary>
        /// Losing the device ends any transaction; RestartTransactionFlow then shows the wait text
        /// if the device reports itself unavailable.
        /// </summary>
        private void Device_DeviceDisconnected( object sender, EventArgs e ) 
        {
            isInTransaction = false;
            RestartTransactionFlow();
        }

        public void UnregisterDeviceEvents( ChipDnaOmniDevice device )
        {
            device.ReadyForAmount -= Device_ReadyForAmount;
            device.TransactionCompleted -= Device_TransactionCompleted;
            device.DeviceDisconnected -= Device_DeviceDisconnected;
            device.RegistrationFailed -= Device_RegistrationFailed;
        }

        /// <summary>
        /// Posts the stored signature buffer to the gateway's transact URL when the buffer holds
        /// data; an exception from the post or the parse is caught and not reported.
        /// </summary>
        public void UpdateSignature()
        {
            if( TransactionInfo.signatureBuffer != null && TransactionInfo.signatureBuffer.Length > 0 )
            {
                try
                {
                    var responseString = GatewayPost.PostData( GatewayInfo.getTransactUrl(), TransactionInfo.getSignaturePost() );
                    var result = HttpUtility.ParseQueryString( responseString );

                    // A response that parses to no name-value pairs, such as an empty body, is
                    // treated as a connection failure: the LCD shows the connection error and a
                    // modal box explains it.
                    if( result.Count == 0 )
                    {
                        terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.ConnectionError.ToString() ) );
                        MessageBox.Show( "Please check your internet connection or network settings and try again." +
                            "If you continue to receive this message, please contact your IT Administrator.", "Connection Error" );
                    }
                }
                catch( Exception )
                {
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread and sends a non-billable update that carries only whitelisted
        /// order fields; all other keys in the order dictionary are dropped.
        /// </summary>
        private void UpdateOrderInformation()
        {
            CallOnUiThread( terminal, () =>
            {
                string orderInfo = string.Empty;

                var validParameters = new List<string>()
                {
                    "firstname",
                    "lastname",
                    "order_description",
                    "email",
                    "customer_receipt"
                };

                foreach ( var parameter in TransactionInfo.OrderInformationDictionary )
                {
                    if ( validParameters.Contains( parameter.Key ) )
                    {
                        // Each kept field becomes a URL-encoded &key=value pair: a firstname of A
                        // B plus an amount entry yields only &firstname=A+B, which is appended to
                        // the update post.
                        orderInfo += "&" + parameter.Key + "=" + HttpUtility.UrlEncode( parameter.Value );
                    }
                }

                // With no whitelisted field present, nothing is posted.
                if ( !string.IsNullOrEmpty( orderInfo ) )
                {
                    string updateOrderPost = TransactionInfo.GetNonBillableTransactPost( "update" );
                    updateOrderPost += orderInfo;
                    try
                    {
                        // The response is not examined; only a thrown exception is logged, and the
                        // transaction result is unaffected.
                        var responseString = GatewayPost.PostData( GatewayInfo.getTransactUrl(), updateOrderPost );
                    }
                    catch ( Exception ex )
                    {
                        Log.Write( "Order information update failed:\r\n" + ex.ToString() );
                    }
                }
            } );
        }

        /// <summary>
        /// Scales any signature image to a fixed 256 by 128 PNG and returns it as base64. The
        /// aspect ratio is not kept, so 512 by 256 is halved while 300 by 300 is squeezed
        /// vertically. Invalid base64 or image data throws to the caller.
        /// </summary>
        private string ResizeSignature( string base64String )
        {
            Byte[] imageBytes = Convert.FromBase64String( base64String );
            using ( MemoryStream ms = new MemoryStream( imageBytes, 0, imageBytes.Length ) )
            {
                using ( Image image = Image.FromStream( ms ) )
                {
                    using ( Image resizedImage = new Bitmap( 256, 128 ) )
                    {
                        using ( Graphics graphics = Graphics.FromImage( resizedImage ) )
                        {
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            var rect = new Rectangle( 0, 0, resizedImage.Width, resizedImage.Height );
                            graphics.DrawImage( image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel );
                        }

                        using ( MemoryStream mss = new MemoryStream() )
                        {
                            resizedImage.Save( mss, ImageFormat.Png );
                            byte[] bitmapBytes = mss.ToArray();
                            return Convert.ToBase64String( bitmapBytes );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// isReportingResult is raised first so IsTransactionLost stays false while result boxes
        /// are open; the finally block clears both flags and queues the session check even if a
        /// handler throws.
        /// </summary>
        private void Device_TransactionCompleted( object sender, ChipDnaTransactionCompleteEventArgs e )
        {
            // Release the transaction once the result has been delivered, and
            // re-evaluate the session afterwards.
            isReportingResult = true;
            try
            {
                OnTransactionCompleted( e );
            }
            finally
            {
                isInTransaction = false;
                isReportingResult = false;
                terminal.QueueSessionCheck();
            }
        }

        private void OnTransactionCompleted( ChipDnaTransactionCompleteEventArgs e ) 
        {
            // AddCustomer transactions skip the result switch entirely; OnAddCustomerToVault
            // decides between success and error from Approved alone.
            if ( Options.GetTypeOfTransaction() != TransactionType.AddCustomer )
            {
                switch ( e.Result )
                {
                    case TransactionResultCode.Approved:
                        OnTransactionApproved( e );
                        break;
                    case TransactionResultCode.Declined:
                        OnTransacionDeclined( e );
                        break;
                    case TransactionResultCode.Terminated:
                    case TransactionResultCode.CanceledByCustomer:
                        terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.SaleCancelled.ToString() ) );
                        MessageBox.Show( "The transaction was cancelled.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        break;
                    case TransactionResultCode.AmountRejected:
                        terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.AmountRejected.ToString() ) );
                        MessageBox.Show( "The amount was rejected.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        break;
                    case TransactionResultCode.ChipCardUnexpectedlyRemoved:
                        terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.CardRemoved.ToString() ) );
                        MessageBox.Show( "The chip card was unexpectedly removed. Transaction cancelled.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        break;
                    case TransactionResultCode.ChipCompletionFailure:
                        terminal.changeLCDText( LCDTextMessage.Declined.ToString() );
                        MessageBox.Show( "The transaction was cancelled by the issuing bank. The customer must contact the card issuer.", "Declined", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        break;
                    case TransactionResultCode.DuplicateOrderId:
                        terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.SaleError.ToString() ) );
                        MessageBox.Show( "Duplicate order ID detected. Please retry with a unique value.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        break;
                    case TransactionResultCode.TmsUpdateNeeded:
                        terminal.changeLCDText( "Please wait..." );
                        MessageBox.Show( "The transaction was not processed.\n\n"
                                    + "Terminal configuration in progress. This can occur when changes are made to your gateway merchant configuration. Please retry the transaction after the device reboots.",
                                    "SwIPe",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        // MessageBox.Show is modal, so the configuration update is requested only
                        // after the user dismisses the warning.
                        device.RequestUpdateOfDeviceConfig();
                        break;
                    case TransactionResultCode.SessionExpired:
                        terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.SessionExpired.ToString() ) );
                        MessageBox.Show( "Due to inactivity, your SwIPe session has expired and the transaction will not be completed. Please click OK to start over.", "Session Expired", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        break;
                    case TransactionResultCode.ConfirmTransactionFailed:
                        terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.CaptureError.ToString() ) );
                        MessageBox.Show( "ConfirmTransactionFailed\r\n" +
                                        "The transaction was successful, but has not been captured. " +
                                        "Please contact support and provide this Transaction ID: " +
                                        e.GatewayTransactionId, "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Hand );
                        break;
                    case TransactionResultCode.CredentialsRejected:
                        // Rejected credentials only change the LCD text; no message box is shown.
                        terminal.changeLCDText( "Please Sign In" );
                        break;
                    default:
                        // Any result code without its own case is shown as a gateway error,
                        // together with the device's error message.
                        OnTransactionError( e );
                        break;
                }
            }
            else
            {
                OnAddCustomerToVault( e );
            }

            // Runs for every result. The handlers above marshal with Invoke, which waits, so their
            // UI updates finish before the terminal is reset.
            RestartTransactionFlow();
        }

        private void Device_ReadyForAmount( object sender, EventArgs e )
        {
            // Restarting the flow resets the terminal and shows the amount prompt when the device
            // is available.
            RestartTransactionFlow();
        }

        private void OnUserEnteredAmount()
        {
            // If askForOrderInfo returns false, no transaction is armed and the terminal goes
            // straight back to the start screen.
            if( !terminal.askForOrderInfo() )
            {
                RestartTransactionFlow();
                return;
            }

            terminal.changeLCDText( "Processing....." );

            // Armed before the initialize call so a lost result is detectable.
            transactionStartedUtc = DateTime.UtcNow;
            loggedStuckTransaction = false;
            isInTransaction = true;

            if ( !device.InitializeChipDnaTransaction( TransactionInfo.transAmount, TransactionInfo.OrderInformationDictionary ) )
            {
                // A transaction that failed to start is unflagged at once, so the terminal is not
                // held busy for fifteen minutes, and the terminal asks for an amount again.
                isInTransaction = false;
                RestartTransactionFlow();
                return;
            }

            // Need to notify the user that the transaction will not start until their
            // card or device is processed, where this applies.
            if ( device.deviceManager.GetDeviceCollectionMode() == DeviceManager.CollectionMode.KeyIn )
            {
                // The prompt depends only on the collection mode: KeyIn asks for card details on
                // the terminal, and any other mode asks to hand the terminal to the customer.
                device.deviceManager.OnGenericDialogBoxMessage("Please enter the card details on the terminal.");
            }
            else
            {
                device.deviceManager.OnGenericDialogBoxMessage("Please provide terminal to the customer to insert, swipe, or tap card and confirm amount.");
            }
        }

        /// <summary>
        /// Public entry into OnUserEnteredAmount.
        /// </summary>
        public void NotifyAmountIsAvailable()
        {
            OnUserEnteredAmount();
        }

        public void RestartTransactionFlow()
        {
            // Resets the terminal, then offers the amount prompt only if the device is available,
            // otherwise shows the wait text; Device_ReadyForAmount also calls this method.
            CallOnUiThread( terminal, () =>
            {
                terminal.resetTerminal();

                if ( device.IsAvailable )
                {
                    terminal.askForAmount();
                }
                else
                {
                    terminal.changeLCDText( "Please wait..." );
                }
            } );
        }

        public Dictionary<string, string> RegisterDevices()
        {
            var devices = new Dictionary<string, string>();
            return devices;
        }

        /// <summary>
        /// Virtual, so a subclass can change how text reaches the terminal; it also returns focus
        /// to the terminal after each change.
        /// </summary>
        public virtual void SetLcdText( string text )
        {
            CallOnUiThread( terminal, () =>
            {
                terminal.changeLCDText( text );
                terminal.setFocus();
            } );
        }

        /// <summary>
        /// Control.Invoke blocks until the delegate has run on the control's thread. On that path,
        /// any exception, whether from Invoke itself or thrown inside the delegate, is caught and
        /// dropped; on the direct path, the delegate's exceptions reach the caller.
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
                {
                }
            }
            else
            {
                method.Invoke();
            }
        }

        /// <summary>
        /// Records a non-empty gateway id both in the stored key and in TransactionInfo, prepares
        /// the signature and pushes order information. Then, on the UI thread, it uploads the
        /// signature and prints the receipt with the id read back from the stored key.
        /// </summary>
        private void OnTransactionApproved( ChipDnaTransactionCompleteEventArgs e ) 
        {
            string gatewayTransactionId = e.GatewayTransactionId;
            if ( !string.IsNullOrEmpty( gatewayTransactionId ) )
            {
                Options.WriteKey( "last_transaction_id", gatewayTransactionId );
                TransactionInfo.transactionId = gatewayTransactionId;
            }

            if ( e.SignatureBase64 != null && e.SignatureBase64.Length > 0 )
            {
                // Cleared before resizing so that, if resizing throws, no signature from an
                // earlier transaction is uploaded; the later upload is skipped when the buffer is
                // null.
                TransactionInfo.signatureBuffer = null; // reset

                // For EMV cards, the customer is expected to sign during the transaction via the device.
                // The signature has to be saved to the gateway.
                try
                {
                    TransactionInfo.signatureBuffer = ResizeSignature( e.SignatureBase64 );
                }
                catch ( Exception ex )
                {
                    string message = "Could not resize signature image: " + ex.Message;
                    Log.Debug( message );
                    Log.Write( message );
                }
            }

            // Runs before the signature upload and the receipt, and its own UI-thread post
            // finishes before they start.
            UpdateOrderInformation();

            CallOnUiThread( terminal, () =>
            {
                if( !string.IsNullOrEmpty( TransactionInfo.signatureBuffer ) )
                {
                    UpdateSignature();
                }

                terminal.changeLCDText( LCDTextMessage.Approved.ToString() );
                terminal.printReceipt( Options.ReadKey( "last_transaction_id" ) );
            } );
        }

        /// <summary>
        /// Unlike errors, a decline still sends the order information update, once the decline box
        /// has been dismissed.
        /// </summary>
        private void OnTransacionDeclined( ChipDnaTransactionCompleteEventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                terminal.changeLCDText( LCDTextMessage.Declined.ToString() );

                string message = "The transaction has been declined. The processor response was : ";
                message += e.ErrorMessage;

                MessageBox.Show( message, "Transaction Declined", MessageBoxButtons.OK, MessageBoxIcon.Warning );
            } );

            UpdateOrderInformation();
        }

        /// <summary>
        /// Shows the gateway error LCD text and the device's error message; no order update is
        /// sent.
        /// </summary>
        private void OnTransactionError( ChipDnaTransactionCompleteEventArgs e )
        {
            CallOnUiThread( terminal, () =>
            {
                terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.GatewayError.ToString() ) );

                string message = "A gateway error has occurred. The response was : ";
                message += e.ErrorMessage;

                MessageBox.Show( message, "Gateway Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
            } );
        }

        /// <summary>
        /// Only Approved counts as success when adding a customer, and every other code shows a
        /// gateway error. The inner CallOnUiThread already runs on the UI thread, so it calls its
        /// delegate directly.
        /// </summary>
        private void OnAddCustomerToVault( ChipDnaTransactionCompleteEventArgs e )
        {
            if ( e.Result == TransactionResultCode.Approved )
            {
                CallOnUiThread( terminal, () =>
                {
                    terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.CustomerAdded.ToString() ) );
                } );
            }
            else
            {
                CallOnUiThread( terminal, delegate()
                {
                    CallOnUiThread( terminal, () =>
                    {
                        terminal.changeLCDText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.GatewayError.ToString() ) );

                        string message = "A gateway error has occurred. The response was : ";
                        message += e.ErrorMessage;

                        MessageBox.Show( message, "Gateway Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
                    } );
                } );
            }
        }

        private void Device_RegistrationFailed( object sender, string errorMessage )
        {
            // Sets the configuration error text, shows a modal box with the failure reason, and
            // after it is dismissed sets the reader-not-found text; the transaction flag is not
            // touched.
            SetLcdText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.ConfigurationError.ToString() ) );

            MessageBox.Show( $"Unable to configure terminal. Please contact support and provide the following registration failure reason: {errorMessage}",
                "Configuration Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning );

            // After acknowledging the error, reset the terminal.
            SetLcdText( PaymentGatewaySwipe.Device.FormatString( LCDTextMessage.ReaderNotFound.ToString() ) );
        }
    }
}
