/*
 * Each test points the registry at a fresh monitored folder with the photo profile and opens a
 * drop zone. It then pumps the zone's message loop until the fixture's output shows the PDF under
 * that profile's printer and the source file is gone. xUnit makes a new instance per test, so each
 * test gets its own folder, while the print service and its output folder are shared.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DropPrintCS.Tests
{
    [Collection("PrintService")]
    public class MonitorTests
    {
        private readonly PrintServiceFixture _service;
        private readonly string _folder = Helpers.NewFolder("monitored");

        public MonitorTests(PrintServiceFixture service)
        {
            _service = service;
        }

        private DropZoneCS OpenMonitoringZone(int delaySeconds, bool subfolders)
        {
            // The fixture's photo profile names Photo Printer, the printer folder PrintedAndGone
            // looks under.
            Helpers.ResetRegistry(("ServiceUrl", _service.Url), ("IsMonitoredFolder", "True"), ("MonitoredFolder", _folder),
                ("FolderProfile", "photo"), ("DelaySeconds", delaySeconds.ToString()), ("ParseSubfolders", subfolders.ToString()));
            return Helpers.OpenZone();
        }

        private string NewPdf(string name, string folder = null)
        {
            string path = Path.Combine(folder ?? _folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Helpers.Pdf(1));
            return path;
        }

        private bool PrintedAndGone(string path)
        {
            return File.Exists(_service.Printed("Photo Printer", Path.GetFileName(path))) && !File.Exists(path);
        }

        [Fact]
        public void APdfInTheFolderIsPrintedWithTheFolderProfileAndDeleted()
        {
            var zone = OpenMonitoringZone(0, false);
            try
            {
                string pdf = NewPdf("monitored.pdf");
                string text = Path.Combine(_folder, "notes.txt");
                // A non-PDF file written beside it must stay untouched.
                File.WriteAllText(text, "stays");
                Assert.True(Helpers.PumpUntil(() => PrintedAndGone(pdf), 40));
                Assert.True(File.Exists(text));
            }
            finally
            {
                zone.Close();
            }
        }

        [Fact]
        public void APdfWaitsTheSetDelayFirst()
        {
            var zone = OpenMonitoringZone(4, false);
            try
            {
                // The clock starts before the file is written, so the measured time covers at
                // least the whole delay.
                var clock = Stopwatch.StartNew();
                string pdf = NewPdf("delayed.pdf");
                Assert.True(Helpers.PumpUntil(() => PrintedAndGone(pdf), 40));
                Assert.True(clock.Elapsed >= TimeSpan.FromSeconds(4), clock.Elapsed.ToString());
            }
            finally
            {
                zone.Close();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APdfInASubfolderIsTakenOnlyWithSubfoldersOn(bool subfolders)
        {
            var zone = OpenMonitoringZone(0, subfolders);
            try
            {
                // The names carry the parameter so that the two cases do not meet in the shared
                // output folder.
                string inSub = NewPdf("in-sub-" + subfolders + ".pdf", Path.Combine(_folder, "sub"));
                string top = NewPdf("top-" + subfolders + ".pdf");
                Assert.True(Helpers.PumpUntil(() => PrintedAndGone(top), 40));
                // The top file is printed first, so the monitor has made passes; without
                // subfolders, four seconds suffice to see the subfolder file stay.
                Assert.Equal(subfolders, Helpers.PumpUntil(() => PrintedAndGone(inSub), subfolders ? 40 : 4));
            }
            finally
            {
                zone.Close();
            }
        }

        [Fact]
        public void TurnedOffInTheMenuANewPdfStays()
        {
            var zone = OpenMonitoringZone(0, false);
            try
            {
                Helpers.Call(zone, "mnuMain_Opening", null, new System.ComponentModel.CancelEventArgs());
                Helpers.Call(zone, "monitorTheFolderToolStripMenuItem_Click", null, EventArgs.Empty);
                // The test waits for monitoring to go off before writing the file, so a pass that
                // is still running cannot pick it up.
                Assert.True(Helpers.PumpUntil(() => !zone.IsMonitoring, 10));
                string pdf = NewPdf("stays.pdf");
                // The file must still be in place after four seconds.
                Assert.False(Helpers.PumpUntil(() => !File.Exists(pdf), 4));
            }
            finally
            {
                zone.Close();
            }
        }
    }
}
