/*
 * Collects optional order details for a pending payment in a modal dialog and turns them into two
 * outputs: a string of "&key=value" pairs with URL-encoded values, and a dictionary of the same
 * keys with raw values. Both are stored on TransactionInfo. The Load handler reads Options to hide
 * panels, shrink the form, fill the country list and add one input per merchant-defined field
 * below the group box. The OK handler checks the tax amount first and builds the outputs only if
 * it passes. The dynamic inputs are found again at OK time by the "merchant_defined_field_" + ID
 * names given at load, so the two naming sites must stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Security.Principal;
using System.Linq;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Results leave the dialog through TransactionInfo, isformCloseX and DialogResult rather than
    /// through a return value.
    /// </summary>
    public class OrderInfo : Form
    {
        /// <summary>
        /// Checked in buttonOK_Click: for ChipDna the merchant-defined field values go only into
        /// the dictionary, and for any other version they are also appended to the string.
        /// </summary>
        private readonly SdkVersion currentSdkVersion;

        private IContainer components;

        private GroupBox groupBoxOrderInfo;

        private Button buttonCancel;

        private Button buttonOK;

        private Label labelEmail;

        private TextBox textBoxEmail;

        private TextBox textCustomerVaultID;

        private CheckBox addToCustomerVault;

        private Label labelCVID;

        private LinkLabel linkWhatAddCustomer;

        private LinkLabel linkWhatCVID;

        private Label labelTotalAmount;

        private Label labelAmountValue;

        private TableLayoutPanel tableLayoutPanelTotalAmount;

        private TableLayoutPanel tableLayoutPanelLevelTwoFields;

        private TextBox textBoxPONumber;

        private Label labelPONumber;

        private Label labelTaxAmount;

        private TextBox textBoxTaxAmount;

        private TableLayoutPanel tableLayoutPanelOrderInfo;

        private Label labelOrderDesc;

        private TextBox textBoxOrderDesc;

        private TextBox textBoxOrderId;

        private Label labelOrderId;

        private CheckBox checkBoxSendEmail;

        private FlowLayoutPanel flowLayoutPanelDialogButtons;

        private TableLayoutPanel tableLayoutPanelFullName;

        private Label labelFullName;

        private TextBox textBoxFullName;

        private Label labelAddress;

        private TextBox textBoxAddress;

        private Label labelCity;

        private TextBox textBoxCity;

        private Label labelState;

        private TextBox textBoxState;

        private Label labelPostalCode;

        private TextBox textBoxPostalCode;

        private Label labelCountry;

        private ComboBox comboBoxCountry;

        /// <summary>
        /// Must be set before the form is shown, because the Load handler calls Amount.ToString()
        /// and a null value would throw there.
        /// </summary>
        public string Amount { get; set; }

        /// <summary>
        /// Starts true and is set false only after OK passes validation and the outputs are stored,
        /// so the title-bar X and Cancel both leave it true.
        /// </summary>
        public bool isformCloseX = true;

        /// <summary>
        /// Vertical step for each merchant-defined field row. Each field moves the next row down by
        /// this much and makes the form this much taller, so three fields add 90 pixels.
        /// </summary>
        private int heightOfEachField = 30;

        /// <summary>
        /// Shown by validateTaxAmount on every rejection. The example format matches the rule
        /// enforced there: no commas and exactly two decimals.
        /// </summary>
        public string invalidTaxErrorMsg = "Enter a valid tax amount excluding commas. (ex: 1000.00)";

        /// <summary>
        /// InitializeComponent builds the fixed controls. Layout changes that depend on Options
        /// wait for the Load event.
        /// </summary>
        public OrderInfo(SdkVersion sdkVersion)
        {
            InitializeComponent();
            currentSdkVersion = sdkVersion;
        }
        /// <summary>
        /// Step order matters. toggleVisibilityOfTaxAndPONumber shrinks the group box before the
        /// hidden-order-info branch subtracts the box's height from the form. The merchant fields
        /// are then placed from the box's final bottom edge.
        /// </summary>
        private void OrderInfo_Load(object sender, EventArgs e)
        {
            toggleVisibilityOfTaxAndPONumber();

            // For an AddCustomer transaction the vault box is forced on and locked. Setting it
            // raises addToCustomerVault_CheckStateChanged, which shows the vault ID row.
            // buttonOK_Click then leaves out customer_vault=add_customer for this type.
            if (Options.GetTypeOfTransaction() == TransactionType.AddCustomer)
            {
                addToCustomerVault.Checked = true;
                addToCustomerVault.Enabled = false;
            }

            // Enum.Parse needs the stored text to name a CheckState member. Any other text throws
            // instead of falling back to a default.
            if ((CheckState)Enum.Parse(typeof(CheckState), Options.ReadKey("check_order_info")) == CheckState.Checked)
            {
                this.groupBoxOrderInfo.Visible = true;
            }
            else
            {
                // Zeroing the height after shrinking the form makes startingPointForFields equal
                // the box's top. With the designer's Y of 42, the first merchant field lands at 42
                // + 30 = 72.
                this.groupBoxOrderInfo.Visible = false;
                this.Height -= this.groupBoxOrderInfo.Height;
                this.groupBoxOrderInfo.Height = 0;
            }
            this.labelAmountValue.Text = Amount.ToString();
            // The designer leaves the send box checked. It is reset here until
            // textBoxEmail_TextChanged sees an address.
            this.checkBoxSendEmail.Enabled = false;
            this.checkBoxSendEmail.Checked = false;

            // Populate and preselect Customer's Country
            PopulateCountryComboBox();

            // Each dynamic input gets the tab index one above the running counter. Starting from
            // linkWhatCVID's 15, two fields get 17 and 18, then OK gets 19 and Cancel 20.
            int initTabIndex           = linkWhatCVID.TabIndex;
            int startingPointForFields = this.groupBoxOrderInfo.Location.Y + this.groupBoxOrderInfo.Height;
            // For each field, a label is added at x = 28, and the input sits 4 pixels to the right
            // of the label's width on the same row.
            if ((CheckState)Enum.Parse(typeof(CheckState), Options.ReadKey("check_mdf")) == CheckState.Checked)
            {
                foreach (MerchantDefinedField merchantField in TerminalInfo.merchantDefinedFields)
                {
                    initTabIndex++;
                    startingPointForFields = startingPointForFields + heightOfEachField;
                    this.Height            = this.Height + heightOfEachField;

                    Label mdfLabel = new Label();
                    mdfLabel.Text          = merchantField.Name;
                    mdfLabel.Location      = new Point(28, startingPointForFields);
                    this.Controls.Add(mdfLabel);

                    // The type is compared in lower case. "text" gives a TextBox, "checkbox" gives
                    // a CheckBox, and any other value gives a drop-down filled from the field's
                    // Options.
                    if (merchantField.Type.ToLower() == "text")
                    {
                        TextBox newTextboxInput = new TextBox();
                        // buttonOK_Click rebuilds this exact name to look the control up, so the
                        // prefix and ID format must match there.
                        newTextboxInput.Name = "merchant_defined_field_" + merchantField.ID;
                        newTextboxInput.Location = new Point(32 + mdfLabel.Width, startingPointForFields);
                        newTextboxInput.TabIndex = initTabIndex + 1;
                        this.Controls.Add(newTextboxInput);
                    }
                    else if (merchantField.Type.ToLower() == "checkbox")
                    {
                        CheckBox newCheckboxInput = new CheckBox();
                        newCheckboxInput.Name = "merchant_defined_field_" + merchantField.ID;
                        newCheckboxInput.Location = new Point(32 + mdfLabel.Width, startingPointForFields);
                        newCheckboxInput.TabIndex = initTabIndex + 1;
                        this.Controls.Add(newCheckboxInput);
                    }
                    else
                    {
                        ComboBox newDropdownInput = new ComboBox();
                        // DropDownList blocks typing, so Text is either one of the listed options
                        // or empty.
                        newDropdownInput.DropDownStyle = ComboBoxStyle.DropDownList;

                        newDropdownInput.Name = "merchant_defined_field_" + merchantField.ID;
                        newDropdownInput.Location = new Point(32 + mdfLabel.Width, startingPointForFields);
                        newDropdownInput.TabIndex = initTabIndex + 1;
                        for (int i = 0; i < merchantField.Options.Count; i++)
                        {
                            newDropdownInput.Items.Add(merchantField.Options[i]);
                        }
                        // With no options nothing is selected, Text stays empty, and OK leaves the
                        // field out.
                        if (newDropdownInput.Items.Count > 0)
                        {
                            newDropdownInput.SelectedIndex = 0; //set first selection as default
                        }
                        this.Controls.Add(newDropdownInput);
                    }
                }
                initTabIndex++;

                buttonOK.TabIndex = initTabIndex + 1;
                initTabIndex++;
                buttonCancel.TabIndex = initTabIndex + 1;
            }
        }

        /// <summary>
        /// A failed tax check returns without touching DialogResult, so the dialog stays open for
        /// correction. On success every value is added to the string and the dictionary in the same
        /// step. Dictionary.Add needs each key to appear once per click.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (validateTaxAmount())
            {
                string orderInformation = "";
                Dictionary<string, string> orderInformationDictionary = new Dictionary<string, string>();
                // Every standard field, including name, tax and PO number, is collected only under
                // this option. Without it, only merchant-defined fields can be sent.
                if ((CheckState)Enum.Parse(typeof(CheckState), Options.ReadKey("check_order_info")) == CheckState.Checked)
                {
                    if (!string.IsNullOrWhiteSpace(textBoxOrderId.Text))
                    {
                        orderInformation += "&order_id=" + System.Web.HttpUtility.UrlEncode(textBoxOrderId.Text);
                        orderInformationDictionary.Add("order_id", textBoxOrderId.Text);
                    }

                    if (!string.IsNullOrWhiteSpace(textBoxOrderDesc.Text))
                    {
                        orderInformation += "&order_description=" + System.Web.HttpUtility.UrlEncode(textBoxOrderDesc.Text);
                        orderInformationDictionary.Add("order_description", textBoxOrderDesc.Text);
                    }

                    if (!string.IsNullOrWhiteSpace(textBoxAddress.Text))
                    {
                        orderInformation += "&address1=" + System.Web.HttpUtility.UrlEncode(textBoxAddress.Text);
                        orderInformationDictionary.Add("address1", textBoxAddress.Text);
                    }

                    if (!string.IsNullOrWhiteSpace(textBoxCity.Text))
                    {
                        orderInformation += "&city=" + System.Web.HttpUtility.UrlEncode(textBoxCity.Text);
                        orderInformationDictionary.Add("city", textBoxCity.Text);
                    }

                    if (!string.IsNullOrWhiteSpace(textBoxState.Text))
                    {
                        orderInformation += "&state=" + System.Web.HttpUtility.UrlEncode(textBoxState.Text);
                        orderInformationDictionary.Add("state", textBoxState.Text);
                    }

                    if (!string.IsNullOrWhiteSpace(textBoxPostalCode.Text))
                    {
                        orderInformation += "&zip=" + System.Web.HttpUtility.UrlEncode(textBoxPostalCode.Text);
                        orderInformationDictionary.Add("zip", textBoxPostalCode.Text);
                    }

                    // The two-letter region code is sent, not the displayed English name. The cast
                    // depends on the KeyValuePair list bound in PopulateCountryComboBox.
                    string selectedCountry = ((KeyValuePair<string, string>)comboBoxCountry.SelectedItem).Key;
                    if (!string.IsNullOrWhiteSpace(selectedCountry))
                    {
                        orderInformation += "&country=" + System.Web.HttpUtility.UrlEncode(selectedCountry);
                        orderInformationDictionary.Add("country", selectedCountry);
                    }

                    // A receipt request needs both the checkbox and an address. The address itself
                    // is sent whenever the box is non-empty, even with the receipt unchecked.
                    if (checkBoxSendEmail.Checked && textBoxEmail.Text != "")
                    {
                        orderInformation += "&customer_receipt=true";
                        orderInformationDictionary.Add("customer_receipt", "true");
                    }

                    if (textBoxEmail.Text != "")
                    {
                        orderInformation += "&email=" + System.Web.HttpUtility.UrlEncode(textBoxEmail.Text);
                        orderInformationDictionary.Add("email", textBoxEmail.Text);
                    }

                    // The vault ID is sent only while adding to the vault. An empty ID omits the
                    // parameter.
                    if (addToCustomerVault.Checked)
                    {
                        if (Options.GetTypeOfTransaction() != TransactionType.AddCustomer)
                        {
                            orderInformation += "&customer_vault=add_customer";
                            orderInformationDictionary.Add("customer_vault", "add_customer");
                        }
                        if (textCustomerVaultID.Text != "")
                        {
                            orderInformation += "&customer_vault_id=" +
                                                System.Web.HttpUtility.UrlEncode(textCustomerVaultID.Text);
                            orderInformationDictionary.Add("customer_vault_id", textCustomerVaultID.Text);
                        }
                    }

                // The name is split at its last space. "Mary Ann Smith" gives firstname "Mary Ann"
                // and lastname "Smith". "Cher" gives firstname "Cher" and an empty lastname, which
                // is still sent.
                if (!string.IsNullOrWhiteSpace(textBoxFullName.Text))
                    {
                        string fullName = textBoxFullName.Text;
                        string lastName = String.Empty;
                        string firstName = String.Empty;
                        if (fullName.Contains(' '))
                        {
                            lastName = fullName.Substring(fullName.LastIndexOf(' ') + 1);
                            firstName = fullName.Substring(0, fullName.LastIndexOf(' '));
                        }
                        else
                        {
                            firstName = fullName;
                        }

                        orderInformation += "&firstname=" + System.Web.HttpUtility.UrlEncode(firstName);
                        orderInformation += "&lastname=" + System.Web.HttpUtility.UrlEncode(lastName);

                        orderInformationDictionary.Add("firstname", firstName);
                        orderInformationDictionary.Add("lastname", lastName);
                    }

                    // The tax text is sent as typed, after validateTaxAmount has accepted a form
                    // such as "12.50". It is empty when the level-two panel is hidden.
                    if (!string.IsNullOrWhiteSpace(textBoxTaxAmount.Text))
                    {
                        orderInformation += "&tax=" + System.Web.HttpUtility.UrlEncode(textBoxTaxAmount.Text);
                        orderInformationDictionary.Add("tax", textBoxTaxAmount.Text);
                    }

                    if (!string.IsNullOrWhiteSpace(textBoxPONumber.Text))
                    {
                        orderInformation += "&po_number=" + System.Web.HttpUtility.UrlEncode(textBoxPONumber.Text);
                        orderInformationDictionary.Add("po_number", textBoxPONumber.Text);
                    }

                }

                // Controls.Find searches child containers, and [0] assumes Load created a control
                // under the same option and field list. A missing control throws here.
                if ((CheckState)Enum.Parse(typeof(CheckState), Options.ReadKey("check_mdf")) == CheckState.Checked)
                {
                    string merchantFieldParameters = "";
                    for (int i = 0; i < TerminalInfo.merchantDefinedFields.Count(); i++)
                    {
                        string merchantFieldName = "merchant_defined_field_" + TerminalInfo.merchantDefinedFields[i].ID;
                        Control newControl = this.Controls.Find(merchantFieldName, true)[0];
                        // Checkbox fields are always sent as "on" or "off". Drop-downs are sent
                        // only when their text is non-blank. Text boxes are sent even when empty.
                        if (newControl is CheckBox)
                        {
                            string newValue = "off";
                            if (((CheckBox)newControl).Checked)
                                newValue = "on";
                            merchantFieldParameters += "&" + merchantFieldName + "=" + newValue;
                            orderInformationDictionary.Add(merchantFieldName, newValue);
                        }
                        else if (newControl is ComboBox)
                        {
                            if (newControl.Text.Trim() != "")
                            {
                                merchantFieldParameters += "&" + merchantFieldName + "=" + System.Web.HttpUtility.UrlEncode(newControl.Text);
                                orderInformationDictionary.Add(merchantFieldName, newControl.Text);
                            }
                        }
                        else
                        {
                            merchantFieldParameters += "&" + merchantFieldName + "=" + System.Web.HttpUtility.UrlEncode(newControl.Text);
                            orderInformationDictionary.Add(merchantFieldName, newControl.Text);
                        }
                    }

                    // The dictionary already holds the merchant values, so ChipDna still receives
                    // them through that route.
                    if (currentSdkVersion != SdkVersion.ChipDna)
                    {
                        orderInformation += merchantFieldParameters;
                    }
                }
                // The outputs are stored before DialogResult is set. Setting DialogResult on a
                // modal form closes it, so the caller reads complete data.
                this.isformCloseX = false;
                TransactionInfo.OrderInformation = orderInformation;
                TransactionInfo.OrderInformationDictionary = orderInformationDictionary;
                // Set only after a passed check, so a failed one leaves the dialog open.
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Closes without writing TransactionInfo and leaves isformCloseX true.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void OrderInfo_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Any non-empty address re-enables and re-checks the send box, even if the user unchecked
        /// it earlier. Clearing the address disables and unchecks it.
        /// </summary>
        private void textBoxEmail_TextChanged(object sender, EventArgs e)
        {
            if (this.textBoxEmail.Text == "")
            {
                checkBoxSendEmail.Enabled = false;
                checkBoxSendEmail.Checked = false;
                return;
            }

            checkBoxSendEmail.Enabled = true;
            checkBoxSendEmail.Checked = true;
        }

        /// <summary>
        /// The vault ID box, its label and its help link appear and disappear together with the
        /// checkbox.
        /// </summary>
        private void addToCustomerVault_CheckStateChanged(object sender, EventArgs e)
        {
            if (this.addToCustomerVault.Checked)
            {
                this.textCustomerVaultID.Visible = true;
                this.labelCVID.Visible = true;
                this.linkWhatCVID.Visible = true;
            }
            else
            {
                this.textCustomerVaultID.Visible = false;
                this.labelCVID.Visible = false;
                this.linkWhatCVID.Visible = false;
            }
        }

        /// <summary>
        /// Shows help text only and changes no state.
        /// </summary>
        private void linkWhatAddCustomer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MessageBox.Show("The SWIPE allows you to store your customer's payment information in our system for "
                            +
                            "processing future transactions. This allows you to securely keep your customer's sensitive "
                            +
                            "payment information on-file without increasing your liability by having to store it yourself. If " +
                            "you plan on charging this client in the future, you may want to add them to the SWIPE.",
                "Vault Help", MessageBoxButtons.OK);
        }

        private void linkWhatCVID_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MessageBox.Show(
                "You can optionally provide a unique SWIPE ID to assign to your customer. If you do not provide one, "
                + "the Payment Gateway will automatically generate a unique SWIPE ID for future use.",
                "Vault Help", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "true" or "false", ignoring case and surrounding spaces.
        /// When the setting is false, the tax and PO panel (56 pixels tall) is hidden and the group
        /// box shrinks by that height. The hidden tax box stays empty, so validation passes.
        /// </summary>
        private void toggleVisibilityOfTaxAndPONumber()
        {
            if (!Convert.ToBoolean(Options.ReadKey("require_level_2_fields")))
            {
                this.tableLayoutPanelLevelTwoFields.Visible = false;
                this.groupBoxOrderInfo.Height -= this.tableLayoutPanelLevelTwoFields.Height;
            }
        }

        /// <summary>
        /// Empty text passes. Otherwise the text must parse as en-US currency, contain no comma, be
        /// at least zero, and have a dot with digits before it and exactly two characters after it.
        /// "10.00" passes. "10", ".50", "10.5" and "1,000.00" fail. "$5.25" passes because
        /// NumberStyles.Currency allows the symbol.
        /// </summary>
        private bool validateTaxAmount()
        {
            float result     = 0;
            bool  successful = false;
            string taxAmountToBeValidated = this.textBoxTaxAmount.Text;
            if (string.IsNullOrEmpty(taxAmountToBeValidated))
            {
                successful = true;
            }
            else
            {
                successful =
                    float.TryParse(taxAmountToBeValidated, NumberStyles.Currency,
                        CultureInfo.GetCultureInfo("en-US"), out result);
                // A comma fails even though the en-US parse would accept it as a thousands
                // separator.
                if (taxAmountToBeValidated.Contains(","))
                {
                    successful = false;
                }

                if (successful)
                {
                    successful = false;
                    if (result >= 0 && taxAmountToBeValidated.Contains("."))
                    {
                        string[] amountParts = taxAmountToBeValidated.Split('.');
                        if (amountParts[0].Length > 0 && amountParts[1].Length == 2)
                        {
                            successful = true;
                        }
                    }
                }
            }

            // The designer sets HideSelection to false on the tax box, which keeps this selection
            // visible while the message box has focus.
            if (!successful)
            {
                this.textBoxTaxAmount.Select(0, this.textBoxTaxAmount.Text.Length);
                this.textBoxTaxAmount.Focus();
                MessageBox.Show(invalidTaxErrorMsg);
            }

            return successful;
        }

        /// <summary>
        /// Hide the order info form fields that are not supported by legacy MSR device
        /// </summary>
        public void HideOrderInfoFieldsForLegacyDevices()
        {
            // Hides the full-name row and shrinks the group box by its 26-pixel height. The hidden
            // name box stays empty, so OK sends no names. Calling this before the form loads lets
            // the Load handler's height arithmetic use the reduced box.
            List<Control> unusedControls = new List<Control>() {
                tableLayoutPanelFullName
            };

            foreach(Control unusedControl in unusedControls)
            {
                unusedControl.Visible = false;
                groupBoxOrderInfo.Height -= unusedControl.Height;
            }
        }

        /// <summary>
        /// Many specific cultures share a region, so each (ISO code, English name) pair is added
        /// once before sorting by English name.
        /// </summary>
        private void PopulateCountryComboBox()
        {
            // Generate list of countries from the specific cultures
            var allCountries = new List<KeyValuePair<string, string>>();
            CultureInfo[] cultureInfo = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

            foreach (CultureInfo info in cultureInfo)
            {
                RegionInfo region = new RegionInfo(info.Name);
                var countryValue = new KeyValuePair<string, string>(region.TwoLetterISORegionName, region.EnglishName);
                if (!allCountries.Contains(countryValue))
                {
                    allCountries.Add(countryValue);
                }
            }

            // Sort and apply to ComboBox
            allCountries = allCountries.OrderBy(kvp => kvp.Value).ToList();
            comboBoxCountry.DataSource    = new BindingSource(allCountries, null);
            comboBoxCountry.ValueMember   = "Key";
            comboBoxCountry.DisplayMember = "Value";

            // When "United States" is found at index 0 or is missing, the first item stays
            // selected.
            if (comboBoxCountry.FindStringExact("United States") > 0)
            {
                comboBoxCountry.SelectedIndex = comboBoxCountry.FindStringExact("United States");
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is released only on an explicit dispose. Base.Dispose then
            // handles the form's controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OrderInfo));
            this.groupBoxOrderInfo = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanelOrderInfo = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxOrderId = new System.Windows.Forms.TextBox();
            this.linkWhatCVID = new System.Windows.Forms.LinkLabel();
            this.labelOrderId = new System.Windows.Forms.Label();
            this.textCustomerVaultID = new System.Windows.Forms.TextBox();
            this.labelCVID = new System.Windows.Forms.Label();
            this.linkWhatAddCustomer = new System.Windows.Forms.LinkLabel();
            this.labelOrderDesc = new System.Windows.Forms.Label();
            this.textBoxOrderDesc = new System.Windows.Forms.TextBox();
            this.labelEmail = new System.Windows.Forms.Label();
            this.addToCustomerVault = new System.Windows.Forms.CheckBox();
            this.textBoxEmail = new System.Windows.Forms.TextBox();
            this.checkBoxSendEmail = new System.Windows.Forms.CheckBox();
            this.labelAddress = new System.Windows.Forms.Label();
            this.textBoxAddress = new System.Windows.Forms.TextBox();
            this.labelCity = new System.Windows.Forms.Label();
            this.textBoxCity = new System.Windows.Forms.TextBox();
            this.labelState = new System.Windows.Forms.Label();
            this.textBoxState = new System.Windows.Forms.TextBox();
            this.labelPostalCode = new System.Windows.Forms.Label();
            this.textBoxPostalCode = new System.Windows.Forms.TextBox();
            this.labelCountry = new System.Windows.Forms.Label();
            this.comboBoxCountry = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanelLevelTwoFields = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxPONumber = new System.Windows.Forms.TextBox();
            this.labelPONumber = new System.Windows.Forms.Label();
            this.labelTaxAmount = new System.Windows.Forms.Label();
            this.textBoxTaxAmount = new System.Windows.Forms.TextBox();
            this.labelAmountValue = new System.Windows.Forms.Label();
            this.labelTotalAmount = new System.Windows.Forms.Label();
            this.tableLayoutPanelFullName = new System.Windows.Forms.TableLayoutPanel();
            this.labelFullName = new System.Windows.Forms.Label();
            this.textBoxFullName = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.tableLayoutPanelTotalAmount = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanelDialogButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBoxOrderInfo.SuspendLayout();
            this.tableLayoutPanelOrderInfo.SuspendLayout();
            this.tableLayoutPanelLevelTwoFields.SuspendLayout();
            this.tableLayoutPanelFullName.SuspendLayout();
            this.tableLayoutPanelTotalAmount.SuspendLayout();
            this.flowLayoutPanelDialogButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxOrderInfo
            // 
            this.groupBoxOrderInfo.Controls.Add(this.tableLayoutPanelOrderInfo);
            this.groupBoxOrderInfo.Controls.Add(this.tableLayoutPanelLevelTwoFields);
            this.groupBoxOrderInfo.Controls.Add(this.tableLayoutPanelFullName);
            this.groupBoxOrderInfo.Location = new System.Drawing.Point(12, 42);
            this.groupBoxOrderInfo.Name = "groupBoxOrderInfo";
            this.groupBoxOrderInfo.Size = new System.Drawing.Size(404, 386);
            this.groupBoxOrderInfo.TabIndex = 0;
            this.groupBoxOrderInfo.TabStop = false;
            // 
            // tableLayoutPanelOrderInfo
            // 
            this.tableLayoutPanelOrderInfo.AutoSize = true;
            this.tableLayoutPanelOrderInfo.ColumnCount = 3;
            this.tableLayoutPanelOrderInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 39.58333F));
            this.tableLayoutPanelOrderInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60.41667F));
            this.tableLayoutPanelOrderInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 115F));
            this.tableLayoutPanelOrderInfo.Controls.Add(this.textBoxOrderId, 1, 0);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.linkWhatCVID, 2, 9);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.labelOrderId, 0, 0);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.textCustomerVaultID, 1, 9);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.labelCVID, 0, 9);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.linkWhatAddCustomer, 1, 8);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.labelOrderDesc, 0, 1);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.textBoxOrderDesc, 1, 1);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.labelEmail, 0, 2);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.addToCustomerVault, 0, 8);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.textBoxEmail, 1, 2);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.checkBoxSendEmail, 2, 2);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.labelAddress, 0, 3);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.textBoxAddress, 1, 3);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.labelCity, 0, 4);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.textBoxCity, 1, 4);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.labelState, 0, 5);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.textBoxState, 1, 5);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.labelPostalCode, 0, 6);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.textBoxPostalCode, 1, 6);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.labelCountry, 0, 7);
            this.tableLayoutPanelOrderInfo.Controls.Add(this.comboBoxCountry, 1, 7);
            this.tableLayoutPanelOrderInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanelOrderInfo.Location = new System.Drawing.Point(3, 94);
            this.tableLayoutPanelOrderInfo.Name = "tableLayoutPanelOrderInfo";
            this.tableLayoutPanelOrderInfo.RowCount = 10;
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOrderInfo.Size = new System.Drawing.Size(398, 276);
            this.tableLayoutPanelOrderInfo.TabIndex = 3;
            // 
            // textBoxOrderId
            // 
            this.textBoxOrderId.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBoxOrderId.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textBoxOrderId.Location = new System.Drawing.Point(115, 3);
            this.textBoxOrderId.Name = "textBoxOrderId";
            this.textBoxOrderId.Size = new System.Drawing.Size(158, 22);
            this.textBoxOrderId.TabIndex = 3;
            // 
            // linkWhatCVID
            // 
            this.linkWhatCVID.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.linkWhatCVID.AutoSize = true;
            this.linkWhatCVID.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.linkWhatCVID.Location = new System.Drawing.Point(285, 255);
            this.linkWhatCVID.Name = "linkWhatCVID";
            this.linkWhatCVID.Size = new System.Drawing.Size(75, 14);
            this.linkWhatCVID.TabIndex = 15;
            this.linkWhatCVID.TabStop = true;
            this.linkWhatCVID.Text = "What is This ?";
            this.linkWhatCVID.Visible = false;
            this.linkWhatCVID.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkWhatCVID_LinkClicked);
            // 
            // labelOrderId
            // 
            this.labelOrderId.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelOrderId.AutoSize = true;
            this.labelOrderId.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelOrderId.Location = new System.Drawing.Point(3, 7);
            this.labelOrderId.Name = "labelOrderId";
            this.labelOrderId.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelOrderId.Size = new System.Drawing.Size(59, 14);
            this.labelOrderId.TabIndex = 3;
            this.labelOrderId.Text = "Order ID";
            // 
            // textCustomerVaultID
            // 
            this.textCustomerVaultID.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textCustomerVaultID.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textCustomerVaultID.Location = new System.Drawing.Point(115, 251);
            this.textCustomerVaultID.MaxLength = 36;
            this.textCustomerVaultID.Name = "textCustomerVaultID";
            this.textCustomerVaultID.Size = new System.Drawing.Size(158, 22);
            this.textCustomerVaultID.TabIndex = 14;
            this.textCustomerVaultID.Visible = false;
            // 
            // labelCVID
            // 
            this.labelCVID.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelCVID.AutoSize = true;
            this.labelCVID.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelCVID.Location = new System.Drawing.Point(11, 255);
            this.labelCVID.Name = "labelCVID";
            this.labelCVID.Size = new System.Drawing.Size(98, 14);
            this.labelCVID.TabIndex = 14;
            this.labelCVID.Text = "Customer Vault ID";
            this.labelCVID.Visible = false;
            // 
            // linkWhatAddCustomer
            // 
            this.linkWhatAddCustomer.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.linkWhatAddCustomer.AutoSize = true;
            this.linkWhatAddCustomer.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.linkWhatAddCustomer.Location = new System.Drawing.Point(115, 229);
            this.linkWhatAddCustomer.Name = "linkWhatAddCustomer";
            this.linkWhatAddCustomer.Size = new System.Drawing.Size(75, 14);
            this.linkWhatAddCustomer.TabIndex = 13;
            this.linkWhatAddCustomer.TabStop = true;
            this.linkWhatAddCustomer.Text = "What is This ?";
            this.linkWhatAddCustomer.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkWhatAddCustomer_LinkClicked);
            // 
            // labelOrderDesc
            // 
            this.labelOrderDesc.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelOrderDesc.AutoSize = true;
            this.labelOrderDesc.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelOrderDesc.Location = new System.Drawing.Point(3, 35);
            this.labelOrderDesc.Name = "labelOrderDesc";
            this.labelOrderDesc.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelOrderDesc.Size = new System.Drawing.Size(104, 14);
            this.labelOrderDesc.TabIndex = 4;
            this.labelOrderDesc.Text = "Order Description";
            // 
            // textBoxOrderDesc
            // 
            this.textBoxOrderDesc.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tableLayoutPanelOrderInfo.SetColumnSpan(this.textBoxOrderDesc, 2);
            this.textBoxOrderDesc.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textBoxOrderDesc.Location = new System.Drawing.Point(115, 31);
            this.textBoxOrderDesc.Name = "textBoxOrderDesc";
            this.textBoxOrderDesc.Size = new System.Drawing.Size(262, 22);
            this.textBoxOrderDesc.TabIndex = 4;
            // 
            // labelEmail
            // 
            this.labelEmail.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelEmail.AutoSize = true;
            this.labelEmail.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelEmail.Location = new System.Drawing.Point(3, 63);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelEmail.Size = new System.Drawing.Size(96, 14);
            this.labelEmail.TabIndex = 5;
            this.labelEmail.Text = "Customer Email";
            // 
            // addToCustomerVault
            // 
            this.addToCustomerVault.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.addToCustomerVault.AutoSize = true;
            this.addToCustomerVault.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.addToCustomerVault.Location = new System.Drawing.Point(3, 227);
            this.addToCustomerVault.Name = "addToCustomerVault";
            this.addToCustomerVault.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.addToCustomerVault.Size = new System.Drawing.Size(106, 18);
            this.addToCustomerVault.TabIndex = 12;
            this.addToCustomerVault.Text = "Add Customer";
            this.addToCustomerVault.UseVisualStyleBackColor = true;
            this.addToCustomerVault.CheckStateChanged += new System.EventHandler(this.addToCustomerVault_CheckStateChanged);
            // 
            // textBoxEmail
            // 
            this.textBoxEmail.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBoxEmail.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textBoxEmail.Location = new System.Drawing.Point(115, 59);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.Size = new System.Drawing.Size(158, 22);
            this.textBoxEmail.TabIndex = 5;
            this.textBoxEmail.TextChanged += new System.EventHandler(this.textBoxEmail_TextChanged);
            // 
            // checkBoxSendEmail
            // 
            this.checkBoxSendEmail.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxSendEmail.AutoSize = true;
            this.checkBoxSendEmail.Checked = true;
            this.checkBoxSendEmail.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSendEmail.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.checkBoxSendEmail.Location = new System.Drawing.Point(285, 61);
            this.checkBoxSendEmail.Name = "checkBoxSendEmail";
            this.checkBoxSendEmail.Size = new System.Drawing.Size(93, 18);
            this.checkBoxSendEmail.TabIndex = 6;
            this.checkBoxSendEmail.Text = "Send(Yes/No)";
            this.checkBoxSendEmail.UseVisualStyleBackColor = true;
            // 
            // labelAddress
            // 
            this.labelAddress.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelAddress.AutoSize = true;
            this.labelAddress.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelAddress.Location = new System.Drawing.Point(3, 91);
            this.labelAddress.Name = "labelAddress";
            this.labelAddress.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelAddress.Size = new System.Drawing.Size(56, 14);
            this.labelAddress.TabIndex = 7;
            this.labelAddress.Text = "Address";
            // 
            // textBoxAddress
            // 
            this.textBoxAddress.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tableLayoutPanelOrderInfo.SetColumnSpan(this.textBoxAddress, 2);
            this.textBoxAddress.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textBoxAddress.Location = new System.Drawing.Point(115, 87);
            this.textBoxAddress.Name = "textBoxAddress";
            this.textBoxAddress.Size = new System.Drawing.Size(262, 22);
            this.textBoxAddress.TabIndex = 7;
            // 
            // labelCity
            // 
            this.labelCity.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCity.AutoSize = true;
            this.labelCity.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelCity.Location = new System.Drawing.Point(3, 119);
            this.labelCity.Name = "labelCity";
            this.labelCity.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelCity.Size = new System.Drawing.Size(36, 14);
            this.labelCity.TabIndex = 8;
            this.labelCity.Text = "City";
            // 
            // textBoxCity
            // 
            this.textBoxCity.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textBoxCity.Location = new System.Drawing.Point(115, 115);
            this.textBoxCity.Name = "textBoxCity";
            this.textBoxCity.Size = new System.Drawing.Size(158, 22);
            this.textBoxCity.TabIndex = 8;
            // 
            // labelState
            // 
            this.labelState.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelState.AutoSize = true;
            this.labelState.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelState.Location = new System.Drawing.Point(3, 147);
            this.labelState.Name = "labelState";
            this.labelState.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelState.Size = new System.Drawing.Size(43, 14);
            this.labelState.TabIndex = 9;
            this.labelState.Text = "State";
            // 
            // textBoxState
            // 
            this.textBoxState.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBoxState.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textBoxState.Location = new System.Drawing.Point(115, 143);
            this.textBoxState.Name = "textBoxState";
            this.textBoxState.Size = new System.Drawing.Size(158, 22);
            this.textBoxState.TabIndex = 9;
            // 
            // labelPostalCode
            // 
            this.labelPostalCode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelPostalCode.AutoSize = true;
            this.labelPostalCode.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelPostalCode.Location = new System.Drawing.Point(3, 175);
            this.labelPostalCode.Name = "labelPostalCode";
            this.labelPostalCode.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelPostalCode.Size = new System.Drawing.Size(76, 14);
            this.labelPostalCode.TabIndex = 10;
            this.labelPostalCode.Text = "Postal Code";
            // 
            // textBoxPostalCode
            // 
            this.textBoxPostalCode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBoxPostalCode.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textBoxPostalCode.Location = new System.Drawing.Point(115, 171);
            this.textBoxPostalCode.Name = "textBoxPostalCode";
            this.textBoxPostalCode.Size = new System.Drawing.Size(158, 22);
            this.textBoxPostalCode.TabIndex = 10;
            // 
            // labelCountry
            // 
            this.labelCountry.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCountry.AutoSize = true;
            this.labelCountry.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelCountry.Location = new System.Drawing.Point(3, 203);
            this.labelCountry.Name = "labelCountry";
            this.labelCountry.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelCountry.Size = new System.Drawing.Size(55, 14);
            this.labelCountry.TabIndex = 11;
            this.labelCountry.Text = "Country";
            // 
            // comboBoxCountry
            // 
            this.comboBoxCountry.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.comboBoxCountry.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.comboBoxCountry.FormattingEnabled = true;
            this.comboBoxCountry.Location = new System.Drawing.Point(115, 199);
            this.comboBoxCountry.Name = "comboBoxCountry";
            this.comboBoxCountry.Size = new System.Drawing.Size(158, 22);
            this.comboBoxCountry.TabIndex = 11;
            // 
            // tableLayoutPanelLevelTwoFields
            // 
            this.tableLayoutPanelLevelTwoFields.AutoSize = true;
            this.tableLayoutPanelLevelTwoFields.ColumnCount = 2;
            this.tableLayoutPanelLevelTwoFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 28.89447F));
            this.tableLayoutPanelLevelTwoFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 71.10553F));
            this.tableLayoutPanelLevelTwoFields.Controls.Add(this.textBoxPONumber, 1, 1);
            this.tableLayoutPanelLevelTwoFields.Controls.Add(this.labelPONumber, 0, 1);
            this.tableLayoutPanelLevelTwoFields.Controls.Add(this.labelTaxAmount, 0, 0);
            this.tableLayoutPanelLevelTwoFields.Controls.Add(this.textBoxTaxAmount, 1, 0);
            this.tableLayoutPanelLevelTwoFields.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanelLevelTwoFields.Location = new System.Drawing.Point(3, 42);
            this.tableLayoutPanelLevelTwoFields.Name = "tableLayoutPanelLevelTwoFields";
            this.tableLayoutPanelLevelTwoFields.RowCount = 2;
            this.tableLayoutPanelLevelTwoFields.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelLevelTwoFields.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelLevelTwoFields.Size = new System.Drawing.Size(398, 56);
            this.tableLayoutPanelLevelTwoFields.TabIndex = 1;
            // 
            // textBoxPONumber
            // 
            this.textBoxPONumber.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBoxPONumber.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textBoxPONumber.Location = new System.Drawing.Point(117, 31);
            this.textBoxPONumber.Name = "textBoxPONumber";
            this.textBoxPONumber.Size = new System.Drawing.Size(100, 22);
            this.textBoxPONumber.TabIndex = 2;
            // 
            // labelPONumber
            // 
            this.labelPONumber.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelPONumber.AutoSize = true;
            this.labelPONumber.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelPONumber.Location = new System.Drawing.Point(3, 35);
            this.labelPONumber.Name = "labelPONumber";
            this.labelPONumber.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelPONumber.Size = new System.Drawing.Size(75, 14);
            this.labelPONumber.TabIndex = 2;
            this.labelPONumber.Text = "PO Number";
            // 
            // labelTaxAmount
            // 
            this.labelTaxAmount.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelTaxAmount.AutoSize = true;
            this.labelTaxAmount.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.labelTaxAmount.Location = new System.Drawing.Point(3, 7);
            this.labelTaxAmount.Name = "labelTaxAmount";
            this.labelTaxAmount.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelTaxAmount.Size = new System.Drawing.Size(76, 14);
            this.labelTaxAmount.TabIndex = 1;
            this.labelTaxAmount.Text = "Tax Amount";
            // 
            // textBoxTaxAmount
            // 
            this.textBoxTaxAmount.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBoxTaxAmount.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.textBoxTaxAmount.HideSelection = false;
            this.textBoxTaxAmount.Location = new System.Drawing.Point(117, 3);
            this.textBoxTaxAmount.Name = "textBoxTaxAmount";
            this.textBoxTaxAmount.Size = new System.Drawing.Size(100, 22);
            this.textBoxTaxAmount.TabIndex = 1;
            // 
            // labelAmountValue
            // 
            this.labelAmountValue.AutoSize = true;
            this.labelAmountValue.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelAmountValue.Location = new System.Drawing.Point(133, 10);
            this.labelAmountValue.Name = "labelAmountValue";
            this.labelAmountValue.Padding = new System.Windows.Forms.Padding(0, 15, 0, 0);
            this.labelAmountValue.Size = new System.Drawing.Size(31, 29);
            this.labelAmountValue.TabIndex = 0;
            this.labelAmountValue.Text = "0.00";
            // 
            // labelTotalAmount
            // 
            this.labelTotalAmount.AutoSize = true;
            this.labelTotalAmount.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelTotalAmount.Location = new System.Drawing.Point(3, 10);
            this.labelTotalAmount.Name = "labelTotalAmount";
            this.labelTotalAmount.Padding = new System.Windows.Forms.Padding(10, 15, 0, 0);
            this.labelTotalAmount.Size = new System.Drawing.Size(86, 29);
            this.labelTotalAmount.TabIndex = 0;
            this.labelTotalAmount.Text = "Total Amount";
            // 
            // tableLayoutPanelFullName
            // 
            this.tableLayoutPanelFullName.AutoSize = true;
            this.tableLayoutPanelFullName.ColumnCount = 2;
            this.tableLayoutPanelFullName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 28.89447F));
            this.tableLayoutPanelFullName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 71.10553F));
            this.tableLayoutPanelFullName.Controls.Add(this.labelFullName, 0, 0);
            this.tableLayoutPanelFullName.Controls.Add(this.textBoxFullName, 1, 0);
            this.tableLayoutPanelFullName.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanelFullName.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanelFullName.Name = "tableLayoutPanelFullName";
            this.tableLayoutPanelFullName.RowCount = 1;
            this.tableLayoutPanelFullName.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelFullName.Size = new System.Drawing.Size(398, 26);
            this.tableLayoutPanelFullName.TabIndex = 0;
            // 
            // labelFullName
            // 
            this.labelFullName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelFullName.AutoSize = true;
            this.labelFullName.Location = new System.Drawing.Point(3, 6);
            this.labelFullName.Name = "labelFullName";
            this.labelFullName.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.labelFullName.Size = new System.Drawing.Size(64, 13);
            this.labelFullName.TabIndex = 0;
            this.labelFullName.Text = "Full Name";
            // 
            // textBoxFullName
            // 
            this.textBoxFullName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textBoxFullName.Location = new System.Drawing.Point(117, 3);
            this.textBoxFullName.Name = "textBoxFullName";
            this.textBoxFullName.Size = new System.Drawing.Size(157, 20);
            this.textBoxFullName.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.buttonCancel.Location = new System.Drawing.Point(81, 13);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Font = new System.Drawing.Font("IBM Plex Sans", 8.25F);
            this.buttonOK.Location = new System.Drawing.Point(0, 13);
            this.buttonOK.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 11;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // tableLayoutPanelTotalAmount
            // 
            this.tableLayoutPanelTotalAmount.ColumnCount = 2;
            this.tableLayoutPanelTotalAmount.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30.67916F));
            this.tableLayoutPanelTotalAmount.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 69.32085F));
            this.tableLayoutPanelTotalAmount.Controls.Add(this.labelAmountValue, 1, 0);
            this.tableLayoutPanelTotalAmount.Controls.Add(this.labelTotalAmount, 0, 0);
            this.tableLayoutPanelTotalAmount.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanelTotalAmount.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelTotalAmount.Name = "tableLayoutPanelTotalAmount";
            this.tableLayoutPanelTotalAmount.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.tableLayoutPanelTotalAmount.RowCount = 1;
            this.tableLayoutPanelTotalAmount.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelTotalAmount.Size = new System.Drawing.Size(427, 46);
            this.tableLayoutPanelTotalAmount.TabIndex = 0;
            // 
            // flowLayoutPanelDialogButtons
            // 
            this.flowLayoutPanelDialogButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanelDialogButtons.Controls.Add(this.buttonOK);
            this.flowLayoutPanelDialogButtons.Controls.Add(this.buttonCancel);
            this.flowLayoutPanelDialogButtons.Location = new System.Drawing.Point(260, 442);
            this.flowLayoutPanelDialogButtons.Name = "flowLayoutPanelDialogButtons";
            this.flowLayoutPanelDialogButtons.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.flowLayoutPanelDialogButtons.Size = new System.Drawing.Size(156, 43);
            this.flowLayoutPanelDialogButtons.TabIndex = 16;
            // 
            // OrderInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(427, 487);
            this.Controls.Add(this.tableLayoutPanelTotalAmount);
            this.Controls.Add(this.groupBoxOrderInfo);
            this.Controls.Add(this.flowLayoutPanelDialogButtons);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OrderInfo";
            this.Text = "Order Information";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OrderInfo_FormClosing);
            this.Load += new System.EventHandler(this.OrderInfo_Load);
            this.groupBoxOrderInfo.ResumeLayout(false);
            this.groupBoxOrderInfo.PerformLayout();
            this.tableLayoutPanelOrderInfo.ResumeLayout(false);
            this.tableLayoutPanelOrderInfo.PerformLayout();
            this.tableLayoutPanelLevelTwoFields.ResumeLayout(false);
            this.tableLayoutPanelLevelTwoFields.PerformLayout();
            this.tableLayoutPanelFullName.ResumeLayout(false);
            this.tableLayoutPanelFullName.PerformLayout();
            this.tableLayoutPanelTotalAmount.ResumeLayout(false);
            this.tableLayoutPanelTotalAmount.PerformLayout();
            this.flowLayoutPanelDialogButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
