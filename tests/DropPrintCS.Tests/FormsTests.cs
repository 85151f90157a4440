/*
 * Drives the settings form and the drop-zone window through their private fields and handlers by
 * reflection, with the current user's registry key emptied by Helpers.ResetRegistry at the start
 * of each test. Settings tests fill controls, call the OK handler and then read the values back in
 * a second form. Drop-zone tests open a zone, call mnuMain_Opening before a menu handler, and
 * check registry values, files or threads afterwards. Two tests run their body in a separate
 * domain and get back only the string it stored under "result".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DropPrintCS.Tests
{
    public class FormsTests
    {
        private static readonly List<string> Profiles = new List<string> { "default", "photo" };

        [Fact]
        public void SettingsSavesWhatLoadShowsAgainWithThePasswordEncrypted()
        {
            Helpers.ResetRegistry();
            // Show runs the form's Load, so the controls hold what it read from the emptied key
            // before the test overwrites them.
            var settings = new Settings("", Profiles);
            settings.Show();
            // Monitoring stays off so that OK is not refused for a missing monitored folder or
            // folder profile, the checks the next test covers.
            Helpers.Field<CheckBox>(settings, "chkMonitorFolder").Checked = false;
            Helpers.Field<CheckBox>(settings, "chkAskProfile").Checked = true;
            Helpers.Field<ComboBox>(settings, "cmbProfiles").Text = "photo";
            Helpers.Field<ComboBox>(settings, "cmbLang").SelectedIndex = 2;
            Helpers.Field<ComboBox>(settings, "comboBox_MaxThreads").Text = "3";
            Helpers.Field<NumericUpDown>(settings, "updDelaySeconds").Value = 7;
            Helpers.Field<TextBox>(settings, "txtLogName").Text = "Events";
            Helpers.Field<TextBox>(settings, "txtPassword").Text = "s3cret";
            // The handler is called directly with a null sender, and it is what writes the
            // registry values checked below.
            Helpers.Call(settings, "button_OK_Click", null, EventArgs.Empty);

            string stored = (string)Helpers.RegistryValue("Password");
            // The stored password must differ from the typed text yet decrypt with the same phrase
            // back to it.
            Assert.NotEqual("s3cret", stored);
            Assert.Equal("s3cret", StringCipher.Decrypt(stored, "secretphrase"));

            // A fresh form loads everything from the registry, including the decrypted password.
            var again = new Settings("", Profiles);
            again.Show();
            Assert.True(Helpers.Field<CheckBox>(again, "chkAskProfile").Checked);
            Assert.Equal("photo", Helpers.Field<ComboBox>(again, "cmbProfiles").Text);
            Assert.Equal(2, Helpers.Field<ComboBox>(again, "cmbLang").SelectedIndex);
            Assert.Equal("3", Helpers.Field<ComboBox>(again, "comboBox_MaxThreads").Text);
            Assert.Equal(7, Helpers.Field<NumericUpDown>(again, "updDelaySeconds").Value);
            Assert.Equal("Events", Helpers.Field<TextBox>(again, "txtLogName").Text);
            Assert.Equal("s3cret", Helpers.Field<TextBox>(again, "txtPassword").Text);
            again.Close();
        }

        [Fact]
        public void SettingsRefusesMonitoringWithoutAFolderOrAFolderProfile()
        {
            Helpers.ResetRegistry();
            // With no profiles, no folder profile can be chosen once a folder is given.
            var settings = new Settings("", new List<string>());
            settings.Show();
            Helpers.Field<CheckBox>(settings, "chkMonitorFolder").Checked = true;
            Helpers.Field<TextBox>(settings, "txtMonitoredFolder").Text = "";
            // WithDialogs closes each message box from a timer while the handler waits on it, and
            // returns the boxes' texts.
            var noFolder = Helpers.WithDialogs(() => Helpers.Call(settings, "button_OK_Click", null, EventArgs.Empty));
            Helpers.Field<TextBox>(settings, "txtMonitoredFolder").Text = Helpers.NewFolder("monitored");
            var noProfile = Helpers.WithDialogs(() => Helpers.Call(settings, "button_OK_Click", null, EventArgs.Empty));

            // Each refused OK shows exactly one message: first for the folder, then for the
            // profile.
            Assert.Equal(new[] { Properties.Resources.mesCheckMonitoredFolder }, noFolder);
            Assert.Equal(new[] { Properties.Resources.mesSetProfile }, noProfile);
            // Neither attempt saved the monitoring flag, and the form stayed open.
            Assert.Null(Helpers.RegistryValue("IsMonitoredFolder"));
            Assert.True(settings.Visible);
            settings.Close();
        }

        [Fact]
        public void AutoStartWritesAndRemovesTheRunValue()
        {
            // The Run value names the entry assembly.
            Assert.Equal("True False", Helpers.InEntryDomain(ToggleAutoStartTwice));
        }

        /// <summary>
        /// The first pass writes a Run value naming an existing file and the second removes it; a
        /// missing value gives File.Exists(null), which is false.
        /// </summary>
        private static void ToggleAutoStartTwice()
        {
            Helpers.ResetRegistry();
            var zone = Helpers.OpenZone();
            var exists = new List<string>();
            for (int i = 0; i < 2; i++)
            {
                Helpers.Call(zone, "mnuMain_Opening", null, new System.ComponentModel.CancelEventArgs());
                Helpers.Call(zone, "autoStartToolStripMenuItem_Click", null, EventArgs.Empty);
                using (var run = Helpers.RunKey())
                    exists.Add(File.Exists(run.GetValue("DropPrintCS") as string).ToString());
            }
            zone.Close();
            // The result goes back as domain data because this domain is unloaded when
            // InEntryDomain returns.
            AppDomain.CurrentDomain.SetData("result", string.Join(" ", exists));
        }

        [Fact]
        public void HidingTheDropZoneSavesItsPositionForTheNextStart()
        {
            Helpers.ResetRegistry();
            var zone = Helpers.OpenZone();
            // The position is set before hiding, so the restarted zone shows these coordinates
            // only if hiding stored them.
            zone.Location = new System.Drawing.Point(210, 170);
            Helpers.Call(zone, "mnuMain_Opening", null, new System.ComponentModel.CancelEventArgs());
            Helpers.Call(zone, "showDropZoneToolStripMenuItem_Click", null, EventArgs.Empty);

            Assert.False(zone.Visible);
            Assert.Equal("False", Helpers.RegistryValue("ShowDropZone").ToString());
            zone.Close();

            var restarted = Helpers.OpenZone();
            Assert.Equal(new System.Drawing.Point(210, 170), restarted.Location);
            restarted.Close();
        }

        [Fact]
        public void ClearLogEmptiesTheLogThatTheSettingsName()
        {
            string folder = Helpers.NewFolder("log");
            string log = Path.Combine(folder, "Events.txt");
            File.WriteAllText(log, "a line\n");
            // The zone finds the log through LogFolder and LogName, which the test expects to
            // resolve to Events.txt in that folder.
            Helpers.ResetRegistry(("LogFolder", folder), ("LogName", "Events"));
            var zone = Helpers.OpenZone();
            Helpers.Call(zone, "clearLogToolStripMenuItem_Click", null, EventArgs.Empty);
            zone.Close();
            // The file must still exist but be empty, because ReadAllText would throw if it had
            // been deleted.
            Assert.Equal("", File.ReadAllText(log));
        }

        [Fact]
        public void ExitStopsTheJobsAlsoAfterMaxThreadsWasRaised()
        {
            // Application.Exit ends the message loops of its domain, so it runs in one of its own.
            Assert.Equal("stopped", Helpers.InEntryDomain(ExitAfterRaisingMaxThreads));
        }

        private static void ExitAfterRaisingMaxThreads()
        {
            // Starting with one thread lets the test raise the count after the zone's jobs are
            // running.
            Helpers.ResetRegistry(("MaxThreads", "1"));
            var zone = Helpers.OpenZone();
            Thread.Sleep(1500);
            using (var rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Helpers.Key))
                rk.SetValue("MaxThreads", "4");
            // UpdateValues rereads the registry, so the zone picks up MaxThreads 4 before exiting.
            Helpers.Call(zone, "UpdateValues");
            Helpers.Call(zone, "exitToolStripMenuItem_Click", null, EventArgs.Empty);

            var dispatcher = Helpers.Field<JobsDispatcher>(zone, "JobsDisp");
            // Stopped means the dispatcher's collecting thread has ended, the zone's shouldStop
            // flag is set and LastJobID was written to the registry.
            bool stopped = !Helpers.Field<Thread>(dispatcher, "_collectFilesThread").IsAlive && zone.shouldStop
                && Helpers.RegistryValue("LastJobID") != null;
            AppDomain.CurrentDomain.SetData("result", stopped ? "stopped" : "running");
        }
    }
}
