/*
 * Exercises printing end to end against a shared print service fixture, either through the drop
 * zone form or through a JobsDispatcher driven directly. Each test first writes registry settings
 * through Helpers, then drops files or creates jobs, and polls with Helpers.PumpUntil until the
 * fixture's printed-output files or the expected log lines appear. Log lines are checked by
 * substrings such as ";EVENT;<resource text>;" and ";ERROR;", so the resource strings decide what
 * matches. DropZoneCS.Client and DropZoneCS.Profiles are reached through the type, so every test
 * that calls InitClient replaces the client the others see.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DropPrintCS.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so the static DropZoneCS client and the
    /// registry are not changed by two tests at once.
    /// </summary>
    [Collection("PrintService")]
    public class PrintTests
    {
        private readonly PrintServiceFixture _service;
        /// <summary>
        /// xUnit builds a new instance for every test, so these initializers give each test its own
        /// files and log folders.
        /// </summary>
        private readonly string _files = Helpers.NewFolder("files");
        private readonly string _logFolder = Helpers.NewFolder("log");

        public PrintTests(PrintServiceFixture service)
        {
            _service = service;
        }

        private string Log => Path.Combine(_logFolder, "Log.txt");

        /// <summary>
        /// An empty array stands in for a log that has not been written yet, so polling predicates
        /// can test Length or run Any without throwing.
        /// </summary>
        private string[] LogLines => File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];

        private string NewPdf(string name, string folder = null)
        {
            string path = Path.Combine(folder ?? _files, name);
            File.WriteAllBytes(path, Helpers.Pdf(2));
            return path;
        }

        private void ResetRegistry(params (string, object)[] more)
        {
            // The baseline points the client at the fixture and turns logging on, with LogType 0,
            // into this test's log folder; any extra pairs are appended after these four.
            Helpers.ResetRegistry(new[] { ("ServiceUrl", (object)_service.Url), ("DisableLog", "false"), ("LogType", "0"),
                ("LogFolder", _logFolder) }.Concat(more).ToArray());
        }

        private bool Printed(string printer, params string[] labels)
        {
            // A label counts as printed once the path the fixture gives for that printer and label
            // exists; with no labels All returns true.
            return labels.All(l => File.Exists(_service.Printed(printer, l)));
        }

        private JobsDispatcher StartDispatcher(CultureInfo culture = null, int logType = 0)
        {
            // The dispatcher takes the client that InitClient has just set up, so this call has to
            // come first.
            DropZoneCS.InitClient(_service.Url, "admin", "pdfprint");
            var dispatcher = new JobsDispatcher { Client = DropZoneCS.Client, IsUsingLog = true, LogPath = Log, LogType = logType, ProcessingTimeout = 60 };
            // Start runs on its own thread so a culture can be set for it; Join waits for Start to
            // return, and the dispatcher keeps working until the test calls Stop.
            var thread = new Thread(dispatcher.Start);
            if (culture != null)
            {
                thread.CurrentCulture = culture;
                thread.CurrentUICulture = culture;
            }
            thread.Start();
            thread.Join();
            return dispatcher;
        }

        [Fact]
        public void DroppedPdfsArePrintedAndLoggedAndOtherFilesRefused()
        {
            ResetRegistry();
            string first = NewPdf("drop-1.pdf"), second = NewPdf("drop-2.pdf");
            string text = Path.Combine(_files, "notes.txt");
            File.WriteAllText(text, "not a pdf");
            var zone = Helpers.OpenZone();
            try
            {
                // DragEnter over the label must refuse a drop that holds only a text file by
                // setting Effect to None.
                var refused = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { text }), 0, 10, 10, DragDropEffects.All, DragDropEffects.All);
                Helpers.Call(zone, "labelDropTarget_DragEnter", zone.labelDropTarget, refused);
                Assert.Equal(DragDropEffects.None, refused.Effect);

                Helpers.Drop(zone, first, text, second);
                // Four lines are expected: an uploaded event and a printed event for each of the
                // two PDFs, and none for the text file dropped between them.
                Assert.True(Helpers.PumpUntil(() => Printed("Office Laser", "drop-1.pdf", "drop-2.pdf") && LogLines.Length == 4, 40));
            }
            finally
            {
                zone.Close();
            }
            // This is checked after the zone closes, when both PDFs have already been confirmed as
            // printed.
            Assert.False(File.Exists(_service.Printed("Office Laser", "notes.txt")));
            foreach (string file in new[] { first, second })
            {
                Assert.Contains(LogLines, l => l.Contains(";EVENT;" + Properties.Resources.eventUploaded + ";") && l.Contains(file));
                Assert.Contains(LogLines, l => l.Contains(";EVENT;" + Properties.Resources.eventPrinted + ";") && l.Contains(file));
            }
        }

        [Fact]
        public void APlaylistPrintsEachListedPdfAndTheFilesOfEachListedFolder()
        {
            ResetRegistry();
            string listed = NewPdf("listed.pdf");
            string folder = Path.Combine(_files, "folder");
            Directory.CreateDirectory(Path.Combine(folder, "inner"));
            NewPdf("in-folder.pdf", folder);
            NewPdf("in-inner.pdf", Path.Combine(folder, "inner"));
            string playlist = Path.Combine(_files, "list.pfl");
            // The playlist mixes a file, a blank line and a folder; the folder's own PDF and the
            // PDF in its inner subfolder must both print.
            File.WriteAllLines(playlist, new[] { listed, "", folder });
            var zone = Helpers.OpenZone();
            try
            {
                Helpers.Drop(zone, playlist);
                Assert.True(Helpers.PumpUntil(() => Printed("Office Laser", "listed.pdf", "in-folder.pdf", "in-inner.pdf"), 40));
            }
            finally
            {
                zone.Close();
            }
        }

        [Fact]
        public void AskForProfilePrintsWithTheChosenProfileAndCancelPrintsNothing()
        {
            ResetRegistry(("AskForProfile", "true"));
            string chosen = NewPdf("chosen.pdf"), cancelled = NewPdf("cancelled.pdf");
            var zone = Helpers.OpenZone();
            try
            {
                // Waits, under the list's lock, until "photo" has been loaded, so the profile
                // dialog can offer it.
                Assert.True(Helpers.PumpUntil(() => { lock (DropZoneCS.Profiles) return DropZoneCS.Profiles.Contains("photo"); }, 20));
                // The second delegate answers each dialog that opens; here it cancels, and the
                // always-false pump gives the cancelled drop two units of time to act before the
                // next step.
                Helpers.WithDialogs(() =>
                {
                    Helpers.Drop(zone, cancelled);
                    Helpers.PumpUntil(() => false, 2);
                }, form => Helpers.Call(form, "button_Cancel_Click", null, EventArgs.Empty));
                Helpers.WithDialogs(() =>
                {
                    Helpers.Drop(zone, chosen);
                    Assert.True(Helpers.PumpUntil(() => Printed("Photo Printer", "chosen.pdf"), 40));
                }, form =>
                {
                    Helpers.Field<ComboBox>(form, "cmbProfiles").SelectedItem = "photo";
                    Helpers.Call(form, "button_OK_Click", null, EventArgs.Empty);
                });
            }
            finally
            {
                zone.Close();
            }
            // Cancelling must leave no trace in the log, not even an error.
            Assert.DoesNotContain(LogLines, l => l.Contains("cancelled.pdf"));
        }

        [Fact]
        public void TheDefaultProfilePickedInTheMenuIsStoredAndUsedByTheNextDrop()
        {
            ResetRegistry();
            string file = NewPdf("menu.pdf");
            var zone = Helpers.OpenZone();
            try
            {
                // Two profiles are expected, matching the two menu entries checked below.
                Assert.True(Helpers.PumpUntil(() => { lock (DropZoneCS.Profiles) return DropZoneCS.Profiles.Count == 2; }, 20));
                // The Opening handler is what fills the default-profile submenu.
                Helpers.Call(zone, "mnuMain_Opening", null, new System.ComponentModel.CancelEventArgs());
                var menu = Helpers.Field<ToolStripMenuItem>(zone, "defaultProfileToolStripMenuItem");
                Assert.Equal(new[] { "default", "photo" }, menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                // Item 1 is "photo"; clicking it must store it as DefaultProfile, and the next
                // drop must then go to Photo Printer.
                Helpers.Call(zone, "defaultProfileToolStripMenuItem_DropDownItemClicked", menu,
                    new ToolStripItemClickedEventArgs(menu.DropDownItems[1]));
                Assert.Equal("photo", Helpers.RegistryValue("DefaultProfile"));

                Helpers.Drop(zone, file);
                Assert.True(Helpers.PumpUntil(() => Printed("Photo Printer", "menu.pdf"), 40));
            }
            finally
            {
                zone.Close();
            }
        }

        [Fact]
        public void TheToolTipAndTrayTextShowTheDefaultProfilesValues()
        {
            ResetRegistry();
            var zone = Helpers.OpenZone();
            try
            {
                // The tooltip and tray text are built from the downloaded profile, so they are
                // read only after it arrives.
                Assert.True(Helpers.PumpUntil(() => zone.DownloadedProfile != null, 20));
                Helpers.Call(zone, "labelDropTarget_MouseEnter", zone.labelDropTarget, EventArgs.Empty);
                Helpers.Call(zone, "nif_MouseMove", zone.nif, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
                string tip = Helpers.Field<ToolTip>(zone, "toolTipDropZone").GetToolTip(zone.labelDropTarget);
                Assert.Contains(Properties.Resources.Profile + " default", tip);
                Assert.Contains(Properties.Resources.Printer + " Office Laser", tip);
                Assert.Contains(Properties.Resources.Copies + " 1", tip);
                Assert.Contains(Properties.Resources.PaperTray + " Tray 1", tip);
                Assert.Equal(Properties.Resources.Printer + " Office Laser", zone.nif.Text);
            }
            finally
            {
                zone.Close();
            }
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public void AnUnknownProfileIsLoggedAsAnErrorAsLogTypeSelectsAndTheFileKept(bool deleteInFile, int logType)
        {
            // With LogType 0 the upload event is logged as well as the error; with LogType 1 only
            // the error is. In both cases the file must remain, even when deleteInFile is true.
            string file = NewPdf("unknown.pdf");
            var dispatcher = StartDispatcher(logType: logType);
            dispatcher.CreateJobs(0, file, "nosuch", deleteInFile: deleteInFile);
            // The wait result is kept and asserted only after Stop, so the dispatcher is stopped
            // even when the wait fails.
            bool logged = Helpers.PumpUntil(() => LogLines.Any(l => l.Contains(";ERROR;")), 40);
            dispatcher.Stop();
            Assert.True(logged);
            Assert.True(File.Exists(file));
            Assert.Contains(LogLines, l => l.Contains(";ERROR;") && l.Contains(Properties.Resources.ErrorPrinting) && l.Contains("nosuch"));
            Assert.Equal(logType == 0, LogLines.Any(l => l.Contains(";EVENT;" + Properties.Resources.eventUploaded + ";")));
        }

        [Fact]
        public void SettingsThatFixAFailedServiceUrlLetTheNextDropPrint()
        {
            ResetRegistry();
            string file = NewPdf("fixed-url.pdf");
            var zone = Helpers.OpenZone();
            try
            {
                // An invalid URL is saved first and then the fixture's URL; the OK button is
                // pressed only when the box does not already hold the wanted text.
                foreach (string url in new[] { "not a url", _service.Url })
                {
                    Helpers.WithDialogs(() => Helpers.Call(zone, "configurationToolStripMenuItem_Click", null, EventArgs.Empty), form =>
                    {
                        var box = Helpers.Field<TextBox>(form, "txtServiceUrl");
                        if (box.Text != url)
                        {
                            box.Text = url;
                            // Posted, so that the timer that answers can close the message box OK opens.
                            form.BeginInvoke(new Action(() => Helpers.Call(form, "button_OK_Click", null, EventArgs.Empty)));
                        }
                    });
                }
                Helpers.Drop(zone, file);
                Assert.True(Helpers.PumpUntil(() => Printed("Office Laser", "fixed-url.pdf"), 40));
            }
            finally
            {
                zone.Close();
            }
        }

        [Fact]
        public void LogLinesAreGermanWhenTheJobsRunInGerman()
        {
            string file = NewPdf("deutsch.pdf");
            var dispatcher = StartDispatcher(new CultureInfo("de-DE"));
            dispatcher.CreateJobs(0, file, "default", deleteInFile: false);
            // Two lines are expected, an upload event and a print event, written in German because
            // the dispatcher's thread runs under de-DE.
            bool logged = Helpers.PumpUntil(() => LogLines.Length == 2, 40);
            dispatcher.Stop();
            Assert.True(logged);
            Assert.Contains(";EVENT;Hochgeladen;", LogLines[0]);
            Assert.Contains(";EVENT;Gedruckt;", LogLines[1]);
        }

        [Fact]
        public void TestConnectionShowsTheServerOrTheFailure()
        {
            // No extra values are added, so the settings form starts from the plain reset state.
            Helpers.ResetRegistry();
            DropZoneCS.InitClient(_service.Url, "admin", "pdfprint");
            var programsClient = DropZoneCS.Client;
            var settings = new Settings();
            settings.Show();
            Helpers.Field<TextBox>(settings, "txtServiceUrl").Text = _service.Url;
            Helpers.Field<TextBox>(settings, "txtUserName").Text = "admin";
            Helpers.Field<TextBox>(settings, "txtPassword").Text = "pdfprint";
            // WithDialogs returns the texts of the message boxes shown; Assert.Single below
            // requires exactly one per test connection.
            var right = Helpers.WithDialogs(() => Helpers.Call(settings, "bTestConnection_Click", null, EventArgs.Empty));
            Helpers.Field<TextBox>(settings, "txtPassword").Text = "wrong";
            var wrong = Helpers.WithDialogs(() => Helpers.Call(settings, "bTestConnection_Click", null, EventArgs.Empty));
            settings.Close();

            // Testing a connection must not replace the program's static client.
            Assert.Same(programsClient, DropZoneCS.Client);
            Assert.Contains("Version: v1.0.0", Assert.Single(right));
            // The hash may be negative, so the pattern allows a leading minus sign.
            Assert.Matches(@"Hash: -?\d+", right[0]);
            Assert.StartsWith(Properties.Resources.ConnectionFailed + "!", Assert.Single(wrong));
        }

        [Fact]
        public void TheProxyFromTheRegistryIsTheClientsProxy()
        {
            Helpers.ResetRegistry(("ProxyEnabled", "true"), ("ProxyAddress", "http://127.0.0.1:3128/"), ("ProxyByPass", "true"));
            try
            {
                DropZoneCS.InitClient(_service.Url, "admin", "pdfprint");
                // InitClient reads the proxy values from the registry, so the binding it builds
                // should carry them.
                var binding = (BasicHttpBinding)DropZoneCS.Client.Endpoint.Binding;
                Assert.Equal(new Uri("http://127.0.0.1:3128/"), binding.ProxyAddress);
                // An explicit proxy address is only used when the default web proxy is turned off.
                Assert.False(binding.UseDefaultWebProxy);
                Assert.True(binding.BypassProxyOnLocal);
            }
            finally
            {
                // Resetting the registry and rebuilding the client keeps later tests in the
                // collection from inheriting the proxy.
                Helpers.ResetRegistry();
                DropZoneCS.InitClient(_service.Url, "admin", "pdfprint");
            }
        }
    }
}
