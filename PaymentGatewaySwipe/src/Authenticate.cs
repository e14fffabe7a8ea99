using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Xml;
using System.Web;
using System.Drawing;
using System.Drawing.Printing;
using System.Management;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace PaymentGatewaySwipe
{
     /// <summary>
     /// Sign-in window. It opens the terminal the first time and returns to the existing terminal
     /// on re-authentication.
     /// </summary>
     public class Authenticate : Form
    {
        public Terminal FormSwipe;       
        public string userName = "";
        private List<string> registryKeys;

        /// <summary>
        /// Built once, when the class is first used. A gateway_url read later from the profile
        /// changes GatewayInfo.gatewayUrl but not this address for the rest of the run.
        /// </summary>
        public static string queryUri = "https://" + GatewayInfo.gatewayUrl + "/api/query.php";        
        public static string digiCertRootG2Uri = "https://live.cardeasexml.com/pingdom";

        /// <summary>
        /// Set by ShowOverTerminal and used by OnAuthenticated, CancelButton_Click and FormClosing
        /// while authPopUp is true.
        /// </summary>
        public static Terminal existingTerminal = null;

        //  Title of a sign-in that cannot be put off; null for an ordinary re-authentication. Set before ShowDialog() is called.
        private string mandatoryReason;
        //  Set when the merchant exits a mandatory sign-in, so that a deliberate exit is allowed through.
        private bool exitRequested;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textUsername;
        private System.Windows.Forms.MaskedTextBox textPassword;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button button2;

        public Authenticate()
        {
            // By putting everything inside try .. catch, we can catch where the program is failing
            try
            {
                InitializeComponent();                
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                if (exc.InnerException != null)
                {
                    MessageBox.Show(exc.InnerException.Message);
                }
                Application.Exit(); 
            }
        }

        // This removes the application from display, and creates the form Terminal
        private void createTerminal()
        {
            try
            {
                FormSwipe = new Terminal();

                FormSwipe.setFocus();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Failed to create Terminal", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Log.Write("createTerminal:\r\n" + e.ToString());
            }
        }
		
        //Re-authenticate (without logging the user out - keeping same instance of terminal)
        public static bool Reauthenticate(Terminal terminal)
        {
            return ShowOverTerminal(terminal, null);
        }

        /// <summary>
        /// Shows the sign-in window over the terminal, with the reason as its title, and keeps it there until
        /// the merchant has signed in. If the merchant chooses Exit instead, the application is exited and
        /// false is returned.
        /// </summary>
        public static bool RequireSignIn(Terminal terminal, string reason)
        {
            if (!ShowOverTerminal(terminal, reason))
            {
                terminal.ExitApplication();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens this window modally over the terminal. Returns true only when OnAuthenticated
        /// marked the sign-in as done.
        /// </summary>
        private static bool ShowOverTerminal(Terminal terminal, string mandatoryReason)
        {
            Terminal.authPopUp = true;
            existingTerminal = terminal;
            terminal.authPopUpSuccess = false;

            bool success;

            try
            {
                using (Authenticate authenticate = new Authenticate())
                {
                    authenticate.mandatoryReason = mandatoryReason;
                    authenticate.ShowDialog();

                    // Read before the using block disposes the window. It is true only when
                    // OnAuthenticated took the existing-terminal branch.
                    success = authenticate.signedIn;
                }
            }
            finally
            {
                // Reset even if the dialog throws. Otherwise a later first-time sign-in would take
                // the existing-terminal branch.
                Terminal.authPopUp = false;
            }

            if (success)
            {
                // Device set-up is redone only when the terminal reports that the newly signed-in
                // key needs it. Otherwise the device stays as it is.
                if (terminal.NeedsDeviceSetUpForSignedInKey(mandatoryReason != null))
                {
                    terminal.OnCredentialsChanged();
                }
                else
                {
                    Log.Write("Signed in with the key the devices are set up for; keeping the device");
                }
            }

            return success;
        }

        private bool IsMandatory
        {
            get { return mandatoryReason != null; }
        }

        //  Successful sign-in via Authenticate
        private bool signedIn = false;

        private void OK_Click(object sender, EventArgs e)
        {
            string username = textUsername.Text;
            //  Taking the password also clears it from the box
            string pass = PasswordInput.Take(textPassword);

            string errorMessage = null;
            string messageTitle = "Sign In Failed";
            string securityKey = null;

            List<MerchantDefinedField> merchantDefFields = new List<MerchantDefinedField>();

            // Show an hourglass whilst we register
            Cursor = Cursors.WaitCursor;

            // Stops a second click while the request runs. The finally block turns it back on even
            // if SignIn or FetchProfile throws.
            OK.Enabled = false;

            try
            {
                //  Registration proper
                securityKey = SignIn(username, pass, ref errorMessage, ref messageTitle);

                //  Job done - no point keeping it for the rest of the session
                pass = null;

                //  A sign-in without the merchant's profile does not count
                if (securityKey != null && !FetchProfile(securityKey, merchantDefFields, ref errorMessage, ref messageTitle))
                {
                    securityKey = null;
                }
            }
            finally
            {
                OK.Enabled = true;
                Cursor = Cursors.Default;
            }

            if (securityKey != null)
            {
                OnAuthenticated(username, securityKey, merchantDefFields);
            }
            else
            {
                if (errorMessage != null)
                {
                    MessageBox.Show(this, errorMessage, messageTitle);
                }

                textPassword.Focus();
            }

            // Runs after every OK click, whether the sign-in succeeded or not.
            GetDigiCertRootG2Certificate();
        }        

        //
        // Sign-in
        // -------
        //

        /// <summary>
        /// Signs in with a username and password, asking for an authenticator code when the gateway sends
        /// back a challenge. Returns the security key, or null - with errorMessage set when the gateway refused.
        /// </summary>
        string SignIn(string username, string password, ref string errorMessage, ref string messageTitle)
        {
            LoginResult result = GatewayLogin.Start(username, password);

            if (result.Status == LoginStatus.MfaRequired)
            {
                // A null result means the merchant cancelled. errorMessage stays null, so no
                // failure box is shown.
                result = PromptForCode(result.ChallengeToken);

                //  The merchant closed the code window without entering an accepted code
                if (result == null)
                {
                    return null;
                }
            }

            if (result.Status == LoginStatus.Ok)
            {
                return result.SecurityKey;
            }

            Log.Write("Login failed: status=" + result.Status + ", error=" + result.ErrorCode);

            errorMessage = DescribeFailure(result, ref messageTitle);
            return null;
        }

        //  Keeps asking for codes until the gateway stops rejecting them or the merchant cancels. A wrong code comes
        //  back as another challenge rather than as a failure, so it is retried here, and the merchant is told how
        //  many attempts are left.
        LoginResult PromptForCode(string challengeToken)
        {
            using (TotpCodeEntry entry = new TotpCodeEntry())
            {
                // Leaves only by cancel or by any status other than MfaFailed.
                while (true)
                {
                    if (entry.ShowDialog(this) != DialogResult.OK)
                    {
                        return null;
                    }

                    Cursor = Cursors.WaitCursor;

                    LoginResult result;

                    try
                    {
                        result = GatewayLogin.Verify(challengeToken, entry.Code);
                    }
                    finally
                    {
                        Cursor = Cursors.Default;
                    }

                    if (result.Status != LoginStatus.MfaFailed)
                    {
                        return result;
                    }

                    // Each rejected code comes back with a new challenge token. The next Verify
                    // has to use that token, not the first one.
                    challengeToken = result.ChallengeToken;

                    const string reusedCodeMessage = "That code has already been used. Wait for a new code. Attempts remaining: {0}.";
                    const string rejectedCodeMessage = "That code was not accepted. Attempts remaining: {0}.";

                    entry.ShowError(String.Format(
                        result.IsReusedCode
                            ? reusedCodeMessage
                            : rejectedCodeMessage,
                        result.AttemptsRemaining.HasValue
                            ? result.AttemptsRemaining.Value.ToString()
                            : "unknown"));
                }
            }
        }

        //  Only a few failures deserve their own words; the detail stays in the log for whoever is diagnosing.
        static string DescribeFailure(LoginResult result, ref string messageTitle)
        {
            // Returns the text for the box and sets messageTitle only for network errors.
            switch (result.Status)
            {
                case LoginStatus.InvalidCredentials:
                    return "The username or password is incorrect.";

                case LoginStatus.PasswordExpired:
                    return "Your password has expired. Please change it in the merchant control panel, then try again.";

                case LoginStatus.LockedOut:
                    if (result.RetryAfterSeconds != null)
                    {
                        // A missing or zero wait falls back to the general lockout message.
                        if (result.RetryAfterSeconds.Value > 0)
                        {
                            return DialogBoxMessages.FormatLockedOutMessage(result.RetryAfterSeconds.Value);
                        }
                    }

                    return "Too many failed sign-in attempts. Please wait and try again later.";

                case LoginStatus.ChallengeExpired:
                    return "The verification step took too long or was already used. Please sign in again.";

                case LoginStatus.EnrollmentRequired:
                    return "Two-factor authentication must be set up for this account before signing in to SwIPe. Please set it up in the merchant control panel, then try again.";

                case LoginStatus.InvalidRequest:
                    return "The gateway could not process the sign-in request. If you continue to receive this message, please contact customer service.";

                case LoginStatus.NetworkError:
                    // The only failure that changes the title; all others keep "Sign In Failed".
                    messageTitle = "Connection Error";
                    return "Please check your internet connection or network settings and try again.If you continue to receive this message, please contact your IT Administrator.";

                default:   // unrecognised status
                    return "The gateway returned an unexpected response. If you continue to receive this message, please contact customer service.";
            }
        }

        //  After sign-in the merchant's profile - the merchant defined fields and the gateway details - is fetched
        //  with the new key; without it the sign-in does not count.
        bool FetchProfile(string securityKey, List<MerchantDefinedField> merchantDefFields, ref string errorMessage, ref string messageTitle)
        {
            // The key is URL-encoded because it travels in a form body.
            string formParameters = "security_key=" + HttpUtility.UrlEncode(securityKey);
            formParameters += "&report_type=profile";
            formParameters += "&mdf_detail=true";

            GatewayHttpResponse response = GatewayPost.PostDataForResponse(queryUri, formParameters);

            // Null means the response can be parsed. It may also set the title.
            string failureReason = ProfileFetchFailure.Describe(response, ref messageTitle);

            if (failureReason != null)
            {
                //  Log the status the gateway answered with, when it answered at all
                if (response.Reached)
                {
                    Log.Write("Profile fetch after login failed: HTTP " + ((int)response.StatusCode).ToString());
                }

                errorMessage = failureReason;
                return false;
            }

            string xml = response.Body;

            string errorResponse = "";

            bool parsedOK = parseXmlResponse(xml, ref merchantDefFields, ref errorResponse);

            if (!parsedOK)
            {
                Log.Write("Profile fetch after login failed: " + errorResponse);
                errorMessage = errorResponse;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the security key, remembers the username and the merchant defined fields, and then either
        /// opens the terminal or returns to the one that is already open.
        /// </summary>
        void OnAuthenticated(string username, string securityKey, List<MerchantDefinedField> merchantDefFields)
        {
            // The key is stored and the session started before any terminal is shown or refreshed.
            CredentialStore.Store(securityKey);
            SignInSession.Start(DateTime.UtcNow);

            //  Only write the username when it has changed
            if (userName != username)
            {
                Options.WriteKey("user_name", username);
            }

            TerminalInfo.username = username;
            TerminalInfo.merchantDefinedFields = merchantDefFields;

            // authPopUp is true only while ShowOverTerminal has the window open. False means the
            // first sign-in, so a new terminal is created. The window is hidden rather than
            // closed, so FormClosing does not run here.
            if (!Terminal.authPopUp)
            {
                Hide();

                //Create terminal form
                createTerminal();

                //Refresh and show form
                FormSwipe.hasAuthenticated = true;
                FormSwipe.Show();
                FormSwipe.invokeUpdate();
            }
            else
            {
                //Update display to reflect any changes in user authentication
                existingTerminal.updateProtectedModeDisplay();

                //Refresh and show form use existing terminal
                signedIn = true;
                existingTerminal.authPopUpSuccess = true;
                existingTerminal.Show();
                existingTerminal.invokeUpdate();
                DialogResult = DialogResult.OK;
            }
        }


        private void Authenticate_Load(object sender, EventArgs e)
        {
            //Mask password text
            textPassword.UseSystemPasswordChar = true;

            //Create registry keys list
            createRegistryKeysList();

            //Distinguish between first time app run, and subsequent runs of the application
            setDefaultPrinter();
            // Each key still empty opens Options in first-run mode. Declining it exits the
            // application.
            foreach (string pKey in registryKeys)
            {

                if (string.IsNullOrEmpty(Options.ReadKey(pKey)))
                {
                    //Instanciate new Options without loading Options.XML
                    Options mOptions = new Options(false, null);

                    //Ensure initial registry entries have '0' as their value
                    mOptions.firstTimeRegEntry = true;

                    DialogResult dialogResult = mOptions.ShowDialog();

                    mOptions.firstTimeRegEntry = false;
                    mOptions.Dispose();

                    if (dialogResult != DialogResult.OK)
                    {
                        Application.Exit();
                        // Stops the rest of Load from running while the application exits.
                        return;
                    }
                }
            }

            //Display last username
            userName = textUsername.Text = Options.ReadKey("user_name");

            // Done in Load because mandatoryReason is set after construction, just before
            // ShowDialog.
            if (IsMandatory)
            {
                Text = mandatoryReason;
                WidenToFitTitle();

                //  "Cancel" would lead the merchant to believe they could decline the sign-in and carry on
                button2.Text = "Exit";
                // With DialogResult None, the button no longer closes the dialog on its own.
                // CancelButton_Click sets exitRequested before closing. With CancelButton cleared,
                // Esc does nothing.
                button2.DialogResult = DialogResult.None;
                CancelButton = null;
            }
        }

        /// <summary>
        /// The mandatory title can be wider than the caption bar of this window. The window is only ever made
        /// wider, by the amount the title needs; the controls are shifted by half of that so they stay centred,
        /// and the window is centred on the screen again.
        /// </summary>
        private void WidenToFitTitle()
        {
            // Close button, plus the minimise and maximise pair when either is shown, each at
            // least 46 px. Here MaximizeBox is false and MinimizeBox true, so 3 × 46 = 138 at the
            // default size.
            int captionButtons = (1 + (MinimizeBox || MaximizeBox ? 2 : 0)) * Math.Max(SystemInformation.CaptionButtonSize.Width, 46);

            // The measured width from WinApi wins when it is larger; null counts as 0.
            int wantedCaptionWidth = Math.Max(WinApi.CaptionButtonsWidth(Handle) ?? 0, captionButtons);

            // Example: borders 16 + icon 16 + title 300 + buttons 138 + 24 = 494. With Width 309
            // that gives extraWidth 185.
            int neededWidth = (Width - ClientSize.Width)
                              + SystemInformation.SmallIconSize.Width
                              + TextRenderer.MeasureText(Text, SystemFonts.CaptionFont).Width
                              + wantedCaptionWidth
                              + 24;   //  headroom before the title would start squeezing against the buttons

            int extraWidth = neededWidth - Width;

            if (extraWidth <= 0)
            {
                return;
            }

            Width += extraWidth;

            foreach (Control control in Controls)
            {
                // Integer half: 185 moves each control by 92.
                control.Left += extraWidth / 2;
            }

            CenterToScreen();
        }

        //  In the mandatory sign-in this button is Exit
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // ShowOverTerminal then returns false, and RequireSignIn exits the application.
            if (IsMandatory)
            {
                exitRequested = true;    //  FormClosing lets this one through
                Close();
                return;
            }

            // An ordinary re-authentication that is cancelled returns to the terminal and reports
            // no success.
            if (Terminal.authPopUp)
            {
                existingTerminal.authPopUpSuccess = false;
                existingTerminal.Show();
            }

            Close();
        }

        private delegate void SetInitCallback();

        private bool parseXmlResponse(string xml, ref List<MerchantDefinedField> merchantDefFields, ref string errorResponse)
        {

            //load XML
            XmlDocument doc = new XmlDocument();
            // No DTDs or external entities are fetched while loading.
            doc.XmlResolver = null;

            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException e)
            {
                Log.Write("parseXmlResponse: response was not valid XML\r\n" + e.Message);
                errorResponse = "The gateway returned an unexpected response. If you continue to receive this message, please contact customer service.";
                return false;
            }


            //get node details
            XmlNodeList nListisGateway = doc.GetElementsByTagName("is_gateway");
            XmlNodeList nListProtected = doc.GetElementsByTagName("protected");
            XmlNodeList nListErrorResponse = doc.GetElementsByTagName("error_response");
            XmlNodeList nListGateway = doc.GetElementsByTagName("gateway");
            // Matches "field" elements at any depth in the document.
            XmlNodeList nListMerchantDefinedFields = doc.GetElementsByTagName("field");

            //what is the result?
            if (nListErrorResponse.Count > 0)
            {
                //get the error details
                foreach (XmlNode Node in nListErrorResponse)
                {
                    errorResponse = errorResponse + Node.InnerText;
                }
                return false;
            }


            //process merchant defined fields
            if (nListMerchantDefinedFields.Count > 0)
            {

                //add all the merchant defined fields
                foreach (XmlNode Node in nListMerchantDefinedFields)
                {
                    //new defined field
                    MerchantDefinedField newMerchantDefinedField = new MerchantDefinedField();

                    //get the attributes (just one for this parent node)
                    foreach (XmlAttribute attribute in Node.Attributes)
                    {
                        string name = attribute.Name;

                        if (name == "id")
                            newMerchantDefinedField.ID = attribute.Value;

                    }

                    //now the node children
                    foreach (XmlNode childNode in Node.ChildNodes)
                    {
                        // Every value child adds an option. A repeated name or type keeps the last
                        // one.
                        if (childNode.Name == "value")
                            newMerchantDefinedField.Options.Add(childNode.InnerText);
                        else if (childNode.Name == "name")
                            newMerchantDefinedField.Name = childNode.InnerText;
                        else if (childNode.Name == "type")
                            newMerchantDefinedField.Type = childNode.InnerText;
                    }


                    //add the merchant defined field here, when the detail is fully loaded
                    if (newMerchantDefinedField.ID != null)
                        if (newMerchantDefinedField.Name != null)
                            if (newMerchantDefinedField.ID != null)
                                merchantDefFields.Add(newMerchantDefinedField);



                }
            }


            //if the gateway returned the gateway info node, process
            if (nListisGateway.Count == 1)
            {

                //init
                GatewayInfo.IsWhiteLabeled = false;

                XmlNode nodeIsGateway = nListisGateway.Item(0);

                //state false or true
                if (nodeIsGateway.InnerText == "true")
                    GatewayInfo.IsWhiteLabeled = true;
            }

            // Same rule as is_gateway: one node, and exact "true".
            if (nListProtected.Count == 1)
            {

                //init
                GatewayInfo.IsProtectedByMerchantDefender = false;

                XmlNode nodeProtected = nListProtected.Item(0);

                //state false or true
                if (nodeProtected.InnerText == "true")
                    GatewayInfo.IsProtectedByMerchantDefender = true;
            }

            if (nListGateway.Count == 1)
            {

                //get the gateway details
                XmlNode gatewayNode = nListGateway.Item(0);

                foreach (XmlNode newNode in gatewayNode.ChildNodes)
                {

                    //skip an empty url or title
                    if (newNode.Name == "gateway_url" || newNode.Name == "gateway_title")
                        if (newNode.InnerText == "")
                            continue;


                    //now the node children
                    switch (newNode.Name)
                    {
                        case "company":
                            GatewayInfo.gatewayCompany = newNode.InnerText;
                            break;
                        case "email":
                            GatewayInfo.gatewayEmail = newNode.InnerText;
                            break;
                        case "phone":
                            GatewayInfo.gatewayPhone = newNode.InnerText;
                            break;
                        case "url":
                            GatewayInfo.gatewayWebsite = newNode.InnerText;
                            break;
                        case "gateway_title":
                            GatewayInfo.gatewayTitle = newNode.InnerText;
                            break;
                        case "gateway_url":
                            string inputString = newNode.InnerText;

                            //split the comma to select the first value.
                            if (inputString.Contains(","))
                            {
                                string[] gatewayUrls = inputString.Split(',');
                                inputString = gatewayUrls[0].Trim();
                            }
                            GatewayInfo.gatewayUrl = inputString;
                            break;
                    }
                }
            }


            return true;
        }

        //When the window closes, clear the password and bring back the terminal
        private void Authenticate_FormClosing(object sender, FormClosingEventArgs e)
        {
            //  The only thing that stops a mandatory sign-in from being put off is a deliberate Exit; anything
            //  else - Alt+F4, or whatever the caption bar offers - fires the same event and has to be refused.
            if (IsMandatory && !signedIn && !exitRequested && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                return;
            }

            // Clear the password and the text box's own undo buffer, so that Ctrl+Z cannot bring the password back.
            PasswordInput.Clear(textPassword);

            if (Terminal.authPopUp)
            {
                existingTerminal.Show();
            }
            else
            {
                // Null when no terminal was created yet or createTerminal failed.
                if (FormSwipe != null)
                {
                    FormSwipe.notifyIconGatewaySwipe.Visible = false;
                }
            }
        }


        //Restores the window when another instance of the application asks the first one to show itself
        protected override void WndProc(ref Message message)
        {
            try
            {
                // Sent by a second instance asking this one to show itself.
                if (message.Msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
                {                   
                    if (Options.ReadKey("user_name") != null)
                    {
                        // Once signed in, this window is hidden, so the terminal is the one
                        // brought forward.
                        if (!this.Visible)
                        {
                            FormSwipe.WindowState = FormWindowState.Normal;
                            FormSwipe.Visible = true;
                            FormSwipe.Activate();

                            FormSwipe.notifyIconGatewaySwipe.Visible = false;
                        }
                        else
                        {
                            this.WindowState = FormWindowState.Normal;
                            this.Activate(); 
                        }
                    }
                }
            }
            catch
            {
            }

            base.WndProc(ref message);
        }

        //If a printer is installed, a default printer must be set in the options; otherwise forget it
        private void setDefaultPrinter()
        {
            // With no printers, a stored default is removed and Load does not ask for one.
            if (PrinterSettings.InstalledPrinters.Count > 0)
                registryKeys.Add("default_printer");
            else
                Options.DeleteKey("default_printer");
        }

        //Create keys list
        private void createRegistryKeysList()
        {
            registryKeys = new List<string>();

            registryKeys.Add("user_name");
            registryKeys.Add("nickname");
            registryKeys.Add("number_of_receipts");
            registryKeys.Add("type_of_trans");
            registryKeys.Add("check_ESign");
            registryKeys.Add("check_mdf");
            registryKeys.Add("check_order_info");
            registryKeys.Add("require_level_2_fields");
            registryKeys.Add("check_accept_emv");
        }

        // Contacts the card processor's host and warns when the request is refused
        private static void GetDigiCertRootG2Certificate()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(digiCertRootG2Uri);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Any non-success status is normally thrown by GetResponse as a ProtocolError
                    // and handled below. This check covers other non-OK replies.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        MessageBox.Show("Error installing DigiCert Global certificate. Please restart SwIPe.\r\nIf you continue to receive this message, please contact customer service.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (WebException e)
            {
                Log.Write("GetDigiCertRootG2Certificate:\r\n" + e.ToString());
                // Only a refusal by the host warns the merchant; other failures are only logged.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    MessageBox.Show("Error installing DigiCert Global certificate. Please restart SwIPe.\r\nIf you continue to receive this message, please contact customer service.", "SwIPe", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Authenticate));
            this.textUsername = new System.Windows.Forms.TextBox();
            this.textPassword = new System.Windows.Forms.MaskedTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.OK = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textUsername
            // 
            this.textUsername.Location = new System.Drawing.Point(78, 13);
            this.textUsername.Name = "textUsername";
            this.textUsername.Size = new System.Drawing.Size(203, 20);
            this.textUsername.TabIndex = 3;
            // 
            // textPassword
            // 
            this.textPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textPassword.ForeColor = System.Drawing.Color.Black;
            this.textPassword.Location = new System.Drawing.Point(78, 50);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = 'x';
            this.textPassword.Size = new System.Drawing.Size(203, 20);
            this.textPassword.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Username";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Password";
            // 
            // OK
            // 
            this.OK.Location = new System.Drawing.Point(150, 90);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(62, 23);
            this.OK.TabIndex = 1;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(221, 90);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(60, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // Authenticate
            // 
            this.AcceptButton = this.OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(293, 125);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.textUsername);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Authenticate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Payment Gateway Swipe Authentication";
            this.Load += new System.EventHandler(this.Authenticate_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Authenticate_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
