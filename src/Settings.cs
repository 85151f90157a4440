/*
 * Settings dialog that reads the application's options from the current user's registry key on
 * Load, lets the user edit them, and saves the edits only when OK passes FindErrors. The
 * constructor fills both profile drop-downs from the caller's list before Load runs, so Load can
 * select a saved profile only if it is in that list. OK also adds or removes the per-user Run
 * entry for autostart, rebuilds the service client through DropZoneCS.InitClient and copies the
 * e-mail flag to JobsDispatcher. The connection test builds a temporary client from the typed
 * values and then restores the previous one. Window position is restored on Load and saved on
 * every close, under the same key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace DropPrintCS
{
    public class Settings : Form
    {
        /// <summary>
        /// Set by the constructor when a non-blank profile name is passed; otherwise it stays null.
        /// </summary>
        private string SelectedProfile
        {
            get;
            set;
        }
        /// <summary>
        /// Owns the ToolTip created in InitializeComponent, so disposing it in Dispose releases the
        /// tooltip too.
        /// </summary>
        private IContainer components = null;
        private Panel panel1;       
        private CheckBox chkMonitorFolder;
        private Panel panelMonitoredFolder;
        private Label label8;
        private NumericUpDown updDelaySeconds;
        private Button btnSetInputFolder;
        private Label label3;
        private TextBox txtMonitoredFolder;
        private Panel panelLog;
        private Button btnErase;
        private Button btnOpenLog;
        private Label label7;
        private Label label6;
        private TextBox txtLogName;
        private Button btnLogFolder;
        private TextBox txtLogFolder;
        private ComboBox cmbType;
        private Label label2;
        private CheckBox chkDisableLog;
        private CheckBox chkShowDropZone;
        private Label label4;
        private ComboBox cmbProfiles;
        private Panel panel4;
        private Panel panel3;
        private Label label5;
        private CheckBox chkAutoStartApp;
        private Button button_OK;
        private CheckBox chkParseSubfolders;
        private ToolTip toolTip1;
        private ComboBox cmbFolderProfile;
        private Label label9;
        private Button bTestConnection;
        private Label label13;
        private TextBox txtServiceUrl;
        private TextBox txtPassword;
        private Label label10;
        private TextBox txtUserName;
        private Label label11;
        private Label label12;
        private Panel panel5;
        private NumericUpDown updProcessingTimeout;
        private Label label14;
        private Label label15;
        private ComboBox comboBox_MaxThreads;
        private Label label16;
        private Panel panel2;
        private CheckBox chkAskProfile;
        private ComboBox cmbLang;
        private Label label1;
        private Button btnEmailSettings;
        private CheckBox chkSendByEmail;

        /// <summary>
        /// Both parameters are optional. A null or empty list leaves the profile drop-downs
        /// unfilled by this code, and a blank profile leaves SelectedProfile unset.
        /// </summary>
        public Settings(string profile = "", List<string> profiles = null)
        {
            InitializeComponent();

            if (profiles != null && profiles.Any())
            {
                // SetArrayToComboBox clears each combo before adding, so calling it again replaces
                // the items instead of appending to them.
                SetArrayToComboBox(profiles.ToArray(), ref cmbProfiles);
                SetArrayToComboBox(profiles.ToArray(), ref cmbFolderProfile);
            }
            if (!string.IsNullOrWhiteSpace(profile))
            {
                this.SelectedProfile = profile;
            }
        }

        private void Settings_Load(object sender, EventArgs e)
        {
            // The window position is restored from the same application key that the values below
            // are read from.
            WindowsPosition.LoadPosition(Properties.Resources.RegistryKey +
                Properties.Resources.AppName, "SettingsPosition", this);

            // CreateSubKey opens the key, or creates it on first run, so each GetValue below falls
            // back to its default when nothing has been saved yet.
            using (RegistryKey appKey = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey +
                Properties.Resources.AppName))
            {
                string maxThreads = appKey.GetValue("MaxThreads", "1").ToString();
                comboBox_MaxThreads.Text = string.IsNullOrWhiteSpace(maxThreads) ? "1" : maxThreads;
                // Autostart
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // The box is ticked only when the Run entry names a file that exists. A missing
                // entry, or a path to a deleted file, leaves it unticked.
                string existingPath = rk.GetValue(Properties.Resources.AppName, "").ToString();
                rk.Close();
                this.chkAutoStartApp.Checked = File.Exists(existingPath);

                // Booleans come back as text because OK stores them with SetValue(bool), which
                // writes their string form. Lower-casing makes a stored "True" compare equal to
                // "true".
                this.chkAskProfile.Checked = appKey.GetValue("AskForProfile", "false").ToString().ToLower() == "true";
                this.chkShowDropZone.Checked = appKey.GetValue("ShowDropZone", "true").ToString().ToLower() == "true";
                // Language is stored by OK as an integer index into the three resource-loaded
                // language entries.
                this.cmbLang.SelectedIndex = Convert.ToInt32(appKey.GetValue("Language", "0").ToString());

                string defaultProfile = appKey.GetValue("DefaultProfile", "default").ToString();
                defaultProfile = (string.IsNullOrWhiteSpace(defaultProfile) ? "default" : defaultProfile);

                // If the saved default profile is not in the constructor's list, the code falls
                // back to "default" when that exists. If neither is in the list, nothing is
                // selected.
                if (this.cmbProfiles.Items.Contains(defaultProfile))
                {
                    this.cmbProfiles.Text = defaultProfile;
                }
                else
                {
                    if (this.cmbProfiles.Items.Contains("default"))
                    {
                        this.cmbProfiles.Text = "default";
                        // This is written at once, even if the dialog is later closed without OK,
                        // so the registry stops naming a profile that is not in the list.
                        appKey.SetValue("DefaultProfile", "default");
                    }                    
                }

                string folderProfile = appKey.GetValue("FolderProfile", "default").ToString();
                folderProfile = (string.IsNullOrWhiteSpace(folderProfile) ? "default" : folderProfile);

                // Unlike the default profile, a missing folder profile is neither replaced nor
                // written back. The combo stays unselected, and FindErrors rejects that if
                // monitoring is on.
                if (this.cmbFolderProfile.Items.Contains(folderProfile))
                {
                    this.cmbFolderProfile.Text = folderProfile;   
                }

                this.chkDisableLog.Checked = appKey.GetValue("DisableLog", "false").ToString().ToLower() == "true";
                // Called directly because the designer starts the box checked, and setting Checked
                // to the value it already has raises no CheckedChanged. Without this, panelLog
                // could stay enabled while logging is disabled.
                chkDisableLog_CheckedChanged(null, EventArgs.Empty);
                // An unparsable or out-of-range stored index falls back to the first log type.
                try { this.cmbType.SelectedIndex = Convert.ToInt32(appKey.GetValue("LogType", "1").ToString()); }
                catch { this.cmbType.SelectedIndex = 0; }

                // The default log folder is the common application data folder plus two
                // resource-named subfolders.
                this.txtLogFolder.Text = appKey.GetValue("LogFolder", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    Properties.Resources.BasicComponent,
                    Properties.Resources.AppName)).ToString();
                this.txtLogName.Text = appKey.GetValue("LogName", "Log").ToString();

                this.chkSendByEmail.Checked = appKey.GetValue("SendByEmail", "false").ToString().ToLower() == "true";
                // Same reason as for the log box: the box starts unchecked, so loading "false"
                // raises no event, and the button's enabled state must still be set.
                chkSendByEmailCheckedChanged();

                this.chkMonitorFolder.Checked = appKey.GetValue("IsMonitoredFolder", "false").ToString().ToLower() == "true";
                this.txtMonitoredFolder.Text = appKey.GetValue("MonitoredFolder", "").ToString();
                this.chkParseSubfolders.Checked = appKey.GetValue("ParseSubfolders", "false").ToString().ToLower() == "true";
                // The stored number must lie in the control's range, 0 to 999 for the delay and 1
                // to 1000 for the timeout, or setting Value throws.
                this.updDelaySeconds.Value = Convert.ToInt32(appKey.GetValue("DelaySeconds", "0").ToString());

                this.updProcessingTimeout.Value = Convert.ToInt32(appKey.GetValue("ProcessingTimeout", "120").ToString());

                this.txtServiceUrl.Text = appKey.GetValue("ServiceUrl", "https://localhost:8007/PDFPrintServiceCSSOAP").ToString();
                this.txtUserName.Text = appKey.GetValue("UserName", "admin").ToString();
                // "as string" yields null if the stored value is not text. A null or empty
                // password uses a built-in default instead of being decrypted. Decrypt must use
                // the same passphrase that OK passes to Encrypt.
                string pwd = appKey.GetValue("Password", "") as string;
                this.txtPassword.Text = !string.IsNullOrEmpty(pwd) ? StringCipher.Decrypt(pwd, "secretphrase") : "pdfprint";
            }
            // The designer opens the form TopMost. From here on it stacks like an ordinary window.
            this.TopMost = false;
        }
        /// <summary>
        /// Replaces the combo's items with the given strings. When saveValue is set, it reselects
        /// oldValue if oldValue is still among them. cb is passed by ref, but only its contents
        /// change.
        /// </summary>
        private static void SetArrayToComboBox(IEnumerable<string> array, ref ComboBox cb, bool saveValue = true, string oldValue = "")
        {
            cb.Items.Clear();
            foreach (string a in array)
            {
                cb.Items.Add(a);
            }
            if (saveValue)
            {
                if (cb.Items.Contains(oldValue))
                    cb.Text = oldValue;
            }
        }
        private void Settings_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, including closes that do not go through OK, so the position is
            // kept even when the settings are not saved.
            WindowsPosition.SavePosition(Properties.Resources.RegistryKey +
                Properties.Resources.AppName, "SettingsPosition", this);
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // Validation may create the monitored folder. On any error nothing is written and the
            // dialog stays open.
            if (this.FindErrors())
                return;

            using (RegistryKey appKey = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey +
                Properties.Resources.AppName))
            {
                // Bools and the NumericUpDown decimals are stored as strings, while the two
                // selected indexes are stored as integers. Load converts each kind back.
                appKey.SetValue("AskForProfile", this.chkAskProfile.Checked);
                appKey.SetValue("IsMonitoredFolder", this.chkMonitorFolder.Checked);
                appKey.SetValue("ShowDropZone", this.chkShowDropZone.Checked);
                appKey.SetValue("Language", this.cmbLang.SelectedIndex);
                appKey.SetValue("DefaultProfile", this.cmbProfiles.Text);
                appKey.SetValue("FolderProfile", this.cmbFolderProfile.Text);
                appKey.SetValue("DisableLog", this.chkDisableLog.Checked);
                appKey.SetValue("LogType", this.cmbType.SelectedIndex);
                appKey.SetValue("LogFolder", this.txtLogFolder.Text);
                appKey.SetValue("LogName", string.IsNullOrWhiteSpace(this.txtLogName.Text) ? "Log" : this.txtLogName.Text);
                appKey.SetValue("MonitoredFolder", this.txtMonitoredFolder.Text);
                appKey.SetValue("ParseSubfolders", this.chkParseSubfolders.Checked);
                appKey.SetValue("DelaySeconds", this.updDelaySeconds.Value);
                // Stored as the combo's text rather than its index, matching how Load sets Text.
                appKey.SetValue("MaxThreads", this.comboBox_MaxThreads.Text);
                appKey.SetValue("ProcessingTimeout", this.updProcessingTimeout.Value);
                appKey.SetValue("ServiceUrl", this.txtServiceUrl.Text);
                appKey.SetValue("UserName", this.txtUserName.Text);
                // Encrypted with the same passphrase that Load passes to Decrypt.
                appKey.SetValue("Password", StringCipher.Encrypt(this.txtPassword.Text, "secretphrase"));
                appKey.SetValue("SendByEmail", this.chkSendByEmail.Checked);
            }

            // Autostart
            if (this.chkAutoStartApp.Checked)
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // The Run value is the entry assembly's path, which Load later tests with
                // File.Exists.
                rk.SetValue(Properties.Resources.AppName, Assembly.GetEntryAssembly().Location);
                rk.Close();
            }
            else
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // Passing false makes a missing Run value a no-op instead of an exception.
                rk.DeleteValue(Properties.Resources.AppName, false);
                rk.Close();
            }

            // Web Service Client 
            DropZoneCS.InitClient(this.txtServiceUrl.Text, this.txtUserName.Text, this.txtPassword.Text);
            
            // The e-mail flag is pushed straight into JobsDispatcher as well as being saved to the
            // registry above.
            JobsDispatcher.SendByEmail = this.chkSendByEmail.Checked;

            this.Close();
        }

        private void btnErase_Click(object sender, EventArgs e)
        {
            // Empties the log file in place rather than deleting it. A missing file or a failed
            // write is ignored silently.
            string file = Path.Combine(this.txtLogFolder.Text, this.txtLogName.Text + ".txt");
            if (File.Exists(file))
            {
                try
                {
                    File.WriteAllText(file, string.Empty);
                }
                catch { }
            }
        }
        /// <summary>
        /// Opens the log with the shell's associated program. A blank folder and a missing file
        /// each get their own warning, and a failed start shows the exception message.
        /// </summary>
        private void btnOpenLog_Click(object sender, EventArgs e)
        {
            string logPath = this.txtLogFolder.Text;
            if (!string.IsNullOrEmpty(logPath))
            {
                logPath = Path.Combine(logPath, this.txtLogName.Text + ".txt");

                if (File.Exists(logPath))
                {
                    try
                    {
                        Process.Start(logPath);
                    }
                    catch (Exception ex)
                    {
                        MessageBoxEx.Show(this, ex.Message, Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }
                else MessageBoxEx.Show(this, Properties.Resources.mesNoErrors,
                    Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            else MessageBoxEx.Show(this, Properties.Resources.mesFileNotSelected,
                Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        private void btnLogFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    this.txtLogFolder.Text = fbd.SelectedPath;
                }
            }
        }

        private void btnSetInputFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    this.txtMonitoredFolder.Text = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Creates the folder when focus leaves the box, so a typed path exists before OK is
        /// pressed.
        /// </summary>
        private void txtMonitoredFolder_Leave(object sender, EventArgs e)
        {
            CreateDirectory(this.txtMonitoredFolder.Text);
        }

        /// <summary>
        /// Trims the path before both the check and the create. Failures, including a blank path,
        /// are swallowed, so callers must test Directory.Exists themselves, as FindErrors does.
        /// </summary>
        private static void CreateDirectory(string path)
        {
            if (!Directory.Exists(path.Trim()))
            {
                try
                {
                    Directory.CreateDirectory(path.Trim());
                }
                catch { }
            }
        }

        private void chkDisableLog_CheckedChanged(object sender, EventArgs e)
        {
            this.panelLog.Enabled = !this.chkDisableLog.Checked;
        }

        private void chkMonitorFolder_CheckedChanged(object sender, EventArgs e)
        {
            this.panelMonitoredFolder.Enabled = this.chkMonitorFolder.Checked;
        }

        /// <summary>
        /// Returns true when the form must not be saved. It checks only while monitoring is on: the
        /// folder must exist after a create attempt, and a folder profile must be chosen. Focus
        /// moves to the failing control.
        /// </summary>
        private bool FindErrors()
        {
            if (this.chkMonitorFolder.Checked)
            {
                string path = this.txtMonitoredFolder.Text.Trim();
                if (!string.IsNullOrWhiteSpace(path))
                {
                    CreateDirectory(path);
                }

                // A blank path skips creation and then fails here, so an empty entry is reported
                // the same way as a folder that could not be created.
                if (!Directory.Exists(path))
                {
                    MessageBoxEx.Show(this, Properties.Resources.mesCheckMonitoredFolder,
                        Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    this.txtMonitoredFolder.Select();
                    return true;
                }

                if (string.IsNullOrWhiteSpace(this.cmbFolderProfile.Text))
                {
                    MessageBoxEx.Show(this, Properties.Resources.mesSetProfile,
                        Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    this.cmbFolderProfile.Select();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the values currently typed, not the saved ones; clearing Client first forces
        /// InitClient to build a fresh client from them. The program's client is put back
        /// afterwards: only OK makes the typed values its own.
        /// </summary>
        private void bTestConnection_Click(object sender, EventArgs e)
        {
            var savedClient = DropZoneCS.Client;
            DropZoneCS.Client = null;
            DropZoneCS.InitClient(this.txtServiceUrl.Text, this.txtUserName.Text, this.txtPassword.Text);
            try
            {
                // Both calls use the temporary client built above. An exception from either one is
                // reported as a connection failure.
                string version = DropZoneCS.Client.GetServerVersion();
                int serverhash = DropZoneCS.Client.GetServerHash();
                string message = string.Format("Server information\r\n--------------------\r\nVersion: v{0}\r\nHash: {1}",
                    version,
                    serverhash);

                MessageBoxEx.Show(this, message,
                    Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(this, Properties.Resources.ConnectionFailed + "! \r\n" + ex.Message,
                    Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                DropZoneCS.Client = savedClient;
            }
        }

        private void chkSendByEmail_CheckedChanged(object sender, EventArgs e)
        {
            chkSendByEmailCheckedChanged();
        }
        /// <summary>
        /// Shared by the CheckedChanged handler and by Load, which calls it directly.
        /// </summary>
        private void chkSendByEmailCheckedChanged()
        {
            btnEmailSettings.Enabled = chkSendByEmail.Checked;
        }

        /// <summary>
        /// Launches the external e-mail program with arguments from DropZoneCS, passing this
        /// window's handle and an empty file list. With UseShellExecute false, appPath is run as an
        /// executable, and a start failure shows only the exception message.
        /// </summary>
        private void btnEmailSettings_Click(object sender, EventArgs e)
        {
            string appPath = Program.GetEMailPath();
            string args = DropZoneCS.GetEMailArguments(true, this.Handle, new List<string>(), "");
            var startInfo = new ProcessStartInfo(appPath, args);
            startInfo.UseShellExecute = false;
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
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

        /// <summary>
        /// Load relies on several designer defaults set here: chkDisableLog and chkMonitorFolder
        /// start checked, the timeout spans 1 to 1000 starting at 120, and the form starts TopMost.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Settings));
            this.chkAutoStartApp = new CheckBox();
            this.chkAskProfile = new CheckBox();
            this.cmbLang = new ComboBox();
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.chkMonitorFolder = new CheckBox();
            this.panelMonitoredFolder = new Panel();
            this.cmbFolderProfile = new ComboBox();
            this.label9 = new Label();
            this.chkParseSubfolders = new CheckBox();
            this.label8 = new Label();
            this.updDelaySeconds = new NumericUpDown();
            this.btnSetInputFolder = new Button();
            this.label3 = new Label();
            this.txtMonitoredFolder = new TextBox();
            this.panelLog = new Panel();
            this.btnErase = new Button();
            this.btnOpenLog = new Button();
            this.label7 = new Label();
            this.label6 = new Label();
            this.txtLogName = new TextBox();
            this.btnLogFolder = new Button();
            this.txtLogFolder = new TextBox();
            this.cmbType = new ComboBox();
            this.label2 = new Label();
            this.chkDisableLog = new CheckBox();
            this.chkShowDropZone = new CheckBox();
            this.label4 = new Label();
            this.cmbProfiles = new ComboBox();
            this.panel4 = new Panel();
            this.panel3 = new Panel();
            this.label5 = new Label();
            this.button_OK = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.bTestConnection = new Button();
            this.label13 = new Label();
            this.txtServiceUrl = new TextBox();
            this.txtPassword = new TextBox();
            this.label10 = new Label();
            this.txtUserName = new TextBox();
            this.label11 = new Label();
            this.label12 = new Label();
            this.panel5 = new Panel();
            this.updProcessingTimeout = new NumericUpDown();
            this.label14 = new Label();
            this.label15 = new Label();
            this.comboBox_MaxThreads = new ComboBox();
            this.label16 = new Label();
            this.panel2 = new Panel();
            this.btnEmailSettings = new Button();
            this.chkSendByEmail = new CheckBox();
            this.panelMonitoredFolder.SuspendLayout();
            ((ISupportInitialize)(this.updDelaySeconds)).BeginInit();
            this.panelLog.SuspendLayout();
            ((ISupportInitialize)(this.updProcessingTimeout)).BeginInit();
            this.SuspendLayout();
            // 
            // chkAutoStartApp
            // 
            resources.ApplyResources(this.chkAutoStartApp, "chkAutoStartApp");
            this.chkAutoStartApp.Name = "chkAutoStartApp";
            this.chkAutoStartApp.UseVisualStyleBackColor = true;
            // 
            // chkAskProfile
            // 
            resources.ApplyResources(this.chkAskProfile, "chkAskProfile");
            this.chkAskProfile.Name = "chkAskProfile";
            this.chkAskProfile.UseVisualStyleBackColor = true;
            // 
            // cmbLang
            // 
            this.cmbLang.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbLang.FormattingEnabled = true;
            this.cmbLang.Items.AddRange(new object[] {
                resources.GetString("cmbLang.Items"),
                resources.GetString("cmbLang.Items1"),
                resources.GetString("cmbLang.Items2")});
            resources.ApplyResources(this.cmbLang, "cmbLang");
            this.cmbLang.Name = "cmbLang";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // chkMonitorFolder
            // 
            resources.ApplyResources(this.chkMonitorFolder, "chkMonitorFolder");
            this.chkMonitorFolder.Checked = true;
            this.chkMonitorFolder.CheckState = CheckState.Checked;
            this.chkMonitorFolder.ForeColor = Color.FromArgb(64, 64, 64);
            this.chkMonitorFolder.Name = "chkMonitorFolder";
            this.chkMonitorFolder.UseVisualStyleBackColor = true;
            this.chkMonitorFolder.CheckedChanged += new EventHandler(this.chkMonitorFolder_CheckedChanged);
            // 
            // panelMonitoredFolder
            // 
            this.panelMonitoredFolder.Controls.Add(this.cmbFolderProfile);
            this.panelMonitoredFolder.Controls.Add(this.label9);
            this.panelMonitoredFolder.Controls.Add(this.chkParseSubfolders);
            this.panelMonitoredFolder.Controls.Add(this.label8);
            this.panelMonitoredFolder.Controls.Add(this.updDelaySeconds);
            this.panelMonitoredFolder.Controls.Add(this.btnSetInputFolder);
            this.panelMonitoredFolder.Controls.Add(this.label3);
            this.panelMonitoredFolder.Controls.Add(this.txtMonitoredFolder);
            resources.ApplyResources(this.panelMonitoredFolder, "panelMonitoredFolder");
            this.panelMonitoredFolder.Name = "panelMonitoredFolder";
            // 
            // cmbFolderProfile
            // 
            this.cmbFolderProfile.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbFolderProfile.FormattingEnabled = true;
            resources.ApplyResources(this.cmbFolderProfile, "cmbFolderProfile");
            this.cmbFolderProfile.Name = "cmbFolderProfile";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // chkParseSubfolders
            // 
            resources.ApplyResources(this.chkParseSubfolders, "chkParseSubfolders");
            this.chkParseSubfolders.Name = "chkParseSubfolders";
            this.chkParseSubfolders.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.ForeColor = Color.FromArgb(30, 30, 30);
            this.label8.Name = "label8";
            // 
            // updDelaySeconds
            // 
            resources.ApplyResources(this.updDelaySeconds, "updDelaySeconds");
            this.updDelaySeconds.Maximum = 999;
            this.updDelaySeconds.Name = "updDelaySeconds";
            // 
            // btnSetInputFolder
            // 
            resources.ApplyResources(this.btnSetInputFolder, "btnSetInputFolder");
            this.btnSetInputFolder.Name = "btnSetInputFolder";
            this.toolTip1.SetToolTip(this.btnSetInputFolder, resources.GetString("btnSetInputFolder.ToolTip"));
            this.btnSetInputFolder.UseVisualStyleBackColor = true;
            this.btnSetInputFolder.Click += new EventHandler(this.btnSetInputFolder_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // txtMonitoredFolder
            // 
            resources.ApplyResources(this.txtMonitoredFolder, "txtMonitoredFolder");
            this.txtMonitoredFolder.Name = "txtMonitoredFolder";
            this.txtMonitoredFolder.Leave += new EventHandler(this.txtMonitoredFolder_Leave);
            // 
            // panelLog
            // 
            this.panelLog.Controls.Add(this.btnErase);
            this.panelLog.Controls.Add(this.btnOpenLog);
            this.panelLog.Controls.Add(this.label7);
            this.panelLog.Controls.Add(this.label6);
            this.panelLog.Controls.Add(this.txtLogName);
            this.panelLog.Controls.Add(this.btnLogFolder);
            this.panelLog.Controls.Add(this.txtLogFolder);
            this.panelLog.Controls.Add(this.cmbType);
            this.panelLog.Controls.Add(this.label2);
            resources.ApplyResources(this.panelLog, "panelLog");
            this.panelLog.Name = "panelLog";
            // 
            // btnErase
            // 
            resources.ApplyResources(this.btnErase, "btnErase");
            this.btnErase.Name = "btnErase";
            this.toolTip1.SetToolTip(this.btnErase, resources.GetString("btnErase.ToolTip"));
            this.btnErase.UseVisualStyleBackColor = true;
            this.btnErase.Click += new EventHandler(this.btnErase_Click);
            // 
            // btnOpenLog
            // 
            resources.ApplyResources(this.btnOpenLog, "btnOpenLog");
            this.btnOpenLog.Name = "btnOpenLog";
            this.toolTip1.SetToolTip(this.btnOpenLog, resources.GetString("btnOpenLog.ToolTip"));
            this.btnOpenLog.UseVisualStyleBackColor = true;
            this.btnOpenLog.Click += new EventHandler(this.btnOpenLog_Click);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // txtLogName
            // 
            resources.ApplyResources(this.txtLogName, "txtLogName");
            this.txtLogName.Name = "txtLogName";
            // 
            // btnLogFolder
            // 
            resources.ApplyResources(this.btnLogFolder, "btnLogFolder");
            this.btnLogFolder.Name = "btnLogFolder";
            this.toolTip1.SetToolTip(this.btnLogFolder, resources.GetString("btnLogFolder.ToolTip"));
            this.btnLogFolder.UseVisualStyleBackColor = true;
            this.btnLogFolder.Click += new EventHandler(this.btnLogFolder_Click);
            // 
            // txtLogFolder
            // 
            resources.ApplyResources(this.txtLogFolder, "txtLogFolder");
            this.txtLogFolder.Name = "txtLogFolder";
            this.txtLogFolder.ReadOnly = true;
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Items.AddRange(new object[] {
                resources.GetString("cmbType.Items"),
                resources.GetString("cmbType.Items1")});
            resources.ApplyResources(this.cmbType, "cmbType");
            this.cmbType.Name = "cmbType";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // chkDisableLog
            // 
            resources.ApplyResources(this.chkDisableLog, "chkDisableLog");
            this.chkDisableLog.Checked = true;
            this.chkDisableLog.CheckState = CheckState.Checked;
            this.chkDisableLog.ForeColor = Color.FromArgb(64, 64, 64);
            this.chkDisableLog.Name = "chkDisableLog";
            this.chkDisableLog.UseVisualStyleBackColor = true;
            this.chkDisableLog.CheckedChanged += new EventHandler(this.chkDisableLog_CheckedChanged);
            // 
            // chkShowDropZone
            // 
            resources.ApplyResources(this.chkShowDropZone, "chkShowDropZone");
            this.chkShowDropZone.Name = "chkShowDropZone";
            this.chkShowDropZone.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cmbProfiles
            // 
            this.cmbProfiles.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbProfiles.FormattingEnabled = true;
            resources.ApplyResources(this.cmbProfiles, "cmbProfiles");
            this.cmbProfiles.Name = "cmbProfiles";
            // 
            // panel4
            // 
            this.panel4.BorderStyle = BorderStyle.FixedSingle;
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // panel3
            // 
            this.panel3.BorderStyle = BorderStyle.FixedSingle;
            this.panel3.ForeColor = Color.Black;
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.ForeColor = Color.FromArgb(64, 64, 64);
            this.label5.Name = "label5";
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new EventHandler(this.button_OK_Click);
            // 
            // bTestConnection
            // 
            resources.ApplyResources(this.bTestConnection, "bTestConnection");
            this.bTestConnection.Name = "bTestConnection";
            this.bTestConnection.UseVisualStyleBackColor = true;
            this.bTestConnection.Click += new EventHandler(this.bTestConnection_Click);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // txtServiceUrl
            // 
            resources.ApplyResources(this.txtServiceUrl, "txtServiceUrl");
            this.txtServiceUrl.Name = "txtServiceUrl";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // txtUserName
            // 
            resources.ApplyResources(this.txtUserName, "txtUserName");
            this.txtUserName.Name = "txtUserName";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.ForeColor = Color.FromArgb(64, 64, 64);
            this.label12.Name = "label12";
            // 
            // panel5
            // 
            this.panel5.BorderStyle = BorderStyle.FixedSingle;
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            // 
            // updProcessingTimeout
            // 
            resources.ApplyResources(this.updProcessingTimeout, "updProcessingTimeout");
            this.updProcessingTimeout.Maximum = 1000;
            this.updProcessingTimeout.Minimum = 1;
            this.updProcessingTimeout.Name = "updProcessingTimeout";
            this.updProcessingTimeout.Value = 120;
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // comboBox_MaxThreads
            // 
            this.comboBox_MaxThreads.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox_MaxThreads.FormattingEnabled = true;
            this.comboBox_MaxThreads.Items.AddRange(new object[] {
                resources.GetString("comboBox_MaxThreads.Items"),
                resources.GetString("comboBox_MaxThreads.Items1"),
                resources.GetString("comboBox_MaxThreads.Items2"),
                resources.GetString("comboBox_MaxThreads.Items3"),
                resources.GetString("comboBox_MaxThreads.Items4"),
                resources.GetString("comboBox_MaxThreads.Items5"),
                resources.GetString("comboBox_MaxThreads.Items6"),
                resources.GetString("comboBox_MaxThreads.Items7"),
                resources.GetString("comboBox_MaxThreads.Items8"),
                resources.GetString("comboBox_MaxThreads.Items9")});
            resources.ApplyResources(this.comboBox_MaxThreads, "comboBox_MaxThreads");
            this.comboBox_MaxThreads.Name = "comboBox_MaxThreads";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.ForeColor = Color.FromArgb(64, 64, 64);
            this.label16.Name = "label16";
            // 
            // panel2
            // 
            this.panel2.BorderStyle = BorderStyle.FixedSingle;
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // btnEmailSettings
            // 
            resources.ApplyResources(this.btnEmailSettings, "btnEmailSettings");
            this.btnEmailSettings.Name = "btnEmailSettings";
            this.btnEmailSettings.UseVisualStyleBackColor = true;
            this.btnEmailSettings.Click += new EventHandler(this.btnEmailSettings_Click);
            // 
            // chkSendByEmail
            // 
            resources.ApplyResources(this.chkSendByEmail, "chkSendByEmail");
            this.chkSendByEmail.Name = "chkSendByEmail";
            this.chkSendByEmail.UseVisualStyleBackColor = true;
            this.chkSendByEmail.CheckedChanged += new EventHandler(this.chkSendByEmail_CheckedChanged);
            // 
            // Settings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.btnEmailSettings);
            this.Controls.Add(this.chkSendByEmail);
            this.Controls.Add(this.updProcessingTimeout);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.comboBox_MaxThreads);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.bTestConnection);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.txtServiceUrl);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.chkAutoStartApp);
            this.Controls.Add(this.cmbProfiles);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.chkAskProfile);
            this.Controls.Add(this.panelMonitoredFolder);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.chkMonitorFolder);
            this.Controls.Add(this.cmbLang);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.chkShowDropZone);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkDisableLog);
            this.Controls.Add(this.panelLog);
            this.Controls.Add(this.panel3);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Settings";
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(this.Settings_FormClosing);
            this.Load += new EventHandler(this.Settings_Load);
            this.panelMonitoredFolder.ResumeLayout(false);
            this.panelMonitoredFolder.PerformLayout();
            ((ISupportInitialize)(this.updDelaySeconds)).EndInit();
            this.panelLog.ResumeLayout(false);
            this.panelLog.PerformLayout();
            ((ISupportInitialize)(this.updProcessingTimeout)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
