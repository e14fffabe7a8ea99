using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows.Forms;
using PaymentGatewaySwipe.Properties;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// The main window after sign-in: the "LCD" status line, the amount keypad, and the buttons to
    /// sign in again, change the settings, get help and go to the tray. It owns the DeviceManager and
    /// the transaction flow that drives a sale.
    /// </summary>
    public class Terminal : Form
    {
        //  True while a re-authentication window is open over this terminal
        public static bool authPopUp = false;

        public bool authPopUpSuccess;
        public bool hasAuthenticated;

        //  False while a gateway post is under way
        public bool canTerminalMinimize = true;

        public NotifyIcon notifyIconGatewaySwipe;

        private readonly DeviceManager deviceManager;
        private readonly LegacyTransactionFlow legacyFlow;
        private readonly ChipDnaTransactionFlow chipDnaFlow;
        private ITransactionFlow transactionFlow;

        //  What is in progress; the session check waits until nothing is
        private SessionActivity activity = SessionActivity.None;
        private bool amountRequested;

        private Label labelLCD;
        private Label labelAmount;
        private Label labelProtected;
        private CheckBox checkBoxKeyIn;
        private Button buttonCharge;
        private Timer clearCardDataTimer;
        private Timer sessionCheckTimer;
        private GenericMessageDlgBox genericMessageDlgBox;

        public Terminal()
        {
            InitializeComponent();

            deviceManager = new DeviceManager(this);
            deviceManager.DeviceSdkChanged += deviceManager_DeviceSdkChanged;
            legacyFlow = new LegacyTransactionFlow(this, deviceManager);
            chipDnaFlow = new ChipDnaTransactionFlow(this);
            // The legacy flow serves until DeviceSdkChanged reports a ChipDNA reader and swaps in
            // the ChipDNA flow.
            transactionFlow = legacyFlow;

            try
            {
                // A failure here is only logged, so the terminal still opens and the rest of the
                // set-up still runs.
                foreach (string warning in ChipDnaDeviceFiles.EnsureProvisioned(ChipDnaDirectory.GetTemplateDirectory(), ChipDnaDirectory.GetUserDirectory()))
                {
                    Log.Write("Device server files: " + warning);
                }
            }
            catch (Exception e)
            {
                Log.Write("The device server files could not be provisioned:\r\n" + e.ToString());
            }

            foreach (KeyValuePair<string, string> failure in transactionFlow.RegisterDevices())
            {
                Log.Write(failure.Key + " is not available: " + failure.Value);
            }

            try
            {
                // Errors from device set-up are logged rather than thrown, so the window still
                // opens with no reader attached.
                DevicePhysicalConnections.UsbPort.RegisterForDeviceChange(true, this);
                deviceManager.InitiateDeviceConnections();
            }
            catch (Exception e)
            {
                Log.Write("InitiateDeviceConnections:\r\n" + e.ToString());
            }

            // This runs last because it needs the device manager and every control in place.
            resetTerminal();
        }

        private void InitializeComponent()
        {
            Text = "Payment Gateway Swipe";
            ClientSize = new Size(300, 420);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackgroundImage = Resources.background;
            Icon = Resources.swipe;
            KeyPreview = true;

            labelLCD = new Label { Location = new Point(10, 10), Size = new Size(280, 40), BorderStyle = BorderStyle.Fixed3D, TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.Honeydew };
            labelAmount = new Label { Location = new Point(10, 55), Size = new Size(280, 30), BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleRight, Font = new Font(FontFamily.GenericSansSerif, 14F), BackColor = Color.White };
            labelProtected = new Label { Location = new Point(10, 90), Size = new Size(180, 20), Text = "Protected mode", Visible = false };
            checkBoxKeyIn = new CheckBox { Location = new Point(200, 90), Size = new Size(90, 20), Text = "Key In" };
            checkBoxKeyIn.CheckedChanged += checkBoxKeyIn_CheckedChanged;
            Controls.AddRange(new Control[] { labelLCD, labelAmount, labelProtected, checkBoxKeyIn });

            Bitmap[] digitImages = { Resources._0_up, Resources._1_up, Resources._2_up, Resources._3_up, Resources._4_up, Resources._5_up, Resources._6_up, Resources._7_up, Resources._8_up, Resources._9_up };
            for (int digit = 0; digit <= 9; digit++)
            {
                int position = digit == 0 ? 10 : digit - 1;
                AddKeypadButton(digit.ToString(), digitImages[digit], 10 + (position % 3) * 70, 120 + (position / 3) * 50, Keypad_Click);
            }
            AddKeypadButton(".", Resources.dot_up, 10, 270, Keypad_Click);
            AddKeypadButton("Clear", Resources.clear_up, 150, 270, (s, e) => SetAmountText(""));
            buttonCharge = AddKeypadButton("Charge", Resources.charge_up, 220, 120, buttonCharge_Click);
            buttonCharge.Height = 190;

            AddKeypadButton("Login", Resources.login_up, 10, 330, (s, e) => Authenticate.Reauthenticate(this));
            AddKeypadButton("Settings", Resources.settings_up, 80, 330, buttonSettings_Click);
            AddKeypadButton("Help", Resources.help_up, 150, 330, buttonHelp_Click);
            AddKeypadButton("Minimize", Resources.minimize_up, 220, 330, (s, e) => minimizeTerminal());

            notifyIconGatewaySwipe = new NotifyIcon { Icon = Resources.swipe, Text = "Payment Gateway Swipe" };
            notifyIconGatewaySwipe.DoubleClick += (s, e) => RestoreFromTray();

            clearCardDataTimer = new Timer { Interval = 120000 };
            clearCardDataTimer.Tick += clearCardDataTimer_Tick;
            sessionCheckTimer = new Timer { Interval = 60000, Enabled = true };
            sessionCheckTimer.Tick += (s, e) => CheckSession();

            KeyPress += Terminal_KeyPress;
            //  ExitApplication closes this window again through Application.Exit; only the merchant's close starts it
            FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    ExitApplication();
                }
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Undoes the registration made in the constructor, so device-change notices stop
                // before the handle goes away.
                DevicePhysicalConnections.UsbPort.RegisterForDeviceChange(false, this);
            }
            base.Dispose(disposing);
        }

        //  Device arrivals and removals reach DevicePhysicalConnections through the window's messages
        protected override void WndProc(ref Message message)
        {
            bool handled = false;
            // Every message still goes on to the base window procedure, whatever handled comes
            // back as.
            DevicePhysicalConnections.UsbPort.ProcessWindowsMessage(message.Msg, message.WParam, message.LParam, ref handled);
            base.WndProc(ref message);
        }

        private Button AddKeypadButton(string text, Image image, int x, int y, EventHandler click)
        {
            Button button = new Button { Text = text, Location = new Point(x, y), Size = new Size(60, 40), BackgroundImage = image, BackgroundImageLayout = ImageLayout.Stretch, TabStop = false };
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        //
        // Sign-in, session and display
        // ----------------------------
        //

        public void ExitApplication()
        {
            // Stopped first, so no sign-in prompt can open while the application shuts down.
            sessionCheckTimer.Stop();
            try
            {
                // A failure here is logged, so the tray icon is still hidden and the application
                // still exits.
                deviceManager.Disconnect();
                ChipDnaServerProcess.TerminateChipDnaServer();
            }
            catch (Exception e)
            {
                Log.Write("ExitApplication:\r\n" + e.ToString());
            }
            // A NotifyIcon left visible stays in the notification area after the process ends,
            // until the mouse passes over it.
            notifyIconGatewaySwipe.Visible = false;
            Application.Exit();
        }

        public bool NeedsDeviceSetUpForSignedInKey(bool afterSessionEnded)
        {
            string securityKey;
            CredentialStore.TryGetKey(out securityKey);
            return !deviceManager.IsSetUpFor(securityKey, afterSessionEnded);
        }

        public void OnCredentialsChanged()
        {
            deviceManager.OnCredentialsChanged();
            // The device manager takes the new credentials before the flow restarts, so the
            // restarted flow sees them.
            transactionFlow.RestartTransactionFlow();
        }

        public void invokeUpdate()
        {
            if (InvokeRequired)
            {
                // Invoke waits for the UI thread, unlike the BeginInvoke calls elsewhere, so the
                // title is set before this returns.
                Invoke(new MethodInvoker(invokeUpdate));
                return;
            }

            Text = GatewayInfo.gatewayTitle + " Swipe - " + TerminalInfo.username;
            // NotifyIcon.Text throws when it is longer than 63 characters, so the title is cut to
            // fit.
            notifyIconGatewaySwipe.Text = Text.Length > 63 ? Text.Substring(0, 63) : Text;
            updateProtectedModeDisplay();
            Refresh();
        }

        public void updateProtectedModeDisplay()
        {
            labelProtected.Visible = GatewayInfo.IsProtectedByMerchantDefender;
            deviceManager.setDoesRequireEncryptedDevice(GatewayInfo.IsProtectedByMerchantDefender);
        }

        public void QueueSessionCheck()
        {
            if (IsHandleCreated)
            {
                // This runs later on the UI thread. A check queued before the window has a handle
                // is dropped.
                BeginInvoke(new MethodInvoker(CheckSession));
            }
        }

        //  The session ends only between sales: never over a dialog, typing or a card in use
        public static bool IsSessionCheckDue(DateTime nowUtc, SessionActivity activity)
        {
            return SignInSession.HasEnded(nowUtc) && activity == SessionActivity.None;
        }

        private void CheckSession()
        {
            SessionActivity now = activity;
            // A reader transaction is not kept in activity, so it is added here and the session
            // holds while the card is in use.
            if (chipDnaFlow.IsInTransaction)
            {
                now |= SessionActivity.ReaderTransaction;
            }

            // The timer fires every minute. While a re-authentication window is already open, no
            // second one is started.
            if (!authPopUp && IsSessionCheckDue(DateTime.UtcNow, now))
            {
                Authenticate.RequireSignIn(this, "Your session has ended. Please sign in again.");
            }
        }

        public static string GetOSVersion()
        {
            return Environment.OSVersion.ToString();
        }

        public void setFocus()
        {
            // In the tray the window is hidden, and activating it would not bring it back, so this
            // does nothing then.
            if (IsHandleCreated && Visible)
            {
                Activate();
            }
        }

        public void changeLCDText(string text)
        {
            if (InvokeRequired)
            {
                // This does not wait: the text is set later, when the UI thread is free.
                BeginInvoke(new MethodInvoker(() => changeLCDText(text)));
                return;
            }
            labelLCD.Text = text;
        }

        private void buttonSettings_Click(object sender, EventArgs e)
        {
            using (Options options = new Options(deviceManager.CurrentSdkVersion == SdkVersion.ChipDna, deviceManager.GetLastConnectedChipDnaDeviceType()))
            {
                ShowModal(options);
            }
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            using (AboutBox about = new AboutBox())
            {
                ShowModal(about);
            }
        }

        private DialogResult ShowModal(Form dialog)
        {
            // While the dialog is open the session check holds. The finally clears the flag even
            // if ShowDialog throws, and the other flags are kept.
            activity |= SessionActivity.Dialog;
            try
            {
                return dialog.ShowDialog(this);
            }
            finally
            {
                activity &= ~SessionActivity.Dialog;
            }
        }

        public void minimizeTerminal()
        {
            // While a gateway post is under way the window stays open, and Minimize does nothing.
            if (!canTerminalMinimize)
            {
                return;
            }
            Device.MinimizeTerminal = true;
            notifyIconGatewaySwipe.Visible = true;
            Hide();
        }

        private void RestoreFromTray()
        {
            notifyIconGatewaySwipe.Visible = false;
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        //
        // Devices and the transaction flow
        // --------------------------------
        //

        private void deviceManager_DeviceSdkChanged(object sender, DeviceSdkChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                // The SDK change may be reported from another thread; the flows and controls are
                // changed only on the UI thread.
                BeginInvoke(new MethodInvoker(() => deviceManager_DeviceSdkChanged(sender, e)));
                return;
            }

            if (e.NewSdkVersion == SdkVersion.ChipDna)
            {
                // This is null when the current device is not a ChipDnaOmniDevice.
                chipDnaFlow.Device = deviceManager.GetCurrentDevice() as ChipDnaOmniDevice;
                transactionFlow = chipDnaFlow;
                Options.ResetTransactionTypeForEmvDevices();
                Options.ResetOptionSettingsForChipDNADevices();
            }
            else
            {
                transactionFlow = legacyFlow;
            }
            // The flow now chosen restarts, so a sale begun under the other SDK is not carried
            // over.
            transactionFlow.RestartTransactionFlow();
        }

        private void checkBoxKeyIn_CheckedChanged(object sender, EventArgs e)
        {
            deviceManager.switchCollectionMode(checkBoxKeyIn.Checked ? DeviceManager.CollectionMode.KeyIn : DeviceManager.CollectionMode.Swipe);
            // The flow restarts so that it collects the card in the mode now chosen.
            transactionFlow.RestartTransactionFlow();
        }

        public void resetTerminal()
        {
            amountRequested = false;
            // Every flag is cleared, including Dialog and CardInSale, so the session check may run
            // again once a sale is over.
            activity = SessionActivity.None;
            clearCardDataTimer.Stop();
            SetAmountText("");
            deviceManager.resetDeviceStatus();
            deviceManager.clearDeviceBuffer();
            TransactionInfo.transAmount = null;
            TransactionInfo.signatureBuffer = null;
            TransactionInfo.OrderInformation = "";
            // A new dictionary, so one already handed out keeps its contents.
            TransactionInfo.OrderInformationDictionary = new Dictionary<string, string>();
            if (genericMessageDlgBox != null)
            {
                genericMessageDlgBox.Close();
                genericMessageDlgBox = null;
            }
            // Called last, so the display shows the current device status rather than the text of
            // the sale that ended.
            HandleDeviceStatusChanged();
        }

        public void askForAmount()
        {
            // Charge does nothing until this is set, and it is cleared again when Charge starts a
            // sale.
            amountRequested = true;
            changeLCDText("Enter Amount");
            RestoreFromTray();
        }

        private void Keypad_Click(object sender, EventArgs e)
        {
            // Only the digit and point buttons use this handler, so the first character is the key
            // itself.
            TypeAmount(((Button)sender).Text[0]);
        }

        private void Terminal_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsDigit(e.KeyChar) || e.KeyChar == '.')
            {
                // KeyPreview is on, so keys reach the form before the focused control.
                TypeAmount(e.KeyChar);
            }
            else if (e.KeyChar == '\b' && labelAmount.Text.Length > 0)
            {
                // This goes through SetAmountText, so emptying the field also clears the typing
                // flag.
                SetAmountText(labelAmount.Text.Substring(0, labelAmount.Text.Length - 1));
            }
            else if (e.KeyChar == '\r')
            {
                buttonCharge_Click(sender, e);
            }
        }

        private void TypeAmount(char key)
        {
            string amount = labelAmount.Text + key;
            // The whole new text is checked, so a key that would make it invalid, such as a third
            // decimal, is dropped.
            if (IsAmountText(amount))
            {
                SetAmountText(amount);
            }
        }

        //  Digits with at most one point and two decimals, e.g. "12.5"
        public static bool IsAmountText(string amount)
        {
            // Only the count of points and decimals is checked, not the digits themselves; callers
            // only append digits and points. "12.5": 4 characters, point at 2, 4 - 2 = 2, so it
            // passes; "12.345" gives 6 - 2 = 4 and fails. At most 11 characters in all, e.g.
            // "12345678.90". The empty string passes.
            int point = amount.IndexOf('.');
            return amount.Length <= 11
                && amount.Replace(".", "").Length >= amount.Length - 1
                && (point < 0 || amount.Length - point <= 3);
        }

        private void SetAmountText(string amount)
        {
            labelAmount.Text = amount;
            // While anything is typed in the field, the session does not end.
            if (amount.Length > 0)
            {
                activity |= SessionActivity.TypingAmount;
            }
            else
            {
                activity &= ~SessionActivity.TypingAmount;
            }
        }

        private void buttonCharge_Click(object sender, EventArgs e)
        {
            decimal amount;
            // The parse uses the invariant culture, so "." is the decimal point whatever the
            // locale. Text that does not parse, such as ".", is refused, and so is an amount of
            // zero, such as "0.00".
            if (!amountRequested || !decimal.TryParse(labelAmount.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                return;
            }

            // Cleared before the flow is told, so a second Enter or click does not start the sale
            // again.
            amountRequested = false;
            // The card already read must not be dropped while this sale goes ahead.
            clearCardDataTimer.Stop();
            // The sale flag holds the session check until resetTerminal clears it.
            activity = (activity & ~(SessionActivity.TypingAmount | SessionActivity.CardAwaitingAmount)) | SessionActivity.CardInSale;
            // Always two decimals, e.g. "12.5" becomes "12.50".
            TransactionInfo.transAmount = amount.ToString("0.00", CultureInfo.InvariantCulture);
            transactionFlow.NotifyAmountIsAvailable();
        }

        public bool askForOrderInfo()
        {
            using (OrderInfo orderInfo = new OrderInfo(deviceManager.CurrentSdkVersion) { Amount = TransactionInfo.transAmount ?? "" })
            {
                if (deviceManager.CurrentSdkVersion != SdkVersion.ChipDna)
                {
                    orderInfo.HideOrderInfoFieldsForLegacyDevices();
                }
                ShowModal(orderInfo);
                // Closing the form with its X button counts as a cancel.
                return !orderInfo.isformCloseX;
            }
        }

        public void StartClearCardDataTimer()
        {
            activity |= SessionActivity.CardAwaitingAmount;
            // Stop and then Start restarts the full two minutes on each new card.
            clearCardDataTimer.Stop();
            clearCardDataTimer.Start();
        }

        //  A card read with no amount typed in time is not kept
        private void clearCardDataTimer_Tick(object sender, EventArgs e)
        {
            clearCardDataTimer.Stop();
            // The timer runs once. The card is dropped only while the terminal still waits for an
            // amount.
            if (amountRequested)
            {
                transactionFlow.RestartTransactionFlow();
            }
        }

        public void ShowGenericDialogBoxMessage(string message)
        {
            // The dialog is made again once it has been closed. The cancel handler is attached
            // only when the dialog is made, so it never runs twice.
            if (genericMessageDlgBox == null || genericMessageDlgBox.IsDisposed)
            {
                genericMessageDlgBox = new GenericMessageDlgBox();
                genericMessageDlgBox.CancelButtonClickedEvent += () => transactionFlow.RestartTransactionFlow();
            }
            genericMessageDlgBox.SetLabelMessage(message);
            genericMessageDlgBox.Show(this);
        }

        public void HandleDeviceStatusChanged()
        {
            //  Key In is offered only where the attached device keys cards; unticking it goes back to Swipe
            checkBoxKeyIn.Enabled = deviceManager.DoesDeviceSupportKeyInCardNumber();
            if (!checkBoxKeyIn.Enabled)
            {
                // Unticking raises CheckedChanged, which switches the device back to Swipe and
                // restarts the flow.
                checkBoxKeyIn.Checked = false;
            }
            changeLCDText(Device.FormatString(StatusMessage(deviceManager.getDeviceStatus(), checkBoxKeyIn.Checked).ToString()));
        }

        //  What the display asks for: a card when a usable reader is there, else why not
        public static LCDTextMessage StatusMessage(DeviceManager.Status status, bool keyIn)
        {
            switch (status)
            {
                case DeviceManager.Status.Connected:
                    return keyIn ? LCDTextMessage.KeyInCard : LCDTextMessage.SwipeCard;
                case DeviceManager.Status.InvalidDevice:
                    return LCDTextMessage.InvalidDevice;
                case DeviceManager.Status.StartUp:
                    return LCDTextMessage.PleaseWait;
                default:
                    return LCDTextMessage.ReaderNotFound;
            }
        }

        public void HandleTransactionApprovedForSybeno()
        {
            changeLCDText("Approved");
            // The receipt takes the transaction id from the last_transaction_id setting.
            printReceipt(Options.ReadKey("last_transaction_id"));
            // This does nothing while canTerminalMinimize is false.
            minimizeTerminal();
        }

        public void HandleCardDataReceived()
        {
            changeLCDText("Card Read");
            RestoreFromTray();
        }

        //
        // Receipt
        // -------
        //

        public void printReceipt(string transactionId)
        {
            string printer = Options.ReadKey("default_printer");
            if (string.IsNullOrEmpty(printer))
            {
                // With no printer set, no receipt is printed.
                return;
            }

            try
            {
                using (PrintDocument receipt = new PrintDocument())
                {
                    receipt.PrinterSettings.PrinterName = printer;
                    // A setting that is not there gives null, and Convert.ToInt32(null) is 0, so
                    // one copy is printed. Text that is not a number throws here, and no receipt
                    // is printed.
                    receipt.PrinterSettings.Copies = (short)Math.Max(1, Convert.ToInt32(Options.ReadKey("number_of_receipts")));
                    // The text is built once, so every page and copy shows the same time.
                    string text = ReceiptText(transactionId);
                    receipt.PrintPage += (s, e) => e.Graphics.DrawString(text, new Font(FontFamily.GenericMonospace, 9F), Brushes.Black, e.MarginBounds.Location);
                    receipt.Print();
                }
            }
            catch (Exception e)
            {
                // A print failure is only logged; the sale is already done.
                Log.Write("printReceipt:\r\n" + e.ToString());
            }
        }

        public static string ReceiptText(string transactionId)
        {
            // The time is the local time, in the current culture's short date and time format.
            return GatewayInfo.gatewayTitle + "\r\n"
                + Options.ReadKey("nickname") + "\r\n"
                + DateTime.Now.ToString("g") + "\r\n\r\n"
                + Options.ReadKey("type_of_trans") + "\r\n"
                + "Amount: " + TransactionInfo.transAmount + "\r\n"
                + "Transaction ID: " + transactionId + "\r\n"
                + "Auth code: " + TransactionInfo.responseTokens["authcode"] + "\r\n"
                + TransactionInfo.responseTokens["responsetext"] + "\r\n";
        }
    }
}
