/*
 * Borderless message box whose text can be replaced, raising CancelButtonClickedEvent when Cancel
 * is pressed.
 */
using System;
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    public partial class GenericMessageDlgBox : Form
    {
        public GenericMessageDlgBox()
        {
            InitializeComponent();
        }

        public void SetLabelMessage(string msg)
        {
            labelMessage.Text = msg;
        }

        public event CancelButtonClickedEventHandler CancelButtonClickedEvent;

        /// <summary>
        /// Subscribers run while the form is still open; the form closes even when nobody has
        /// subscribed.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if(CancelButtonClickedEvent != null)
            {
                CancelButtonClickedEvent();
            }
            this.Close();
        }
    }
}
