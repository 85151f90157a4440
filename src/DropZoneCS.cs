/*
 * Shows a small always-on-top drop target and a tray icon. PDF and playlist (.pfl) files dropped
 * on it become print jobs in a JobsDispatcher, and a watched folder can feed the same dispatcher.
 * The constructor reads the per-user registry key, configures the dispatcher and starts its
 * thread, then starts threads for folder monitoring, default-profile download and profile-list
 * refresh. Load builds the static SOAP Client and hands it to the dispatcher; until then the
 * polling loops skip their calls. Background loops poll shouldStop and shouldStopMonitoring, the
 * static Profiles list is shared under its own lock, and UpdateValues reapplies registry settings
 * after the settings dialog closes.
 */
using Microsoft.Win32;
using ProcessingFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace DropPrintCS
{
    public class DropZoneCS : Form
    {
        /// <summary>
        /// Backing store for shouldStopMonitoring; the property setter adds a side effect on the
        /// dispatcher queue, so assign through the property.
        /// </summary>
        private bool _shouldStopMonitoring;

        private ContextMenuStrip mnuMain;
        private ToolStripMenuItem askForProfileToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem monitorTheFolderToolStripMenuItem;
        private ToolStripMenuItem showDropZoneToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem viewLogToolStripMenuItem;
        private ToolStripMenuItem clearLogToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem configurationToolStripMenuItem;
        private ToolStripMenuItem infoToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem exitToolStripMenuItem;
        public Label labelDropTarget;
        private ToolStripMenuItem autoStartToolStripMenuItem;
        private ToolStripMenuItem defaultProfileToolStripMenuItem;
        private ToolTip toolTipDropZone;
        /// <summary>
        /// Handed to the dispatcher in the constructor; SearchSelectedPrinter writes the active
        /// printer into its Text.
        /// </summary>
        public NotifyIcon nif;
        private ToolStripMenuItem sendByEmailToolStripMenuItem;
        private IContainer components = null;

        /// <summary>
        /// Set true when MonitoringFolder starts and false once its single worker thread has ended;
        /// UpdateValues reads it to decide whether an old monitor must be stopped first.
        /// </summary>
        internal bool IsMonitoring { get; set; }
        /// <summary>
        /// The folder worker polls this flag every 500 ms. Setting it to true also clears
        /// dispatcher jobs of kind 1, which is the kind folder monitoring creates, so pending
        /// folder jobs are dropped when monitoring stops. Setting it to false leaves the queue
        /// alone.
        /// </summary>
        internal bool shouldStopMonitoring
        {
            get { return _shouldStopMonitoring; }
            set
            {
                _shouldStopMonitoring = value;
                if (value)
                    JobsDisp.ClearJobs(1);
            }
        }
        /// <summary>
        /// Reads settings and starts the dispatcher and polling threads; the service client is only
        /// created later, in DropZone_Load.
        /// </summary>
        public DropZoneCS()
        {
            InitializeComponent();
            // Subscribed here rather than in InitializeComponent, so exitToolStripMenuItem_Click
            // can detach it again.
            FormClosing += DropZone_FormClosing;
            ToolTipsTimer.Tick += ToolTipsTimer_Tick;
            WindowsPosition.LoadPosition(Properties.Resources.RegistryKey + Properties.Resources.AppName, "", this);
            toolTipDropZone.AutomaticDelay = 1000;
            toolTipDropZone.AutoPopDelay = 5000;
            toolTipDropZone.InitialDelay = 500;
            toolTipDropZone.ReshowDelay = 2000;
            toolTipDropZone.ShowAlways = true;

            // Without a control box the window has no close button, so exit goes through the
            // context menu.
            ControlBox = false;

            JobsDisp.NotifyIcon = nif;
            JobsDisp.MainForm = this;
            // The value read here uses a default of "1". When the key opens, the block below
            // overwrites it with the same value name but a default of "0".
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                JobsDisp.LogType = Convert.ToInt32(rk.GetValue("LogType", "1").ToString());
            }

            // The thread is created but not started yet, because its culture has to be assigned
            // before Start.
            JobsThread = new Thread(JobsDisp.Start);
            #region get values from registry
            string lang = null;
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                if (rk != null)
                {
                    lang = rk.GetValue("Language", "").ToString();
                    // Booleans written through SetValue(bool) are stored as the strings "True" or
                    // "False", which is why every flag is compared after ToLower.
                    _isMonitoredFolder = rk.GetValue("IsMonitoredFolder", "false").ToString().ToLower() == "true";
                    MonitoredFolder = rk.GetValue("MonitoredFolder", "").ToString();
                    ParseSubfolders = rk.GetValue("ParseSubfolders", "false").ToString().ToLower() == "true";
                    // ToInt returns the fallback for blank or unparsable text, so a corrupt value
                    // gives 0 here and 1 for MaxThreads.
                    DelaySeconds = ToInt(rk.GetValue("DelaySeconds", "0").ToString());
                    MaxThreads = ToInt(rk.GetValue("MaxThreads", "1").ToString(), 1);
                    ProcessingTimeout = ToInt(rk.GetValue("ProcessingTimeout", "120").ToString());

                    // A blank stored profile name is replaced with "default", so later code never
                    // sees an empty DefaultProfile from the registry.
                    DefaultProfile = rk.GetValue("DefaultProfile", "default").ToString();
                    DefaultProfile = string.IsNullOrWhiteSpace(DefaultProfile) ? "default" : DefaultProfile;

                    FolderProfile = rk.GetValue("FolderProfile", "default").ToString();
                    FolderProfile = string.IsNullOrWhiteSpace(FolderProfile) ? "default" : FolderProfile;

                    DisableLog = rk.GetValue("DisableLog", "true").ToString().ToLower() == "true";
                    LogType = ToInt(rk.GetValue("LogType", "0").ToString());
                    JobsDisp.IsUsingLog = !DisableLog;
                    JobsDisp.LogType = LogType;
                    // Log file is LogFolder (or CommonApplicationData\BasicComponent\AppName when
                    // unset) combined with LogName plus ".txt", for example "...\Log.txt" by
                    // default.
                    JobsDisp.LogPath = Path.Combine(
                        rk.GetValue("LogFolder",
                            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                Properties.Resources.BasicComponent, Properties.Resources.AppName)).ToString(),
                        rk.GetValue("LogName", "Log").ToString() + ".txt");
                    JobsDisp.NumThreads = MaxThreads;
                    JobsDisp.ProcessingTimeout = ProcessingTimeout;
                }
            }
            // "2" selects German and "1" English; any other value leaves the dispatcher thread
            // with the culture it inherits from the creating thread.
            if (lang == "2")
            {
                var de = new System.Globalization.CultureInfo("de-DE");
                JobsThread.CurrentCulture = de;
                JobsThread.CurrentUICulture = de;
            }
            else if (lang == "1")
            {
                var en = new System.Globalization.CultureInfo("en-US");
                JobsThread.CurrentCulture = en;
                JobsThread.CurrentUICulture = en;
            }
            #endregion

            // Started only after logging, thread count, timeout and culture are all in place, so
            // the first job sees the final settings.
            JobsThread.Start();

            // DownloadedProfile is only filled by the download thread started below, so this call
            // has nothing to show yet. The tray text is refreshed again on tray mouse moves and
            // after a profile dialog.
            SearchSelectedPrinter();

            // Folder monitoring starts at launch only when the stored flag is set; the menu toggle
            // and UpdateValues can start it later.
            if (_isMonitoredFolder)
            {
                MonitoringFolderThread = new Thread(MonitoringFolder);
                MonitoringFolderThread.Start();
            }

            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                // The drop zone may start hidden, leaving only the tray icon.
                Visible = rk.GetValue("ShowDropZone", "true").ToString().ToLower() == "true";
            }

            // Both loops are foreground threads and keep running until shouldStop is set, which
            // DropZone_FormClosing and the exit menu item do.
            var thread = new Thread(DownloadDefaultProfile);
            thread.Start();
            var refreshProfilesThread = new Thread(RefreshProfiles);
            refreshProfilesThread.Start();
        }

        /// <summary>
        /// Reads connection settings, installs the certificate check and creates the shared client
        /// that the polling loops and the dispatcher use.
        /// </summary>
        private void DropZone_Load(object sender, EventArgs e)
        {
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                if (rk != null)
                {
                    // When no URL is stored, a local HTTPS endpoint is used.
                    ServiceUrl = rk.GetValue("ServiceUrl", "https://localhost:8007/PDFPrintServiceCSSOAP").ToString();
                    UserName = rk.GetValue("UserName", "admin").ToString();
                    // The stored password is encrypted text that StringCipher decrypts. An empty
                    // or missing value falls back to a fixed default password.
                    string cryptedPass = rk.GetValue("Password", "") as string;
                    if (!string.IsNullOrEmpty(cryptedPass))
                    {
                        Password = StringCipher.Decrypt(cryptedPass, "secretphrase");
                    }
                    else
                    {
                        Password = "pdfprint";
                    }
                }
            }
            WindowsPosition.LoadPosition(Properties.Resources.RegistryKey + Properties.Resources.AppName, "", this);

            // Process-wide callback: every HTTPS connection made by this process goes through
            // RemoteCertValidation.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertValidation;

            // Client is static, so the polling threads pick up the new instance on their next
            // pass; the dispatcher gets its own reference right after.
            InitClient(ServiceUrl, UserName, Password);
            JobsDisp.Client = Client;
        }

        /// <summary>
        /// Polls the service for profile names about every 1.8 s (nine 200 ms sleeps), checking
        /// shouldStop after each sleep so shutdown waits at most about 200 ms. A failing call is
        /// swallowed and leaves the previous list in place.
        /// </summary>
        public void RefreshProfiles()
        {
            while (true)
            {
                if (Client != null)
                {
                    try
                    {
                        var profiles = Client.GetSettingsCollection();
                        // Profiles doubles as the lock object shared with the menu and the profile
                        // dialogs. Those dialogs hold the lock while shown modally, so a refresh
                        // waits until they close.
                        lock (Profiles)
                        {
                            // The list is cleared and refilled inside the lock, so readers never
                            // see a half-built list; null entries from the service are skipped.
                            Profiles.Clear();
                            foreach (var profile in profiles)
                            {
                                if (profile == null)
                                    continue;
                                Profiles.Add(profile.Name);
                            }
                        }
                    }
                    catch { }
                }

                for (int n = 1; n < 10; n++)
                {
                    Thread.Sleep(200);
                    if (shouldStop)
                        break;
                }
                if (shouldStop)
                    break;
            }
        }

        /// <summary>
        /// Every pass (nine 300 ms sleeps, about 2.7 s) downloads the current DefaultProfile and
        /// decodes its bytes as UTF-8 into DownloadedProfile. A null or empty download and any
        /// exception keep the last good text. A new DefaultProfile chosen from the menu is
        /// therefore used on the next pass.
        /// </summary>
        private void DownloadDefaultProfile()
        {
            for (; ; )
            {
                if (shouldStop)
                    break;
                if (!string.IsNullOrWhiteSpace(DefaultProfile))
                {
                    try
                    {
                        if (Client != null)
                        {
                            var profile = Client.DownloadProfile(DefaultProfile);
                            if (profile != null && profile.Length != 0)
                            {
                                DownloadedProfile = System.Text.Encoding.UTF8.GetString(profile);
                            }
                        }
                    }
                    catch { }
                }
                for (int n = 1; n < 10; n++)
                {
                    Thread.Sleep(300);
                    if (shouldStop)
                        break;
                }
                if (shouldStop)
                    break;
            }
        }

        /// <summary>
        /// ToolTipsTimer works as a one-shot throttle: labelDropTarget_MouseMove enables it, and
        /// this tick disables it again, so the tooltip text is rebuilt at most once per interval.
        /// </summary>
        private void ToolTipsTimer_Tick(object sender, EventArgs e)
        {
            ToolTipsTimer.Enabled = false;
        }

        /// <summary>
        /// Puts "Printer &lt;name&gt;" into the tray icon text, taking the name from the "printer"
        /// entry of the downloaded profile via GetValue. Nothing changes while no profile text has
        /// been downloaded yet.
        /// </summary>
        private void SearchSelectedPrinter()
        {
            if (!string.IsNullOrWhiteSpace(DefaultProfile) && !string.IsNullOrWhiteSpace(DownloadedProfile))
            {
                var activePrinter = GetValue(DownloadedProfile, "printer", Properties.Resources.DefaultPrinter);
                if (!string.IsNullOrWhiteSpace(activePrinter))
                    nif.Text = Properties.Resources.Printer + " " + activePrinter;
                else
                    nif.Text = Properties.Resources.DefaultPrinter;
            }
        }

        /// <summary>
        /// The path is trimmed for both the existence check and the creation; a creation failure is
        /// ignored and leaves no folder.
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

        /// <summary>
        /// Raises both stop flags so the polling and monitoring loops end, stops the dispatcher,
        /// and stores the window position for the next start.
        /// </summary>
        private void DropZone_FormClosing(object sender, FormClosingEventArgs e)
        {
            shouldStop = true;
            shouldStopMonitoring = true;
            JobsDisp.Stop();
            WindowsPosition.SavePosition(Properties.Resources.RegistryKey + Properties.Resources.AppName, "", this);
        }

        /// <summary>
        /// Examples: "15" gives 15, "" gives defaultValue, and "abc" or a value too large for Int32
        /// hits the catch and also gives defaultValue.
        /// </summary>
        private static int ToInt(string str, int defaultValue = 0)
        {
            int returnValue = defaultValue;
            if (!string.IsNullOrWhiteSpace(str))
            {
                try { returnValue = Convert.ToInt32(str); }
                catch { }
            }
            return returnValue;
        }

        /// <summary>
        /// Runs on MonitoringFolderThread. It starts exactly one worker running
        /// ProcessEventFunction, then checks once a second whether that worker is still alive. When
        /// it has ended, it clears IsMonitoring and returns, so IsMonitoring tracks the worker's
        /// real lifetime rather than the stop request.
        /// </summary>
        private void MonitoringFolder()
        {
            IsMonitoring = true;

            Thread[] threads = new Thread[1];
            for (int i = 0; i < 1; i++)
            {
                threads[i] = new Thread(ProcessEventFunction);
                threads[i].Start();
            }

            while (true)
            {
                bool allThreadsEnded = true;
                for (var i = 0; i < 1; i++)
                {
                    if (threads[i].IsAlive)
                    {
                        allThreadsEnded = false;
                        break;
                    }
                }

                if (allThreadsEnded)
                {
                    IsMonitoring = false;
                    break;
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Stored lower-case and without the dot; callers trim the leading '.' from
        /// Path.GetExtension before comparing, so "A.PDF" matches "pdf".
        /// </summary>
        private readonly List<string> _allowedExts = new List<string>("pdf,pfl".ToLower().Split(','));

        /// <summary>
        /// Watches MonitoredFolder for "*.pdf" files. It returns at once when no folder is
        /// configured, which makes MonitoringFolder clear IsMonitoring a second later. Found files
        /// become kind-1 jobs with FolderProfile. They are created directly when DelaySeconds is 0,
        /// and otherwise they pass through a Folder queue that is drained every 500 ms until
        /// shouldStopMonitoring is set.
        /// </summary>
        private void ProcessEventFunction()
        {
            if (!string.IsNullOrWhiteSpace(MonitoredFolder))
            {
                if (!Directory.Exists(MonitoredFolder.Trim()))
                {
                    try
                    {
                        Directory.CreateDirectory(MonitoredFolder.Trim());
                    }
                    catch { }
                }

                // DelaySeconds and FolderProfile's use are fixed for this run; UpdateValues
                // restarts the monitor so new values take effect.
                int processingDelay = DelaySeconds;
                FolderMonitorType mtype = FolderMonitorType.Block;
                int blockSize = 1000;
                string filter = "*.pdf";
                // The configured delay is handed to the queue as its ProcessingDelay; the loop
                // below asks the queue whether a file is ready.
                var queueFolder = new Folder { ProcessingDelay = processingDelay };
                queueFolder.QueueClear();

                ParallelProcessing parallelProcessing = new ParallelProcessing
                {
                    MaxThreads = 1,
                    MonitoredFolders = new FolderMonitor[]{
                        new FolderMonitor
                        {
                            MonitorType = mtype,
                            BlockSize = blockSize,
                            RootFolder = MonitoredFolder,
                            Subfolders = ParseSubfolders,
                            Filter = filter
                        }
                    },
                    ProcessingFunction = (folder, file) =>
                    {
                        if (processingDelay == 0)
                            JobsDisp.CreateJobs(1, file, FolderProfile, false, 1, "", false, true);
                        else
                            queueFolder.QueueAddFile(file);
                    }
                };

                parallelProcessing.Start();

                while (true)
                {
                    // Stopping the ParallelProcessing monitor and breaking out ends this thread,
                    // which lets MonitoringFolder see the worker as dead.
                    if (shouldStopMonitoring)
                    {
                        parallelProcessing.Stop(500);
                        break;
                    }

                    // At most one queued file is turned into a job per 500 ms pass.
                    if (queueFolder.QueueHasFile()) //with delay
                        JobsDisp.CreateJobs(1, queueFolder.QueueGetFile(false).FilePath, FolderProfile, false, 1, "", false, true);

                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Builds the command-line argument string for the e-mail component. With config true it
        /// returns the configuration switches. Otherwise it returns "" for an empty list, or the
        /// send switches with the output folder and file names. Example: "C:\out\a.pdf" and
        /// "C:\out\b.pdf" give /FOLDER="C:\out" /FILES="a.pdf|b.pdf". The folder always comes from
        /// the first path only.
        /// </summary>
        public static string GetEMailArguments(bool config, IntPtr hwndHandle, List<string> filePaths, string profilesFolder)
        {
            string configArg = " /config";
            string langArg = " /LANG=" + Program.GetEMailLanguage();
            string parentArg = "";
            string showProfilesArg = " /SHOWPROFILES=0";
            // /PARENTHWND is included only for a non-zero window handle.
            if (hwndHandle != IntPtr.Zero) parentArg = " /PARENTHWND=" + hwndHandle.ToString(); // parent control
            string hideAboutArg = " /HIDEABOUT"; //hide about box.
            string xmlProfileArg = " /XMLPROFILE=\"" + Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Resources.BasicComponent), Properties.Resources.AppName, "Email", "MailSettings.xml") + "\"";
            string appNameArg = " /APPNAME=\"" + Properties.Resources.AppName + "\"";
            string iconPathArg = " /ICOPATH=\"" + Assembly.GetEntryAssembly().Location + "\"";

            var cryptor = new Crypting();
            string unlockCode = "";
            // The crypted text is "|" + unlockCode + "|" + the current millisecond (0–999), so
            // with the empty unlockCode it is for example "||123"; it changes from call to call.
            unlockCode = cryptor.Crypt("|" + unlockCode + "|" + (DateTime.Now.Millisecond).ToString());
            string unlockCodeArg = " /UNLOCKCODE=" + unlockCode; //unlock code

            if (config)
            {
                //config
                string result = configArg + parentArg + langArg + hideAboutArg + appNameArg + showProfilesArg + iconPathArg + xmlProfileArg;
                // unlockCodeArg always starts with " /UNLOCKCODE=", so this check passes and the
                // code is always appended.
                if (!string.IsNullOrEmpty(unlockCodeArg))
                    result += unlockCodeArg;

                return result;
            }
            else
            {
                // Without files there is nothing to send, so the caller gets an empty argument
                // string.
                if (filePaths.Count == 0)
                    return "";

                //email with filelist argument
                string folderArg = " /FOLDER=\"" + Path.GetDirectoryName(filePaths[0]).TrimEnd('\\') + "\""; // output folder;
                string filesArg = " /FILES=\"";
                foreach (string file in filePaths)
                {
                    // Entries that are blank after trimming are left out of the "|"-joined list;
                    // the trailing "|" is trimmed after the loop.
                    if (file.Trim().Length > 0)
                    {
                        filesArg += Path.GetFileName(file) + "|";
                    }
                }
                filesArg = filesArg.TrimEnd('|');
                filesArg += "\"";
                string result = parentArg + langArg + appNameArg + showProfilesArg + iconPathArg + xmlProfileArg + folderArg + filesArg;
                if (!string.IsNullOrEmpty(unlockCodeArg))
                    result += unlockCodeArg;
                return result;
            }
        }

        /// <summary>
        /// Tick of the one-shot timer created in labelDropTarget_DragDrop; its Tag holds the
        /// accepted paths. It reads AskForProfile and DefaultProfile from the registry, optionally
        /// lets the user pick a profile, and turns each .pdf, and each PDF named in a .pfl
        /// playlist, into a kind-0 job. Cancelling the picker queues nothing. The finally block
        /// always disposes the timer.
        /// </summary>
        private void aBitLater_Tick(object sender, EventArgs e)
        {
            Timer timer = sender as Timer;
            {
                try
                {
                    if (timer != null)
                    {
                        // Stopped first because a WinForms timer keeps ticking during a modal
                        // dialog; without this the SelectProfile dialog could open repeatedly for
                        // one drop.
                        timer.Stop();

                        bool askForProfile = false;
                        string action = "default";
                        bool customProfile = false;
                        int copies = 1;
                        bool showPreview = false;
                        string selectedPaperTray = "";
                        using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
                        {
                            if (rk != null)
                            {
                                askForProfile = rk.GetValue("AskForProfile", "false").ToString().ToLower() == "true";
                                // Reads the default profile name from the registry, not the
                                // DefaultProfile property, so the stored value is used even if the
                                // two differ.
                                action = rk.GetValue("DefaultProfile", "default").ToString();
                            }
                            action = string.IsNullOrWhiteSpace(action) ? "default" : action;
                        }
                        // With AskForProfile set, the picker's profile, copies, preview flag and
                        // paper tray replace the defaults, and customProfile tells the dispatcher
                        // a choice was made.
                        if (askForProfile)
                        {
                            var sp = new SelectProfile();
                            Visible = false;
                            // Holding the Profiles lock keeps RefreshProfiles from clearing the
                            // list while the dialog shows it.
                            lock (Profiles)
                            {
                                sp.DefaultProfile = DefaultProfile;
                                sp.Profiles = Profiles;
                                sp.ShowDialog();
                                sp.Dispose();
                            }
                            SearchSelectedPrinter();

                            Visible = true;
                            if (sp.IsSelectedProfile)
                            {
                                customProfile = true;
                                action = sp.SelectedProfile;
                                copies = sp.Copies;
                                showPreview = sp.ShowPreview;
                                selectedPaperTray = sp.PaperTray;
                            }
                            else
                                return;
                        }

                        // The Tag was set to the filtered string[] in labelDropTarget_DragDrop;
                        // any other Tag skips processing.
                        if (timer.Tag is string[] paths)
                        {
                            foreach (string _path in paths)
                            {
                                if (Path.GetExtension(_path).ToLower() == ".pdf")
                                {
                                    //pdf - print normal
                                    JobsDisp.CreateJobs(0, _path, action, customProfile, copies, selectedPaperTray, showPreview, false);
                                }
                                else if (Path.GetExtension(_path).ToLower() == ".pfl")
                                {
                                    //playlist (pfl) - call a foreach file
                                    if (File.Exists(_path))
                                    {
                                        try
                                        {
                                            // Each playlist line is either a .pdf path, queued
                                            // directly, or a path without extension, treated as a
                                            // folder whose PDFs are queued from all
                                            // subdirectories. Blank lines and other extensions are
                                            // ignored.
                                            var pfls = File.ReadLines(_path);
                                            foreach (string fl in pfls)
                                            {
                                                if (!string.IsNullOrWhiteSpace(fl))
                                                {
                                                    string extp = Path.GetExtension(fl).Trim().ToLower();
                                                    if (extp == ".pdf")
                                                    {
                                                        JobsDisp.CreateJobs(0, fl.Trim(), action, customProfile, copies, selectedPaperTray, showPreview, false);
                                                    }
                                                    else if (extp == "")
                                                    {
                                                        // An unreadable or missing folder leaves paths2
                                                        // null, so that line queues nothing.
                                                        string[] paths2 = null;
                                                        try
                                                        {
                                                            paths2 = Directory.GetFiles(fl, "*.*", SearchOption.AllDirectories);
                                                        }
                                                        catch { }

                                                        if (paths2 != null)
                                                        {
                                                            foreach (string path2 in paths2)
                                                            {
                                                                if (!string.IsNullOrWhiteSpace(path2) && Path.GetExtension(path2).ToLower() == ".pdf")
                                                                {
                                                                    JobsDisp.CreateJobs(0, path2.Trim(), action, customProfile, copies, selectedPaperTray, showPreview, false);
                                                                }
                                                            }
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failing playlist reports its message and
                                            // processing continues with the next dropped path.
                                            MessageBoxEx.Show(this, ex.Message, Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show(this, ex.Message, Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                finally
                {
                    // Runs on every exit path, including a cancelled profile choice, so each
                    // drop's timer is released.
                    timer?.Dispose();
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Places a dialog next to the drop zone. Vertically it goes above when there is room,
        /// otherwise bottom-aligned with it. Example: drop zone at Y=600 with height 40 and a
        /// 300-high dialog gives Top=600-(300-40)=340, so both bottoms are at 640. Horizontally the
        /// right edges are aligned when that stays positive: X=1000, width 150, dialog 400 gives
        /// Left=1150-400=750; otherwise the left edges match.
        /// </summary>
        private void SetLocation(Form form)
        {
            form.Top = Location.Y < form.Height ? (Location.Y - Height > 0 ? Location.Y - Height : Location.Y) : Location.Y - (form.Height - Height);
            form.Left = Location.X - (form.Width - Width) > 0 ? Right - form.Width : Left;
        }

        /// <summary>
        /// Shared by DragEnter and DragOver. The drag is accepted (opacity 0.85, effect All) when
        /// at least one path has an allowed extension; otherwise it is refused and the form returns
        /// to 0.3. A file drop with a null or empty path array leaves opacity and effect unchanged,
        /// and any exception is swallowed so the drag itself never fails.
        /// </summary>
        private void ProcessDrag(DragEventArgs e)
        {
            try
            {
                if ((e.Data != null) && (e.Data.GetDataPresent(DataFormats.FileDrop)))
                {
                    var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
                    string ext;
                    bool acceptDrag = false;

                    if (paths != null && paths.Length != 0)
                    {
                        foreach (string path in paths)
                        {
                            ext = Path.GetExtension(path).ToLower().TrimStart('.');

                            if (_allowedExts.Contains(ext))
                            {
                                acceptDrag = true;
                                break;
                            }
                        }

                        if (acceptDrag)
                        {
                            Opacity = 0.85;
                            e.Effect = DragDropEffects.All;
                        }
                        else
                        {
                            Opacity = 0.3;
                            e.Effect = DragDropEffects.None;
                        }
                    }
                }
                else
                {
                    Opacity = 0.3;
                    e.Effect = DragDropEffects.None;
                }

            }
            catch { }
        }

        /// <summary>
        /// Performs the shutdown steps directly before Application.Exit. When the form is hidden,
        /// the FormClosing handler is detached first, so only these steps run.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            shouldStopMonitoring = true;
            WindowsPosition.SavePosition(Properties.Resources.RegistryKey + Properties.Resources.AppName, "", this);
            if (!Visible)
                FormClosing -= DropZone_FormClosing;
            shouldStop = true;
            JobsDisp.Stop();
            Application.Exit();
        }

        /// <summary>
        /// Hides the drop zone while the modal info box, placed beside it by SetLocation, is open,
        /// then shows it again.
        /// </summary>
        private void infoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Visible = false;
            var info = new Info();
            SetLocation(info);
            info.ShowDialog();
            info.Dispose();
            Visible = true;
        }

        /// <summary>
        /// Used by double-clicks on the label and the tray icon. The settings dialog receives
        /// Profiles while the lock is held for the whole modal session, and UpdateValues runs
        /// inside the same lock. Monitor locks are re-entrant on this thread. The window is shown
        /// again only if it was visible before.
        /// </summary>
        private void configProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (Profiles)
            {
                var profilesForm = new Settings("", Profiles);
                var old = Visible;
                Visible = false;
                profilesForm.ShowDialog();
                profilesForm.Dispose();
                if (old)
                    Visible = true;
                UpdateValues();
            }
        }

        /// <summary>
        /// Re-reads the settings written by the dialog and pushes them into the dispatcher again.
        /// It then restarts folder monitoring when enabled, or stops it when it was disabled but
        /// still running. It duplicates the constructor's registry block, so a new setting must be
        /// added in both places.
        /// </summary>
        private void UpdateValues()
        {
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                if (rk != null)
                {
                    _isMonitoredFolder = rk.GetValue("IsMonitoredFolder", "false").ToString().ToLower() == "true";
                    MonitoredFolder = rk.GetValue("MonitoredFolder", "").ToString();
                    ParseSubfolders = rk.GetValue("ParseSubfolders", "false").ToString().ToLower() == "true";
                    DelaySeconds = ToInt(rk.GetValue("DelaySeconds", "0").ToString());
                    MaxThreads = ToInt(rk.GetValue("MaxThreads", "1").ToString(), 1);
                    ProcessingTimeout = ToInt(rk.GetValue("ProcessingTimeout", "120").ToString());
                    DefaultProfile = rk.GetValue("DefaultProfile", "default").ToString();
                    DefaultProfile = string.IsNullOrWhiteSpace(DefaultProfile) ? "default" : DefaultProfile;

                    FolderProfile = rk.GetValue("FolderProfile", "default").ToString();
                    FolderProfile = string.IsNullOrWhiteSpace(FolderProfile) ? "default" : FolderProfile;

                    DisableLog = rk.GetValue("DisableLog", "true").ToString().ToLower() == "true";
                    LogType = ToInt(rk.GetValue("LogType", "0").ToString());
                    JobsDisp.IsUsingLog = !DisableLog;
                    JobsDisp.LogType = LogType;
                    JobsDisp.LogPath = Path.Combine(
                        rk.GetValue("LogFolder", 
                            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                            Properties.Resources.BasicComponent, Properties.Resources.AppName)).ToString(),
                        rk.GetValue("LogName", "Log") + ".txt");
                    JobsDisp.NumThreads = MaxThreads;
                    JobsDisp.ProcessingTimeout = ProcessingTimeout;

                    // The client reference is replaced under the dispatcher's jobs lock, the same
                    // object the dispatcher's job list uses.
                    lock (JobsDisp.jobs)
                    {
                        JobsDisp.Client = Client;
                    }
                    bool showDropzone = rk.GetValue("ShowDropZone", "true").ToString().ToLower() == "true";
                    Visible = showDropzone;
                }


                if (_isMonitoredFolder)
                {
                    // A running monitor is asked to stop first. The 1 s pause gives its worker,
                    // which checks the flag every 500 ms, time to see it before the flag is reset
                    // to false below.
                    if (IsMonitoring)
                    {
                        shouldStopMonitoring = true;
                        Thread.Sleep(1000);
                    }
                    // Resetting to false must happen before the new thread starts, or the new
                    // worker would stop on its first check.
                    shouldStopMonitoring = false;
                    MonitoringFolderThread = new Thread(MonitoringFolder);
                    MonitoringFolderThread.Start();
                }
                // Disabled in the dialog while still running: only a stop is requested, and
                // MonitoringFolder clears IsMonitoring once the worker exits.
                if ((!_isMonitoredFolder) && IsMonitoring)
                {
                    shouldStopMonitoring = true;
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; it is set in DropZone_Load before InitClient
        /// uses it.
        /// </summary>
        private static string ServiceUrl { get; set; }
        private string UserName { get; set; }
        private string Password { get; set; }
        /// <summary>
        /// Polled by RefreshProfiles and DownloadDefaultProfile; only DropZone_FormClosing and the
        /// exit menu item set it, and nothing resets it.
        /// </summary>
        internal bool shouldStop = false;
        /// <summary>
        /// Raw text of the default profile as last downloaded; GetValue extracts the printer,
        /// copies and tray entries from it.
        /// </summary>
        public string DownloadedProfile { get; set; }

        private Timer ToolTipsTimer = new Timer();

        /// <summary>
        /// One dispatcher per form: it receives all jobs, its Start runs on JobsThread, and its
        /// settings are written by the constructor and UpdateValues.
        /// </summary>
        private JobsDispatcher JobsDisp = new JobsDispatcher();

        private Thread JobsThread = null;
        private Thread MonitoringFolderThread = null;

        private bool _isMonitoredFolder = false;
        private string MonitoredFolder { get; set; }
        private bool ParseSubfolders { get; set; }
        private int DelaySeconds { get; set; }
        private int MaxThreads { get; set; }
        private int ProcessingTimeout { get; set; }
        private string DefaultProfile { get; set; }
        private string FolderProfile { get; set; }
        private bool DisableLog { get; set; }
        private int LogType { get; set; }

        /// <summary>
        /// Shared service client; it stays null until DropZone_Load, and again after InitClient
        /// fails. The polling loops check for null before each call.
        /// </summary>
        public static ServiceReference1.WSTService2Client Client = null;
        /// <summary>
        /// Profile names from the service, refreshed by RefreshProfiles; also used as the lock that
        /// guards it.
        /// </summary>
        public static List<string> Profiles = new List<string>();

        /// <summary>
        /// Runs each time the context menu opens. It syncs the check marks with the registry,
        /// rebuilds the default-profile submenu from Profiles and checks the entry equal to the
        /// stored default. Autostart shows as checked only when the Run entry points to an existing
        /// file, and the monitor item is enabled only when a folder is configured.
        /// </summary>
        private void mnuMain_Opening(object sender, CancelEventArgs e)
        {
            defaultProfileToolStripMenuItem.DropDownItems.Clear();
            string defProfile = "";
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                if (rk != null)
                {
                    askForProfileToolStripMenuItem.Checked = rk.GetValue("AskForProfile", "false").ToString().ToLower() == "true";
                    monitorTheFolderToolStripMenuItem.Checked = rk.GetValue("IsMonitoredFolder", "false").ToString().ToLower() == "true";
                    showDropZoneToolStripMenuItem.Checked = rk.GetValue("ShowDropZone", "true").ToString().ToLower() == "true";
                    sendByEmailToolStripMenuItem.Checked = rk.GetValue("SendByEmail", "false").ToString().ToLower() == "true";

                    defProfile = rk.GetValue("DefaultProfile", "default").ToString();
                }
                // A missing key or blank value shows as "default", matching how the constructor
                // normalises DefaultProfile.
                defProfile = string.IsNullOrWhiteSpace(defProfile) ? "default" : defProfile;
                defaultProfileToolStripMenuItem.Text = Properties.Resources.DefaultProfile + defProfile;
            }

            lock (Profiles)
            {
                foreach (string prof in Profiles)
                {
                    defaultProfileToolStripMenuItem.DropDownItems.Add(prof);
                }
            }

            foreach (ToolStripMenuItem it in defaultProfileToolStripMenuItem.DropDownItems)
            {
                if (it.Text == defProfile)
                {
                    it.Checked = true;
                    break;
                }
            }

            // The Run key is opened writable but only read here; autoStartToolStripMenuItem_Click
            // does the writing.
            using (var rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                if (rk != null)
                {
                    string value = rk.GetValue(Properties.Resources.AppName, "").ToString();
                    autoStartToolStripMenuItem.Checked = File.Exists(value);

                }
            }

            monitorTheFolderToolStripMenuItem.Enabled = !string.IsNullOrWhiteSpace(MonitoredFolder);
        }

        /// <summary>
        /// Flips the check mark and stores the new state; aBitLater_Tick reads it from the registry
        /// on every drop, so no other state needs updating.
        /// </summary>
        private void askForProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool isChecked = !askForProfileToolStripMenuItem.Checked;
            askForProfileToolStripMenuItem.Checked = isChecked;
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                rk.SetValue("AskForProfile", isChecked);
            }
        }

        /// <summary>
        /// Turning monitoring on first waits, if a stop was requested, for the previous monitor
        /// thread to finish, so two monitors never run at once. It then clears the flag and starts
        /// a fresh thread. Turning it off only raises the stop flag, which also drops pending
        /// folder jobs.
        /// </summary>
        private void monitorTheFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool isChecked = !monitorTheFolderToolStripMenuItem.Checked;
            monitorTheFolderToolStripMenuItem.Checked = isChecked;
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                rk.SetValue("IsMonitoredFolder", isChecked);
            }
            if (isChecked)
            {
                if (shouldStopMonitoring)
                    MonitoringFolderThread?.Join();
                shouldStopMonitoring = false;
                MonitoringFolderThread = new Thread(MonitoringFolder);
                MonitoringFolderThread.Start();
            }
            else
            {
                shouldStopMonitoring = true;
            }

        }

        /// <summary>
        /// Stores the visibility choice and applies it; when hiding, the current position is saved
        /// first so it comes back in the same place.
        /// </summary>
        private void showDropZoneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool isChecked = !showDropZoneToolStripMenuItem.Checked;
            showDropZoneToolStripMenuItem.Checked = isChecked;
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                rk.SetValue("ShowDropZone", isChecked);
            }
            Visible = isChecked;
            if (!isChecked)
            {
                WindowsPosition.SavePosition(Properties.Resources.RegistryKey + Properties.Resources.AppName, "", this);
            }

        }

        /// <summary>
        /// Writes the entry assembly's path under the Run key, or removes the entry; DeleteValue
        /// with false does not throw when it is already gone. A missing Run key turns every call
        /// into a no-op through the null checks.
        /// </summary>
        private void autoStartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool isChecked = !autoStartToolStripMenuItem.Checked;
            autoStartToolStripMenuItem.Checked = isChecked;
            RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (autoStartToolStripMenuItem.Checked)
                key?.SetValue(Properties.Resources.AppName, Assembly.GetEntryAssembly().Location);
            else
                key?.DeleteValue(Properties.Resources.AppName, false);
            key?.Close();
        }

        /// <summary>
        /// Same flow as configProfileToolStripMenuItem_Click, but UpdateValues runs after the
        /// Profiles lock is released.
        /// </summary>
        private void configurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (Profiles)
            {
                var profilesForm = new Settings("", Profiles);
                var old = Visible;
                Visible = false;
                profilesForm.ShowDialog();
                profilesForm.Dispose();
                if (old)
                    Visible = true;
            }
            UpdateValues();
        }

        /// <summary>
        /// Opens the log file with its associated program. A missing file shows the mesNoErrors
        /// message, and an empty folder value shows mesFileNotSelected; launch errors are reported,
        /// not thrown.
        /// </summary>
        private void viewLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string logFolder = string.Empty;
            string logName = string.Empty;
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                if (rk != null)
                {
                    logFolder = rk.GetValue("LogFolder", 
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                            Properties.Resources.BasicComponent, Properties.Resources.AppName)).ToString();
                    logName = rk.GetValue("LogName", "Log").ToString();
                }
            }

            string logPath = logFolder;
            if (!string.IsNullOrEmpty(logPath))
            {
                logPath = Path.Combine(logPath, logName + ".txt");
                if (File.Exists(logPath))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(logPath);
                    }
                    catch (Exception ex)
                    {
                        MessageBoxEx.Show(this, ex.Message, Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }
                else
                    MessageBoxEx.Show(this, Properties.Resources.mesNoErrors, Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            else
                MessageBoxEx.Show(this, Properties.Resources.mesFileNotSelected, Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Truncates the log to zero length rather than deleting it. A missing file is left alone
        /// and write errors are ignored.
        /// </summary>
        private void clearLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string logFolder = string.Empty;
            string logName = string.Empty;
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                if (rk != null)
                {
                    logFolder = rk.GetValue("LogFolder", 
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                            Properties.Resources.BasicComponent, Properties.Resources.AppName)).ToString();
                    logName = rk.GetValue("LogName", "Log").ToString();
                }
            }

            string logPath = Path.Combine(logFolder, logName + ".txt");
            if (File.Exists(logPath))
            {
                try
                {
                    File.WriteAllText(logPath, string.Empty);
                }
                catch { }
            }

        }
        /// <summary>
        /// Keeps only paths with an allowed extension and hands them to aBitLater_Tick through a
        /// 200 ms timer's Tag. The work therefore runs in a later UI-thread tick, after this drop
        /// handler has returned. The timer is created even when no path passes the filter.
        /// </summary>
        private void labelDropTarget_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                string[] files = null;
                if ((e.Data != null) && (e.Data.GetDataPresent(DataFormats.FileDrop)))
                {
                    files = e.Data.GetData(DataFormats.FileDrop) as string[];
                    if (files != null && files.Length != 0)
                    {
                        var allowedPaths = new List<string>();
                        string ext;
                        foreach (string path in files)
                        {
                            ext = Path.GetExtension(path).ToLower().TrimStart('.');
                            if (_allowedExts.Contains(ext))
                                allowedPaths.Add(path);
                        }
                        Timer timer = new Timer { Interval = 200, Tag = allowedPaths.ToArray() };
                        timer.Tick += aBitLater_Tick;
                        timer.Start();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Enter and Over both re-evaluate the data, so the cursor effect stays current for the
        /// whole drag.
        /// </summary>
        private void labelDropTarget_DragEnter(object sender, DragEventArgs e)
        {
            ProcessDrag(e);
        }

        private void labelDropTarget_DragOver(object sender, DragEventArgs e)
        {
            ProcessDrag(e);
        }

        /// <summary>
        /// 0.3 is the idle opacity set in InitializeComponent; 0.85 marks hover or an acceptable
        /// drag.
        /// </summary>
        private void labelDropTarget_DragLeave(object sender, EventArgs e)
        {
            Opacity = 0.3;
        }

        private void DropZone_Leave(object sender, EventArgs e)
        {
            Opacity = 0.3;
        }

        private void labelDropTarget_MouseLeave(object sender, EventArgs e)
        {
            Opacity = 0.3;
        }

        /// <summary>
        /// The tooltip text is rebuilt before it can appear, so it shows the latest downloaded
        /// profile.
        /// </summary>
        private void labelDropTarget_MouseEnter(object sender, EventArgs e)
        {
            UpdateInformation();
            Opacity = 0.85;
        }

        private void DropZone_MouseEnter(object sender, EventArgs e)
        {
        }

        private void labelDropTarget_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Keeps the window inside the desktop. The usable width is the sum of all screens'
        /// working-area widths, which assumes screens side by side, and the height is the primary
        /// screen's only. Example: two 1920-wide screens give 3840, so a 200-wide form moved to
        /// X=3700 is put back to X=3640. Each Location assignment raises this event again, but the
        /// clamped position passes unchanged.
        /// </summary>
        private void DropZone_LocationChanged(object sender, EventArgs e)
        {
            Size workingArea = new Size();
            workingArea.Height = Screen.PrimaryScreen.WorkingArea.Height;

            foreach (Screen sc in Screen.AllScreens)
            {
                workingArea.Width += sc.WorkingArea.Width;
            }
            if (Location.X < 0)
            {
                Location = new Point(0, Location.Y);
            }
            if (Location.Y < 0)
            {
                Location = new Point(Location.X, 0);
            }
            if (Location.X + Size.Width > workingArea.Width)
            {
                Location = new Point(workingArea.Width - Size.Width, Location.Y);
            }
            if (Location.Y + Size.Height > workingArea.Height)
            {
                Location = new Point(Location.X, workingArea.Height - Size.Height);
            }
        }

        private void labelDropTarget_DoubleClick(object sender, EventArgs e)
        {
            configProfileToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Saves the chosen name and updates DefaultProfile; DownloadDefaultProfile picks it up on
        /// its next pass, and the tooltip and tray text change after that download.
        /// </summary>
        private void defaultProfileToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                rk?.SetValue("DefaultProfile", e.ClickedItem.Text);
            }
            DefaultProfile = e.ClickedItem.Text;
        }

        private void nif_DoubleClick(object sender, EventArgs e)
        {
            configProfileToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// The tray tooltip text is refreshed whenever the mouse moves over the icon.
        /// </summary>
        private void nif_MouseMove(object sender, MouseEventArgs e)
        {
            SearchSelectedPrinter();
        }

        private void toolTipDropZone_Popup(object sender, PopupEventArgs e)
        {
        }

        /// <summary>
        /// While ToolTipsTimer runs, further moves skip the rebuild; its tick turns it off again.
        /// </summary>
        private void labelDropTarget_MouseMove(object sender, MouseEventArgs e)
        {
            if (!ToolTipsTimer.Enabled)
            {
                UpdateInformation();
                ToolTipsTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Builds a four-line tooltip: profile name, printer, copies and paper tray from the
        /// downloaded profile, with "1" and resource defaults for missing entries. Without
        /// downloaded text the previous tooltip stays.
        /// </summary>
        private void UpdateInformation()
        {
            if (!string.IsNullOrWhiteSpace(DefaultProfile) && !string.IsNullOrWhiteSpace(DownloadedProfile))
            {
                toolTipDropZone.SetToolTip(labelDropTarget, 
                    Properties.Resources.Profile + " " + DefaultProfile + Environment.NewLine 
                    + Properties.Resources.Printer + " " + GetValue(DownloadedProfile, "printer", Properties.Resources.DefaultPrinter) + Environment.NewLine
                    + Properties.Resources.Copies + " " + GetValue(DownloadedProfile, "copies", "1") + Environment.NewLine
                    + Properties.Resources.PaperTray + " " + GetValue(DownloadedProfile, "tray-name", Properties.Resources.Default)
                );
            }
        }

        /// <summary>
        /// Finds the first occurrence of sample outside double-quoted text, then returns the text
        /// between the next pair of quotes. Example: input printer="Office" with sample "printer"
        /// matches at index 0, skips '=', steps past the opening quote and collects Office up to
        /// the closing quote. A blank value or no match gives defaultValue; a missing quote before
        /// the end gives an empty string.
        /// </summary>
        public static string GetValue(string input, string sample, string defaultValue)
        {
            bool isInString = false;
            // The bound leaves room after the match for at least three characters such as ="x", so
            // the index never starts a match in the last few characters.
            for (int i = 0; i <= input.Length - sample.Length - 3; i++)
            {
                // Quote state is toggled before testing the match, so a key name written inside a
                // quoted value is not taken as a key.
                if (input[i] == '"')
                    isInString = !isInString;
                if (IsSame(input, i, sample) && !isInString)
                {
                    int n = i + sample.Length;
                    while (input[n] != '"')
                    {
                        n++;
                        if (n == input.Length)
                            return string.Empty;
                    }
                    n++; //quote char

                    System.Text.StringBuilder strVal = new System.Text.StringBuilder();
                    while (input[n] != '"')
                    {
                        strVal.Append(input[n++]);
                        if (n == input.Length)
                            return string.Empty;
                    }
                    return !string.IsNullOrWhiteSpace(strVal.ToString()) ? strVal.ToString() : defaultValue;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison of sample against src starting at from; it returns
        /// false when sample would run past the end.
        /// </summary>
        private static bool IsSame(string src, int from, string sample)
        {
            if (from + sample.Length > src.Length)
                return false;
            for (int i = 0; i < sample.Length; i++)
            {
                if (src[from + i] != sample[i])
                    return false;
            }
            return true;
        }

        private void defaultProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Cached once for building the proxy settings key in GetProxySettings.
        /// </summary>
        private static readonly string AppName = Properties.Resources.AppName;

        /// <summary>
        /// Rebuilds the shared Client. When both user name and password are empty it uses the plain
        /// "basicHttpBinding_IWSTService2" configuration without credentials; otherwise it uses the
        /// SSL configuration and sets the credentials. The endpoint address is always overridden
        /// with serviceUrl. Any failure leaves Client null and shows a connection-failed message.
        /// </summary>
        public static void InitClient(string serviceUrl, string userName, string password)
        {
            try
            {
                Client = null;
                if (Client == null)
                {
                    string bind = "basicHttpBindingSSL_IWSTService2";
                    bool hasCreds = true;
                    if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
                    {
                        bind = "basicHttpBinding_IWSTService2";
                        hasCreds = false;
                    }

                    bool proxyIsActive = false;
                    bool bypassLocal = false;
                    string proxyAddress = "";
                    // Besides returning the settings, this replaces the process-wide
                    // WebRequest.DefaultWebProxy.
                    SetupProxy(out proxyIsActive, out proxyAddress, out bypassLocal);
                    Client = new ServiceReference1.WSTService2Client(bind);
                    Client.Endpoint.Address = new EndpointAddress(serviceUrl);
                    // With a proxy configured, the binding stops using the default proxy and gets
                    // the explicit address. A binding that is not a BasicHttpBinding, or an
                    // address that is not a valid URI, leaves the binding unchanged.
                    if (proxyIsActive)
                    {
                        try
                        {
                            var binding = Client.Endpoint.Binding as BasicHttpBinding;
                            if (binding != null)
                            {
                                binding.UseDefaultWebProxy = false;
                                binding.ProxyAddress = new Uri(proxyAddress);
                                binding.BypassProxyOnLocal = bypassLocal;
                            }
                        }
                        catch { }
                    }


                    if (hasCreds)
                    {
                        if (Client.ClientCredentials != null)
                        {
                            Client.ClientCredentials.UserName.UserName = userName;
                            Client.ClientCredentials.UserName.Password = password;
                        }
                    }
                }
            }
            catch
            {
                Client = null;
                MessageBoxEx.Show("Initclient:" + Properties.Resources.ConnectionFailed, Properties.Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Holds the system proxy captured on first use, so turning the proxy off later can restore
        /// it instead of keeping a custom one.
        /// </summary>
        private static IWebProxy defaultWebProxy = null;
        /// <summary>
        /// Reads the proxy settings and installs the matching default proxy: a WebProxy with either
        /// default credentials or the stored user and password when enabled, otherwise the captured
        /// original.
        /// </summary>
        private static void SetupProxy(out bool enabled, out string address, out bool bypass)
        {
            if (defaultWebProxy == null)
            {
                defaultWebProxy = WebRequest.DefaultWebProxy;
            }
          
            bool useDefaultAuth = false;
            string userName = "";
            string password = "";
            address = "";
            enabled = false;
            bypass = false;

            GetProxySettings(out enabled, out address, out useDefaultAuth, out userName, out password, out bypass);

            if (enabled)
            {
                WebProxy proxyHttp = new WebProxy(address) { BypassProxyOnLocal = bypass, UseDefaultCredentials = useDefaultAuth};
                if (!useDefaultAuth)
                {
                    proxyHttp.Credentials = new NetworkCredential(userName, password);
                }
                WebRequest.DefaultWebProxy = proxyHttp;
            }
            else
            {
                WebRequest.DefaultWebProxy = defaultWebProxy;
            }
        }

        /// <summary>
        /// Reads the proxy values from a fixed key under HKEY_CURRENT_USER\Software named after
        /// AppName. Registry.GetValue returns null when the key is missing and the given default
        /// when only the value is missing. Non-string values also become null through "as string".
        /// A null result makes every flag false, including ProxyDefAuth, and every string empty.
        /// </summary>
        internal static void GetProxySettings(out bool enable, out string address, out bool useDefAuth, out string user, out string pass, out bool bypass)
        {
            enable = false;
            useDefAuth = true;
            user = pass = "";
            address = "";
            bypass = false;
            string val = Registry.GetValue(string.Format("HKEY_CURRENT_USER\\Software\\GalviVel\\{0}", AppName), "ProxyEnabled", "false") as string;
            enable = !string.IsNullOrEmpty(val) && (val.ToLower() == "true");
            val = Registry.GetValue(string.Format("HKEY_CURRENT_USER\\Software\\GalviVel\\{0}", AppName), "ProxyDefAuth", "true") as string;
            useDefAuth = !string.IsNullOrEmpty(val) && (val.ToLower() == "true");
            val = Registry.GetValue(string.Format("HKEY_CURRENT_USER\\Software\\GalviVel\\{0}", AppName), "ProxyAddress", "") as string;
            address = !string.IsNullOrEmpty(val) ? val : "";
            val = Registry.GetValue(string.Format("HKEY_CURRENT_USER\\Software\\GalviVel\\{0}", AppName), "ProxyUser", "") as string;
            user = !string.IsNullOrEmpty(val) ? val : "";
            val = Registry.GetValue(string.Format("HKEY_CURRENT_USER\\Software\\GalviVel\\{0}", AppName), "ProxyPassword", "") as string;
            pass = !string.IsNullOrEmpty(val) ? val : "";
            val = Registry.GetValue(string.Format("HKEY_CURRENT_USER\\Software\\GalviVel\\{0}", AppName), "ProxyByPass", "false") as string;
            bypass = !string.IsNullOrEmpty(val) && (val.ToLower() == "true");
        }

        /// <summary>
        /// A server certificate is accepted only when the SSL stack reports no policy errors at
        /// all.
        /// </summary>
        private static bool RemoteCertValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private void labelDropTarget_EnabledChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Stores the e-mail choice and sets the static JobsDispatcher.SendByEmail flag, which is
        /// shared by all dispatcher instances.
        /// </summary>
        private void sendByEmailToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool isChecked = !sendByEmailToolStripMenuItem.Checked;
            sendByEmailToolStripMenuItem.Checked = isChecked;
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                rk.SetValue("SendByEmail", isChecked);
            }
            JobsDispatcher.SendByEmail = isChecked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. The tray icon and the form share mnuMain, so both open the same
        /// menu and handlers. The form starts top-most, outside the taskbar, with a fixed
        /// tool-window border and 0.3 opacity. The label is the real drop target, with AllowDrop
        /// and all drag and mouse handlers attached.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(DropZoneCS));
            this.labelDropTarget = new Label();
            this.mnuMain = new ContextMenuStrip(this.components);
            this.autoStartToolStripMenuItem = new ToolStripMenuItem();
            this.sendByEmailToolStripMenuItem = new ToolStripMenuItem();
            this.askForProfileToolStripMenuItem = new ToolStripMenuItem();
            this.monitorTheFolderToolStripMenuItem = new ToolStripMenuItem();
            this.defaultProfileToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.showDropZoneToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.viewLogToolStripMenuItem = new ToolStripMenuItem();
            this.clearLogToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.configurationToolStripMenuItem = new ToolStripMenuItem();
            this.infoToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.nif = new NotifyIcon(this.components);
            this.toolTipDropZone = new ToolTip(this.components);
            this.mnuMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelDropTarget
            // 
            resources.ApplyResources(this.labelDropTarget, "labelDropTarget");
            this.labelDropTarget.AllowDrop = true;
            this.labelDropTarget.BackColor = Color.WhiteSmoke;
            this.labelDropTarget.Name = "labelDropTarget";
            this.toolTipDropZone.SetToolTip(this.labelDropTarget, resources.GetString("labelDropTarget.ToolTip"));
            this.labelDropTarget.EnabledChanged += new EventHandler(this.labelDropTarget_EnabledChanged);
            this.labelDropTarget.Click += new EventHandler(this.labelDropTarget_Click);
            this.labelDropTarget.DragDrop += new DragEventHandler(this.labelDropTarget_DragDrop);
            this.labelDropTarget.DragEnter += new DragEventHandler(this.labelDropTarget_DragEnter);
            this.labelDropTarget.DragOver += new DragEventHandler(this.labelDropTarget_DragOver);
            this.labelDropTarget.DragLeave += new EventHandler(this.labelDropTarget_DragLeave);
            this.labelDropTarget.DoubleClick += new EventHandler(this.labelDropTarget_DoubleClick);
            this.labelDropTarget.MouseEnter += new EventHandler(this.labelDropTarget_MouseEnter);
            this.labelDropTarget.MouseLeave += new EventHandler(this.labelDropTarget_MouseLeave);
            this.labelDropTarget.MouseMove += new MouseEventHandler(this.labelDropTarget_MouseMove);
            // 
            // mnuMain
            // 
            resources.ApplyResources(this.mnuMain, "mnuMain");
            this.mnuMain.Items.AddRange(new ToolStripItem[] {
                this.autoStartToolStripMenuItem,
                this.sendByEmailToolStripMenuItem,
                this.askForProfileToolStripMenuItem,
                this.monitorTheFolderToolStripMenuItem,
                this.defaultProfileToolStripMenuItem,
                this.toolStripSeparator2,
                this.showDropZoneToolStripMenuItem,
                this.toolStripSeparator3,
                this.viewLogToolStripMenuItem,
                this.clearLogToolStripMenuItem,
                this.toolStripSeparator1,
                this.configurationToolStripMenuItem,
                this.infoToolStripMenuItem,
                this.toolStripSeparator4,
                this.exitToolStripMenuItem});
            this.mnuMain.Name = "mnuMain";
            this.toolTipDropZone.SetToolTip(this.mnuMain, resources.GetString("mnuMain.ToolTip"));
            this.mnuMain.Opening += new CancelEventHandler(this.mnuMain_Opening);
            // 
            // autoStartToolStripMenuItem
            // 
            resources.ApplyResources(this.autoStartToolStripMenuItem, "autoStartToolStripMenuItem");
            this.autoStartToolStripMenuItem.Image = Properties.Resources.start;
            this.autoStartToolStripMenuItem.Name = "autoStartToolStripMenuItem";
            this.autoStartToolStripMenuItem.Click += new EventHandler(this.autoStartToolStripMenuItem_Click);
            // 
            // sendByEmailToolStripMenuItem
            // 
            resources.ApplyResources(this.sendByEmailToolStripMenuItem, "sendByEmailToolStripMenuItem");
            this.sendByEmailToolStripMenuItem.Name = "sendByEmailToolStripMenuItem";
            this.sendByEmailToolStripMenuItem.Click += new EventHandler(this.sendByEmailToolStripMenuItem_Click);
            // 
            // askForProfileToolStripMenuItem
            // 
            resources.ApplyResources(this.askForProfileToolStripMenuItem, "askForProfileToolStripMenuItem");
            this.askForProfileToolStripMenuItem.Image = Properties.Resources.question;
            this.askForProfileToolStripMenuItem.Name = "askForProfileToolStripMenuItem";
            this.askForProfileToolStripMenuItem.Click += new EventHandler(this.askForProfileToolStripMenuItem_Click);
            // 
            // monitorTheFolderToolStripMenuItem
            // 
            resources.ApplyResources(this.monitorTheFolderToolStripMenuItem, "monitorTheFolderToolStripMenuItem");
            this.monitorTheFolderToolStripMenuItem.Image = Properties.Resources.folder;
            this.monitorTheFolderToolStripMenuItem.Name = "monitorTheFolderToolStripMenuItem";
            this.monitorTheFolderToolStripMenuItem.Click += new EventHandler(this.monitorTheFolderToolStripMenuItem_Click);
            // 
            // defaultProfileToolStripMenuItem
            // 
            resources.ApplyResources(this.defaultProfileToolStripMenuItem, "defaultProfileToolStripMenuItem");
            this.defaultProfileToolStripMenuItem.Image = Properties.Resources.pdfprint_cs;
            this.defaultProfileToolStripMenuItem.Name = "defaultProfileToolStripMenuItem";
            this.defaultProfileToolStripMenuItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.defaultProfileToolStripMenuItem_DropDownItemClicked);
            this.defaultProfileToolStripMenuItem.Click += new EventHandler(this.defaultProfileToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // showDropZoneToolStripMenuItem
            // 
            resources.ApplyResources(this.showDropZoneToolStripMenuItem, "showDropZoneToolStripMenuItem");
            this.showDropZoneToolStripMenuItem.Image = Properties.Resources.maximize;
            this.showDropZoneToolStripMenuItem.Name = "showDropZoneToolStripMenuItem";
            this.showDropZoneToolStripMenuItem.Click += new EventHandler(this.showDropZoneToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // viewLogToolStripMenuItem
            // 
            resources.ApplyResources(this.viewLogToolStripMenuItem, "viewLogToolStripMenuItem");
            this.viewLogToolStripMenuItem.Image = Properties.Resources.show;
            this.viewLogToolStripMenuItem.Name = "viewLogToolStripMenuItem";
            this.viewLogToolStripMenuItem.Click += new EventHandler(this.viewLogToolStripMenuItem_Click);
            // 
            // clearLogToolStripMenuItem
            // 
            resources.ApplyResources(this.clearLogToolStripMenuItem, "clearLogToolStripMenuItem");
            this.clearLogToolStripMenuItem.Image = Properties.Resources.erase;
            this.clearLogToolStripMenuItem.Name = "clearLogToolStripMenuItem";
            this.clearLogToolStripMenuItem.Click += new EventHandler(this.clearLogToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // configurationToolStripMenuItem
            // 
            resources.ApplyResources(this.configurationToolStripMenuItem, "configurationToolStripMenuItem");
            this.configurationToolStripMenuItem.Image = Properties.Resources.gearwheels;
            this.configurationToolStripMenuItem.Name = "configurationToolStripMenuItem";
            this.configurationToolStripMenuItem.Click += new EventHandler(this.configurationToolStripMenuItem_Click);
            // 
            // infoToolStripMenuItem
            // 
            resources.ApplyResources(this.infoToolStripMenuItem, "infoToolStripMenuItem");
            this.infoToolStripMenuItem.Image = Properties.Resources.about;
            this.infoToolStripMenuItem.Name = "infoToolStripMenuItem";
            this.infoToolStripMenuItem.Click += new EventHandler(this.infoToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            // 
            // exitToolStripMenuItem
            // 
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.ForeColor = SystemColors.ControlText;
            this.exitToolStripMenuItem.Image = Properties.Resources.close;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // nif
            // 
            resources.ApplyResources(this.nif, "nif");
            this.nif.ContextMenuStrip = this.mnuMain;
            this.nif.DoubleClick += new EventHandler(this.nif_DoubleClick);
            this.nif.MouseMove += new MouseEventHandler(this.nif_MouseMove);
            // 
            // toolTipDropZone
            // 
            this.toolTipDropZone.ShowAlways = true;
            this.toolTipDropZone.Popup += new PopupEventHandler(this.toolTipDropZone_Popup);
            // 
            // DropZoneCS
            // 
            resources.ApplyResources(this, "$this");
            this.AllowDrop = true;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ContextMenuStrip = this.mnuMain;
            this.Controls.Add(this.labelDropTarget);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DropZoneCS";
            this.Opacity = 0.3;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.toolTipDropZone.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.TopMost = true;
            this.TransparencyKey = Color.Transparent;
            this.Load += new EventHandler(this.DropZone_Load);
            this.LocationChanged += new EventHandler(this.DropZone_LocationChanged);
            this.Leave += new EventHandler(this.DropZone_Leave);
            this.MouseEnter += new EventHandler(this.DropZone_MouseEnter);
            this.mnuMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
