using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Shown while the customer confirms the amount on the PIN pad; the pad's key closes it.
    /// </summary>
    public class PinPadDlgBox : Form
    {
        public PinPadDlgBox()
        {
            Label labelMessage = new Label();
            labelMessage.Dock = DockStyle.Fill;
            labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            labelMessage.Text = "Please confirm the amount on the PIN pad by pressing Enter.";
            Controls.Add(labelMessage);
            ClientSize = new System.Drawing.Size(300, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            Text = "Confirm Amount";
        }
    }
}
