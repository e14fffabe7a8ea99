namespace PaymentGatewaySwipe
{
    partial class Options
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Options));
            this.labelUsername = new System.Windows.Forms.Label();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.checkBoxOrderInfo = new System.Windows.Forms.CheckBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.checkBoxMdf = new System.Windows.Forms.CheckBox();
            this.textBoxReceiptNumber = new System.Windows.Forms.TextBox();
            this.labelReceiptNumber = new System.Windows.Forms.Label();
            this.labelType = new System.Windows.Forms.Label();
            this.comboBoxType = new System.Windows.Forms.ComboBox();
            this.printerBox = new System.Windows.Forms.ComboBox();
            this.labelPrinter = new System.Windows.Forms.Label();
            this.checkBoxESign = new System.Windows.Forms.CheckBox();
            this.textboxNickname = new System.Windows.Forms.TextBox();
            this.labelNickname = new System.Windows.Forms.Label();
            this.checkBoxAcceptEMV = new System.Windows.Forms.CheckBox();
            this.checkBoxRequireLevelTwoFields = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanelOptions = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelUsername
            // 
            this.labelUsername.AutoSize = true;
            this.labelUsername.Location = new System.Drawing.Point(23, 18);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(55, 13);
            this.labelUsername.TabIndex = 0;
            this.labelUsername.Text = "Username";
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Location = new System.Drawing.Point(131, 15);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(100, 20);
            this.textBoxUsername.TabIndex = 0;
            // 
            // checkBoxOrderInfo
            // 
            this.checkBoxOrderInfo.AutoSize = true;
            this.checkBoxOrderInfo.Location = new System.Drawing.Point(2, 52);
            this.checkBoxOrderInfo.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxOrderInfo.Name = "checkBoxOrderInfo";
            this.checkBoxOrderInfo.Size = new System.Drawing.Size(256, 17);
            this.checkBoxOrderInfo.TabIndex = 8;
            this.checkBoxOrderInfo.Text = "Prompt for additional Card Information after swipe";
            this.checkBoxOrderInfo.UseVisualStyleBackColor = true;
            this.checkBoxOrderInfo.CheckedChanged += new System.EventHandler(this.checkBoxOrderInfo_CheckedChanged);
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(302, 368);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 13;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // checkBoxMdf
            // 
            this.checkBoxMdf.AutoSize = true;
            this.checkBoxMdf.Location = new System.Drawing.Point(2, 27);
            this.checkBoxMdf.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxMdf.Name = "checkBoxMdf";
            this.checkBoxMdf.Size = new System.Drawing.Size(241, 17);
            this.checkBoxMdf.TabIndex = 6;
            this.checkBoxMdf.Text = "Prompt for Merchant defined fields after swipe";
            this.checkBoxMdf.UseVisualStyleBackColor = true;
            // 
            // textBoxReceiptNumber
            // 
            this.textBoxReceiptNumber.Location = new System.Drawing.Point(131, 67);
            this.textBoxReceiptNumber.Name = "textBoxReceiptNumber";
            this.textBoxReceiptNumber.Size = new System.Drawing.Size(31, 20);
            this.textBoxReceiptNumber.TabIndex = 2;
            // 
            // labelReceiptNumber
            // 
            this.labelReceiptNumber.AutoSize = true;
            this.labelReceiptNumber.Location = new System.Drawing.Point(23, 70);
            this.labelReceiptNumber.Name = "labelReceiptNumber";
            this.labelReceiptNumber.Size = new System.Drawing.Size(66, 13);
            this.labelReceiptNumber.TabIndex = 2;
            this.labelReceiptNumber.Text = "# of receipts";
            // 
            // labelType
            // 
            this.labelType.AutoSize = true;
            this.labelType.Location = new System.Drawing.Point(23, 96);
            this.labelType.Name = "labelType";
            this.labelType.Size = new System.Drawing.Size(31, 13);
            this.labelType.TabIndex = 3;
            this.labelType.Text = "Type";
            // 
            // comboBoxType
            // 
            this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxType.FormattingEnabled = true;
            this.comboBoxType.Location = new System.Drawing.Point(131, 93);
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.Size = new System.Drawing.Size(100, 21);
            this.comboBoxType.TabIndex = 3;
            // 
            // printerBox
            // 
            this.printerBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.printerBox.FormattingEnabled = true;
            this.printerBox.Location = new System.Drawing.Point(131, 120);
            this.printerBox.Name = "printerBox";
            this.printerBox.Size = new System.Drawing.Size(172, 21);
            this.printerBox.TabIndex = 4;
            // 
            // labelPrinter
            // 
            this.labelPrinter.AutoSize = true;
            this.labelPrinter.Location = new System.Drawing.Point(23, 128);
            this.labelPrinter.Name = "labelPrinter";
            this.labelPrinter.Size = new System.Drawing.Size(37, 13);
            this.labelPrinter.TabIndex = 4;
            this.labelPrinter.Text = "Printer";
            // 
            // checkBoxESign
            // 
            this.checkBoxESign.AutoSize = true;
            this.checkBoxESign.Location = new System.Drawing.Point(2, 2);
            this.checkBoxESign.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxESign.Name = "checkBoxESign";
            this.checkBoxESign.Size = new System.Drawing.Size(184, 17);
            this.checkBoxESign.TabIndex = 5;
            this.checkBoxESign.Text = "Accept e-signature from customer";
            this.checkBoxESign.UseVisualStyleBackColor = true;
            // 
            // textboxNickname
            // 
            this.textboxNickname.ForeColor = System.Drawing.SystemColors.InactiveCaption;
            this.textboxNickname.Location = new System.Drawing.Point(131, 41);
            this.textboxNickname.Name = "textboxNickname";
            this.textboxNickname.Size = new System.Drawing.Size(100, 20);
            this.textboxNickname.TabIndex = 1;
            this.textboxNickname.Text = "i.e. John's PC";
            this.textboxNickname.GotFocus += new System.EventHandler(this.textBoxNickname_GotFocus);
            this.textboxNickname.LostFocus += new System.EventHandler(this.textBoxNickname_LostFocus);
            // 
            // labelNickname
            // 
            this.labelNickname.AutoSize = true;
            this.labelNickname.Location = new System.Drawing.Point(23, 44);
            this.labelNickname.Name = "labelNickname";
            this.labelNickname.Size = new System.Drawing.Size(103, 13);
            this.labelNickname.TabIndex = 1;
            this.labelNickname.Text = "Computer Nickname";
            // 
            // checkBoxAcceptEMV
            // 
            this.checkBoxAcceptEMV.AutoSize = true;
            this.checkBoxAcceptEMV.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.checkBoxAcceptEMV.Enabled = false;
            this.checkBoxAcceptEMV.Location = new System.Drawing.Point(2, 126);
            this.checkBoxAcceptEMV.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxAcceptEMV.Name = "checkBoxAcceptEMV";
            this.checkBoxAcceptEMV.Size = new System.Drawing.Size(150, 17);
            this.checkBoxAcceptEMV.TabIndex = 12;
            this.checkBoxAcceptEMV.Text = "Accept EMV Transactions";
            this.checkBoxAcceptEMV.UseVisualStyleBackColor = true;
            // 
            // checkBoxRequireLevelTwoFields
            // 
            this.checkBoxRequireLevelTwoFields.AutoSize = true;
            this.checkBoxRequireLevelTwoFields.Location = new System.Drawing.Point(2, 77);
            this.checkBoxRequireLevelTwoFields.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxRequireLevelTwoFields.Name = "checkBoxRequireLevelTwoFields";
            this.checkBoxRequireLevelTwoFields.Padding = new System.Windows.Forms.Padding(33, 0, 0, 3);
            this.checkBoxRequireLevelTwoFields.Size = new System.Drawing.Size(229, 20);
            this.checkBoxRequireLevelTwoFields.TabIndex = 9;
            this.checkBoxRequireLevelTwoFields.Text = "Prompt for Level II Fields after swipe";
            this.checkBoxRequireLevelTwoFields.UseVisualStyleBackColor = true;
            this.checkBoxRequireLevelTwoFields.Visible = false;
            this.checkBoxRequireLevelTwoFields.CheckedChanged += new System.EventHandler(this.checkBoxRequireLevelTwoFields_CheckedChanged);
            // 
            // tableLayoutPanelOptions
            // 
            this.tableLayoutPanelOptions.ColumnCount = 1;
            this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOptions.Controls.Add(this.checkBoxESign, 0, 0);
            this.tableLayoutPanelOptions.Controls.Add(this.checkBoxMdf, 0, 1);
            this.tableLayoutPanelOptions.Controls.Add(this.checkBoxOrderInfo, 0, 2);
            this.tableLayoutPanelOptions.Controls.Add(this.checkBoxRequireLevelTwoFields, 0, 3);
            this.tableLayoutPanelOptions.Controls.Add(this.checkBoxAcceptEMV, 0, 4);
            this.tableLayoutPanelOptions.Location = new System.Drawing.Point(26, 167);
            this.tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
            this.tableLayoutPanelOptions.RowCount = 5;
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanelOptions.Size = new System.Drawing.Size(310, 150);
            this.tableLayoutPanelOptions.TabIndex = 6;
            // 
            // Options
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(399, 406);
            this.Controls.Add(this.tableLayoutPanelOptions);
            this.Controls.Add(this.textboxNickname);
            this.Controls.Add(this.labelNickname);
            this.Controls.Add(this.labelPrinter);
            this.Controls.Add(this.printerBox);
            this.Controls.Add(this.comboBoxType);
            this.Controls.Add(this.labelType);
            this.Controls.Add(this.labelReceiptNumber);
            this.Controls.Add(this.textBoxReceiptNumber);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.textBoxUsername);
            this.Controls.Add(this.labelUsername);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Options";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Payment Gateway Swipe Options";
            this.Load += new System.EventHandler(this.Options_Load);
            this.tableLayoutPanelOptions.ResumeLayout(false);
            this.tableLayoutPanelOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelUsername;
        private System.Windows.Forms.TextBox textBoxUsername;
        private System.Windows.Forms.CheckBox checkBoxOrderInfo;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.CheckBox checkBoxMdf;
        private System.Windows.Forms.TextBox textBoxReceiptNumber;
        private System.Windows.Forms.Label labelReceiptNumber;
        private System.Windows.Forms.Label labelType;
        private System.Windows.Forms.ComboBox comboBoxType;
        private System.Windows.Forms.ComboBox printerBox;
        private System.Windows.Forms.Label labelPrinter;
        private System.Windows.Forms.CheckBox checkBoxESign;
        private System.Windows.Forms.TextBox textboxNickname;
        private System.Windows.Forms.Label labelNickname;
        private System.Windows.Forms.CheckBox checkBoxAcceptEMV;
        private System.Windows.Forms.CheckBox checkBoxRequireLevelTwoFields;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOptions;
    }
}
