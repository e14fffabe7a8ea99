using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Base of every card reader and terminal that DeviceManager drives.
    /// </summary>
    public abstract class Device
    {
        public enum DeviceType
        {
            NotSybeno,
            Sybeno
        }

        public DeviceManager deviceManager;
        public bool isPresent;
        protected bool isEncrypted;
        public DeviceType deviceType = DeviceType.NotSybeno;

        public bool DeviceRequiresAmountConfirmation { get; set; }

        //  Set when the terminal has gone to the tray, so the LCD text is not reset behind it
        public static bool MinimizeTerminal { get; set; }

        public abstract bool detectDevices();

        public abstract void disconnect();

        public abstract void resetDeviceStatus();

        public abstract bool isSignatureCaptureSupported();

        public bool getIsEncrypted()
        {
            return isEncrypted;
        }

        public virtual bool IsCardKeyInSupported()
        {
            return true;
        }

        public virtual void switchCollectionMode(DeviceManager.CollectionMode collectionMode)
        {
        }

        public virtual void RequestAmountConfirmation(string Amount)
        {
        }

        public virtual void RequestSignature()
        {
        }

        public virtual void OnTransactionApproved()
        {
        }

        public virtual void OnTransactionDeclined()
        {
        }

        public virtual void OnUpdateDeviceWithEmvTags()
        {
        }

        public virtual void SwitchToEnterAmountMode(string amount)
        {
        }

        protected void resetTerminalStatus()
        {
            deviceManager.resetTerminalStatus();
        }

        //  "InsertChipCard" becomes "Insert Chip Card"
        public static string FormatString(string message)
        {
            return Regex.Replace(message, "(?<=[a-z])(?=[A-Z])", " ");
        }

        //  Closes the generic message box from whichever thread the device reports on
        public static void CloseGenericDlgBox()
        {
            List<Form> openForms = new List<Form>();
            foreach (Form f in Application.OpenForms)
            {
                if (f is GenericMessageDlgBox)
                {
                    openForms.Add(f);
                }
            }

            foreach (Form form in openForms)
            {
                form.Invoke(new MethodInvoker(delegate
                {
                    form.Close();
                }));
            }
        }
    }
}
