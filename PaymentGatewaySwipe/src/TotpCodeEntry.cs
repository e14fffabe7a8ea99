/*
 * Collects the authenticator code for a two-factor sign-in. Authenticate.PromptForCode reuses one
 * instance, showing it again after each rejected code. OK closes the dialog only once at least one
 * digit is entered. Cancel closes it with DialogResult.Cancel. ShowError lets the caller explain a
 * rejection while keeping the same window.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Collects the authenticator code for a two-factor sign-in, and nothing else.
    /// </summary>
    public class TotpCodeEntry : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelPrompt;
        private System.Windows.Forms.TextBox textCode;
        private System.Windows.Forms.Label labelError;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button buttonCancel;

        public TotpCodeEntry()
        {
            InitializeComponent();
        }

        /// <summary>The code, with any spaces the merchant's app put between the digits taken out.</summary>
        public string Code
        {
            // Only ASCII digits are kept, so "123 456" gives "123456".
            get { return new string(textCode.Text.Where(c => c >= '0' && c <= '9').ToArray()); }
        }

        /// <summary>
        /// Shows a red line below the entry box and clears it, so that the next code can be typed straight away.
        /// </summary>
        public void ShowError(string message)
        {
            labelError.Text = message;
            labelError.Visible = true;
            textCode.Clear();
        }

        private void TotpCodeEntry_Shown(object sender, EventArgs e)
        {
            textCode.Focus();
        }

        private void textCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters are let through, so Backspace and Ctrl+V still work. Pasted text
            // is not filtered here, which is why Code filters again.
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) && e.KeyChar != ' ')
            {
                e.Handled = true;
            }
        }

        private void OK_Click(object sender, EventArgs e)
        {
            if (Code.Length == 0)
            {
                ShowError("Please enter the code from your authenticator app.");
                return;
            }

            // Setting DialogResult ends ShowDialog without disposing the form, so it can be shown
            // again for a retry.
            DialogResult = DialogResult.OK;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TotpCodeEntry));
            this.labelPrompt = new System.Windows.Forms.Label();
            this.textCode = new System.Windows.Forms.TextBox();
            this.labelError = new System.Windows.Forms.Label();
            this.OK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelPrompt
            // 
            this.labelPrompt.Location = new System.Drawing.Point(12, 13);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(269, 30);
            this.labelPrompt.TabIndex = 3;
            this.labelPrompt.Text = "Enter the code shown in your authenticator app.";
            // 
            // textCode
            // 
            this.textCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textCode.Location = new System.Drawing.Point(78, 48);
            this.textCode.MaxLength = 9;
            this.textCode.Name = "textCode";
            this.textCode.Size = new System.Drawing.Size(137, 26);
            this.textCode.TabIndex = 0;
            this.textCode.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textCode_KeyPress);
            // 
            // labelError
            // 
            this.labelError.ForeColor = System.Drawing.Color.Firebrick;
            this.labelError.Location = new System.Drawing.Point(12, 82);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(269, 30);
            this.labelError.TabIndex = 4;
            this.labelError.Visible = false;
            // 
            // OK
            // 
            this.OK.Location = new System.Drawing.Point(150, 118);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(62, 23);
            this.OK.TabIndex = 1;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(221, 118);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(60, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // TotpCodeEntry
            // 
            this.AcceptButton = this.OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(293, 153);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.labelError);
            this.Controls.Add(this.textCode);
            this.Controls.Add(this.labelPrompt);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TotpCodeEntry";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Payment Gateway Swipe Verification";
            this.Shown += new System.EventHandler(this.TotpCodeEntry_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
