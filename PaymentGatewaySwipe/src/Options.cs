/*
 * Edits the swipe program's options and saves them as named values under a per-user registry key,
 * with static helpers that other code uses to read and write those values. When the form loads,
 * Options_Load reads each stored value into a field, fills the controls, and snapshots the
 * checkbox states. Connected-device checks then narrow the transaction types and lock some
 * checkboxes. On OK, validateOptions runs first, then writeRegKeys writes only the values that
 * differ from what was loaded, unless firstTimeRegEntry forces every value to be written.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Net.NetworkInformation;
using System.Management;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace PaymentGatewaySwipe
{
    public partial class Options : Form
    {

        /// <summary>
        /// Set in the constructor and read in Options_Load, where it removes restricted transaction
        /// types, keeps the EMV checkbox disabled and, together with physicalDeviceType, can force
        /// the e-signature checkbox off.
        /// </summary>
        private bool isConnectedDeviceUsingChipDna;
        private PhysicalDeviceType? physicalDeviceType;

        /// <summary>
        /// Every option is a named value under this subkey of baseRegistryKey; ReadKey, WriteKey
        /// and DeleteKey all open it by this path.
        /// </summary>
        public static string subKey = "SOFTWARE\\" + "Gateway Services\\" + "Payment Gateway Swipe";
        public static Microsoft.Win32.RegistryKey baseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
        /// <summary>
        /// A local-machine path, separate from the option values, that only ReadCompPort reads.
        /// </summary>
        public static string PathToComPorts = @"HARDWARE\DEVICEMAP\SERIALCOMM" + "";
        public static Microsoft.Win32.RegistryKey LocalRegistryKey = Microsoft.Win32.Registry.LocalMachine;

        /// <summary>
        /// When true, writeRegKeys writes every value, even ones that match what was loaded.
        /// </summary>
        public bool firstTimeRegEntry;
        /// <summary>
        /// These fields hold what Options_Load read from the registry, so writeRegKeys can compare
        /// against them and skip values that are unchanged.
        /// </summary>
        public string userName = "";
        public int numberOfReceipts = 1;
        public string typeOfTrans = "";        
        public string defaultPrinter = "";
        public string nickname = "";        
        /// <summary>
        /// The order here is the order shown in the type combo box; Options_Load finds the selected
        /// index by position in this array.
        /// </summary>
        public string[] items = new[] { "Authorization Only", "Sale", "Add Customer" };
        public static string[] ItemsNotAllowedWithEmvDevices = new[] {"Add Customer"};

        /// <summary>
        /// Snapshot of checkbox states taken in Options_Load. writeRegKeys casts the entry for each
        /// of the five checkboxes, so all of them must be added before OK is handled.
        /// </summary>
        private Hashtable checkState = new Hashtable();  // state for checkboxes keyed by each name

        /// <summary>
        /// The ChipDNA flag is stored before InitializeComponent, and the device type after it;
        /// Options_Load reads both only once the form loads.
        /// </summary>
        public Options(bool isCurrentDeviceChipDna, PhysicalDeviceType? physicalDeviceType)
        {
            // The Appropriate Check Box value to be set according to the File Option Settings data for Chip DNA device.
            if (isCurrentDeviceChipDna == true)
            {
                this.isConnectedDeviceUsingChipDna = true;
            }
            InitializeComponent();
            this.physicalDeviceType = physicalDeviceType;
        }

        
        /// <summary>
        /// Runs only after validateOptions succeeds. It compares each control with the loaded field
        /// or checkbox snapshot, writes the values that changed, then closes the form.
        /// </summary>
        private void writeRegKeys(){
            // True only when the stored user_name no longer matches the value read at load, a null
            // read counting as empty; in that case the username is not written.
            bool userChecked = firstTimeRegEntry
                ? false
                : (ReadKey("user_name") ?? "") != userName;
            if(!userChecked){
                if (userName != textBoxUsername.Text || firstTimeRegEntry)
                    WriteKey("user_name", textBoxUsername.Text);
            }

            // Convert.ToInt32 cannot throw here, because validateOptions has already confirmed the
            // text is a number from 1 to 9.
            if(numberOfReceipts != Convert.ToInt32(textBoxReceiptNumber.Text) || firstTimeRegEntry)
                WriteKey("number_of_receipts", textBoxReceiptNumber.Text);

            if (nickname != textboxNickname.Text || firstTimeRegEntry)
                WriteKey("nickname", textboxNickname.Text);

            if (typeOfTrans != comboBoxType.SelectedItem.ToString() || firstTimeRegEntry)
                WriteKey("type_of_trans", comboBoxType.SelectedItem.ToString());

            // Three-state checkboxes are stored as their CheckState and read back with Enum.Parse;
            // the Level II and EMV boxes are stored as their bool Checked value and read back with
            // Convert.ToBoolean.
            if (checkBoxOrderInfo.CheckState != ((CheckState)checkState[checkBoxOrderInfo.Name]) || firstTimeRegEntry)
                WriteKey("check_order_info", checkBoxOrderInfo.CheckState);

            if (checkBoxRequireLevelTwoFields.CheckState != ((CheckState)checkState[checkBoxRequireLevelTwoFields.Name]) || firstTimeRegEntry)
                WriteKey("require_level_2_fields", checkBoxRequireLevelTwoFields.Checked);

            if (checkBoxMdf.CheckState != ((CheckState)checkState[checkBoxMdf.Name]) || firstTimeRegEntry)
                WriteKey("check_mdf", checkBoxMdf.CheckState);

            if (checkBoxESign.CheckState != ((CheckState)checkState[checkBoxESign.Name]) || firstTimeRegEntry)
                WriteKey("check_ESign", checkBoxESign.CheckState);

            // If no printer is selected, for example when no printers are installed or the saved
            // printer was not found, default_printer stays as it is.
            if (printerBox.SelectedItem != null)
            {
                if (defaultPrinter != printerBox.SelectedItem.ToString() || firstTimeRegEntry)
                    WriteKey("default_printer", printerBox.SelectedItem.ToString());
            }

            if (checkBoxAcceptEMV.CheckState != ((CheckState)checkState[checkBoxAcceptEMV.Name]) || firstTimeRegEntry)
                WriteKey("check_accept_emv", checkBoxAcceptEMV.Checked);

            Close();
        }

        /// <summary>
        /// Shows a message and returns false on the first failure; a username is required, and the
        /// receipt count must parse to 1 through 9.
        /// </summary>
        private bool validateOptions()
        {
            if (textBoxUsername.Text == "")
            {
                MessageBox.Show("Username can not be empty.. Please enter valid username");
                return false;
            }
            try{
                int numReceipts = Convert.ToInt32(textBoxReceiptNumber.Text);
                // For example, "12" and "0" go to the same catch as non-numeric text such as "" or
                // "two", so every bad value shows one message.
                if (numReceipts > 9 || numReceipts < 1)
                {
                    throw new Exception();
                }
            }
                catch (Exception){
                    MessageBox.Show("Please enter a valid number for # of receipts");
                return false;
            }                
            return true;
        }
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (validateOptions())
            {
                writeRegKeys();
            }
        }

 
        /// <summary>
        /// Returns null if the subkey is missing, if the value is absent or not a string, or if any
        /// registry error occurs, so callers must handle null.
        /// </summary>
        public static string ReadKey(string KeyName)
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                RegistryKey sk1 = rk.OpenSubKey(subKey);
                if (sk1 == null)
                {
                    return null;
                }
                else
                {
                    try
                    {
                        // A value that is not a string makes the cast throw, and the inner catch
                        // turns that into null; finally closes the key on every path.
                        return (string)sk1.GetValue(KeyName);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                    finally
                    {
                        sk1.Close();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// CreateSubKey opens the subkey for writing and creates it if needed, so the first write
        /// works on a machine with no saved options; any failure returns false.
        /// </summary>
        public static bool WriteKey(string KeyName, object Value)
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                RegistryKey sk1 = rk.CreateSubKey(subKey);
                sk1.SetValue(KeyName, Value);
                sk1.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the value existed and was removed; a missing subkey or value, or
        /// any error, gives false.
        /// </summary>
        public static bool DeleteKey(string keyName)
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                RegistryKey sk1 = rk.OpenSubKey(subKey, true);
                if (sk1.GetValue(keyName) != null)
                {
                    sk1.DeleteValue(keyName);
                    return true;
                }
                else return false;
                
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Order matters: the field defaults must be settled before the controls are filled, and
        /// each checkbox is snapshotted before device overrides change it.
        /// </summary>
        private void Options_Load(object sender, EventArgs e)
        {
            this.userName = ReadKey("user_name");
            // Convert.ToInt32(null) gives 0 when nothing is stored, which the check below replaces
            // with 1.
            this.numberOfReceipts = Convert.ToInt32(ReadKey("number_of_receipts"));
            this.typeOfTrans = ReadKey("type_of_trans");
            this.nickname = ReadKey("nickname");

            // Enable the Check Box value according to the com device connection.
            if (string.IsNullOrEmpty(DeviceSybeno.GetComPortFromRegistry()) == false || this.isConnectedDeviceUsingChipDna == true)
            {
                // For example, if a COM port is registered and the stored type is "Add Customer",
                // items becomes {"Authorization Only", "Sale"} and the type falls back to "Sale"
                // at index 1.
                items = items.Except(ItemsNotAllowedWithEmvDevices)
                             .ToArray();                             
                if (Array.IndexOf(ItemsNotAllowedWithEmvDevices, typeOfTrans) >= 0)
                     typeOfTrans = null;
            } 

            if (typeOfTrans == null) typeOfTrans = "Sale";
            if (userName == null) userName = "";
            if (numberOfReceipts == 0) numberOfReceipts = 1;

            textBoxReceiptNumber.Text = numberOfReceipts.ToString();
            // The greyed InactiveCaption colour is what marks the sample text as a placeholder;
            // the focus handlers test that colour, not the text.
            if (nickname != null && nickname != "")
            {
                textboxNickname.ForeColor = SystemColors.ActiveCaption;
                textboxNickname.Text = nickname;
            }
            else
            {
                textboxNickname.ForeColor = SystemColors.InactiveCaption;
                textboxNickname.Text = "i.e. John's PC";
            }

            comboBoxType.Items.AddRange(items);
            // Array.IndexOf gives -1 when the stored type is not in items, and that leaves nothing
            // selected.
            comboBoxType.SelectedIndex = Array.IndexOf(items, typeOfTrans);
            if (userName != null && userName != "")
            {
                textBoxUsername.Text = userName;
            }

            // Check box calculations
            if (ReadKey("check_order_info") == null)
            {
                // Without a stored value the box starts unchecked; a stored value must be a
                // CheckState name, or Enum.Parse throws.
                this.checkBoxOrderInfo.CheckState = (CheckState)Enum.Parse(typeof(CheckState), "Unchecked");
            }
            else
            {
                this.checkBoxOrderInfo.CheckState = (CheckState)Enum.Parse(typeof(CheckState), ReadKey("check_order_info"));
            }
            
            // The snapshot is taken before any device override, so a forced state differs from it
            // and is written when OK is pressed.
            checkState.Add(checkBoxOrderInfo.Name, checkBoxOrderInfo.CheckState);

            if (ReadKey("check_mdf") == null)
            {
                this.checkBoxMdf.CheckState = (CheckState)Enum.Parse(typeof(CheckState), "Unchecked");
            }
            else
            {
                this.checkBoxMdf.CheckState = (CheckState)Enum.Parse(typeof(CheckState), ReadKey("check_mdf"));
            }
            checkState.Add(checkBoxMdf.Name, checkBoxMdf.CheckState);

            if (ReadKey("check_ESign") == null)
            {
                this.checkBoxESign.CheckState = (CheckState)Enum.Parse(typeof(CheckState), "Unchecked");
            }
            else
            {  
                this.checkBoxESign.CheckState = (CheckState)Enum.Parse(typeof(CheckState), ReadKey("check_ESign"));
            }
            checkState.Add(checkBoxESign.Name, checkBoxESign.CheckState);

            // Enable the Check Box value according to the com device connection.
            if(string.IsNullOrEmpty(DeviceSybeno.GetComPortFromRegistry()) == false)
            {
                // With a COM-port device, e-signature is forced on and locked.
                this.checkBoxESign.Enabled = false;
                this.checkBoxESign.CheckState = CheckState.Checked;
            }
            else if (isConnectedDeviceUsingChipDna == true && physicalDeviceType == PhysicalDeviceType.VerifoneVx820)
            {
                // With a ChipDNA Vx820, e-signature is forced off and locked.
                this.checkBoxESign.Enabled = false;
                this.checkBoxESign.CheckState = CheckState.Unchecked;
            }

            // Printer related functions
            foreach (String printer in PrinterSettings.InstalledPrinters)
            {
                printerBox.Items.Add(printer);
            }
            // With nothing saved, the first installed printer is chosen.
            defaultPrinter = ReadKey("default_printer");
            if (String.IsNullOrEmpty(defaultPrinter))
            {
                if (printerBox.Items.Count > 0) printerBox.SelectedIndex = 0;
            }
            else
            {
                List<string> printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                // If the saved printer is no longer installed, IndexOf returns -1 and the
                // selection is cleared.
                printerBox.SelectedIndex = printers.IndexOf(defaultPrinter);
            }

            this.checkBoxAcceptEMV.Checked = Convert.ToBoolean(ReadKey("check_accept_emv") ?? "False");

            checkState.Add(checkBoxAcceptEMV.Name, checkBoxAcceptEMV.CheckState);

            // This runs after the order-info box is set, so checking Level II here fires its
            // handler, which checks and locks order info.
            this.checkBoxRequireLevelTwoFields.Checked = Convert.ToBoolean(ReadKey("require_level_2_fields") ?? "False");
            checkState.Add(checkBoxRequireLevelTwoFields.Name, checkBoxRequireLevelTwoFields.CheckState);

            // Enable the Check Box value according to the com device connection.
            if (isConnectedDeviceUsingChipDna == true)
            {
               // The EMV checkbox starts disabled from the designer, and this keeps it disabled
               // for ChipDNA devices.
               this.checkBoxAcceptEMV.Enabled = false;
            }
        }

        /// <summary>
        /// Puts the greyed placeholder back when the box is left empty.
        /// </summary>
        private void textBoxNickname_LostFocus(object sender, EventArgs e)
        {
            if (textboxNickname.Text == "")
            {
                textboxNickname.ForeColor = SystemColors.InactiveCaption;
                textboxNickname.Text = "i.e. John's PC";
            }
        }

        /// <summary>
        /// Clears the text only while the placeholder colour is showing, so a real nickname is kept
        /// when focus returns.
        /// </summary>
        private void textBoxNickname_GotFocus(object sender, EventArgs e)
        {
            if (textboxNickname.ForeColor == SystemColors.InactiveCaption)
            {
                textboxNickname.ForeColor = SystemColors.ActiveCaption;
                textboxNickname.Text = "";
            }
        }        

        /// <summary>
        /// Looks up the named value under the local-machine serial-port map and returns it, or null
        /// on a missing key, a non-string value or any error.
        /// </summary>
        public static string ReadCompPort(string KeyName)
        {
            try
            {
                RegistryKey rk = LocalRegistryKey;
                RegistryKey sk1 = rk.OpenSubKey(PathToComPorts);
                if (sk1 == null)
                {
                    return null;
                }
                else
                {
                    try
                    {
                        return (string)sk1.GetValue(KeyName);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                    finally
                    {
                        sk1.Close();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps the stored display string to TransactionType; a missing or unrecognized value gives
        /// Unknown.
        /// </summary>
        public static TransactionType GetTypeOfTransaction()
        {
            switch (Options.ReadKey("type_of_trans"))
            {
                case "Authorization Only":
                    return TransactionType.Auth;

                case "Sale":
                    return TransactionType.Sale;

                case "Add Customer":
                    return TransactionType.AddCustomer;

                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// If the stored type is not allowed with EMV devices, it is replaced with "Sale"; the
        /// notice is shown only for "Add Customer".
        /// </summary>
        public static void ResetTransactionTypeForEmvDevices()
        {
            if (Array.IndexOf(ItemsNotAllowedWithEmvDevices, Options.ReadKey("type_of_trans")) >= 0)
            {
                if(String.Compare(Options.ReadKey("type_of_trans"),"Add Customer") == 0)
                {
                    MessageBox.Show("SwIPe Software is now set to process a Sale transaction type. You must use a supported device in order to process an Add Customer action without an amount.", "SwIPe Notification", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }

                Options.WriteKey("type_of_trans", "Sale");
            }
        }

        /// <summary>
        /// The string "True" is what Options_Load later reads back with Convert.ToBoolean.
        /// </summary>
        public static void ResetOptionSettingsForChipDNADevices()
        {
            //Allow to accept emv payment transaction as default if Common ChipDNA device is connecting.
            Options.WriteKey("check_accept_emv", "True");
        }

        /// <summary>
        /// The Level II option is visible only while order info is checked.
        /// </summary>
        private void checkBoxOrderInfo_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxOrderInfo.Checked == true)
            {
                checkBoxRequireLevelTwoFields.Visible = true;
            }
            else
            {
                checkBoxRequireLevelTwoFields.Visible = false;
            }
        }

        /// <summary>
        /// Checking Level II forces order info on and locks it, which also keeps Level II visible;
        /// unchecking only unlocks order info.
        /// </summary>
        private void checkBoxRequireLevelTwoFields_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxRequireLevelTwoFields.Checked == true)
            {
                checkBoxOrderInfo.Checked = true;
                checkBoxOrderInfo.Enabled = false;
            }
            else
            {
                checkBoxOrderInfo.Enabled = true;
            }
        }
    }
}
