namespace DropPrintCS
{
    partial class SelectProfile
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
            this.labelProfile = new System.Windows.Forms.Label();
            this.cmbProfiles = new System.Windows.Forms.ComboBox();
            this.labelCopies = new System.Windows.Forms.Label();
            this.updCopies = new System.Windows.Forms.NumericUpDown();
            this.chkShowPreview = new System.Windows.Forms.CheckBox();
            this.labelPaperTray = new System.Windows.Forms.Label();
            this.txtPaperTray = new System.Windows.Forms.TextBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.updCopies)).BeginInit();
            this.SuspendLayout();
            // 
            // labelProfile
            // 
            this.labelProfile.AutoSize = true;
            this.labelProfile.Location = new System.Drawing.Point(12, 15);
            this.labelProfile.Name = "labelProfile";
            this.labelProfile.Size = new System.Drawing.Size(39, 13);
            this.labelProfile.TabIndex = 0;
            this.labelProfile.Text = "Profile:";
            // 
            // cmbProfiles
            // 
            this.cmbProfiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProfiles.FormattingEnabled = true;
            this.cmbProfiles.Location = new System.Drawing.Point(90, 12);
            this.cmbProfiles.Name = "cmbProfiles";
            this.cmbProfiles.Size = new System.Drawing.Size(180, 21);
            this.cmbProfiles.TabIndex = 1;
            // 
            // labelCopies
            // 
            this.labelCopies.AutoSize = true;
            this.labelCopies.Location = new System.Drawing.Point(12, 44);
            this.labelCopies.Name = "labelCopies";
            this.labelCopies.Size = new System.Drawing.Size(42, 13);
            this.labelCopies.TabIndex = 2;
            this.labelCopies.Text = "Copies:";
            // 
            // updCopies
            // 
            this.updCopies.Location = new System.Drawing.Point(90, 42);
            this.updCopies.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.updCopies.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.updCopies.Name = "updCopies";
            this.updCopies.Size = new System.Drawing.Size(60, 20);
            this.updCopies.TabIndex = 3;
            this.updCopies.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // chkShowPreview
            // 
            this.chkShowPreview.AutoSize = true;
            this.chkShowPreview.Location = new System.Drawing.Point(90, 70);
            this.chkShowPreview.Name = "chkShowPreview";
            this.chkShowPreview.Size = new System.Drawing.Size(92, 17);
            this.chkShowPreview.TabIndex = 4;
            this.chkShowPreview.Text = "Show preview";
            this.chkShowPreview.UseVisualStyleBackColor = true;
            // 
            // labelPaperTray
            // 
            this.labelPaperTray.AutoSize = true;
            this.labelPaperTray.Location = new System.Drawing.Point(12, 99);
            this.labelPaperTray.Name = "labelPaperTray";
            this.labelPaperTray.Size = new System.Drawing.Size(59, 13);
            this.labelPaperTray.TabIndex = 5;
            this.labelPaperTray.Text = "Paper tray:";
            // 
            // txtPaperTray
            // 
            this.txtPaperTray.Location = new System.Drawing.Point(90, 96);
            this.txtPaperTray.Name = "txtPaperTray";
            this.txtPaperTray.Size = new System.Drawing.Size(180, 20);
            this.txtPaperTray.TabIndex = 6;
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(114, 130);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 7;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(195, 130);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 8;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // SelectProfile
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(284, 165);
            this.Controls.Add(this.labelProfile);
            this.Controls.Add(this.cmbProfiles);
            this.Controls.Add(this.labelCopies);
            this.Controls.Add(this.updCopies);
            this.Controls.Add(this.chkShowPreview);
            this.Controls.Add(this.labelPaperTray);
            this.Controls.Add(this.txtPaperTray);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectProfile";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select profile";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.SelectProfile_Load);
            ((System.ComponentModel.ISupportInitialize)(this.updCopies)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelProfile;
        private System.Windows.Forms.ComboBox cmbProfiles;
        private System.Windows.Forms.Label labelCopies;
        private System.Windows.Forms.NumericUpDown updCopies;
        private System.Windows.Forms.CheckBox chkShowPreview;
        private System.Windows.Forms.Label labelPaperTray;
        private System.Windows.Forms.TextBox txtPaperTray;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;
    }
}
