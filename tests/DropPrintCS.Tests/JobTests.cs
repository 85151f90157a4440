using System;
using System.IO;
using System.Linq;
using System.Threading;
using DropPrintCS;
using Xunit;

namespace DropPrintCS.Tests
{
    public class JobTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dropprint-jobs-" + Guid.NewGuid().ToString("N"));

        public JobTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void GetValueReadsTheQuotedValueAfterAnUnquotedKey()
        {
            string profile = "title \"printer is here\"\nprinter \"Office\"\ncopies \"3\"\n";
            Assert.Equal("Office", DropZoneCS.GetValue(profile, "printer", "none"));
            Assert.Equal("3", DropZoneCS.GetValue(profile, "copies", "1"));
            Assert.Equal("Tray", DropZoneCS.GetValue(profile, "tray-name", "Tray"));
        }

        [Fact]
        public void AMissingFileStopsTheJob()
        {
            var job = new Job(0, "", _dir, false, Path.Combine(_dir, "gone.pdf"), 1, 1, "default", 10);
            job.ProcessOneStep();
            Assert.Equal(Job.JobStatus.stopped, job.Status);
            Assert.Equal(Properties.Resources.FileNotExist, job.Error);
        }

        [Fact]
        public void APathAlreadyQueuedKeepsTheFirstJob()
        {
            string file = Path.Combine(_dir, "a.pdf");
            File.WriteAllText(file, "%PDF-1.4");
            var dispatcher = new JobsDispatcher();
            dispatcher.CreateJobs(0, file, "first");
            dispatcher.CreateJobs(0, file, "second");
            Assert.Single(dispatcher.jobs);
            Assert.Equal("first", dispatcher.jobs[file].Profile);
        }

        [Theory]
        [InlineData(0, 2)]
        [InlineData(1, 1)]
        public void LogTypeSelectsTheRecordsWritten(int logType, int lines)
        {
            string log = Path.Combine(_dir, "log.txt");
            string kept = Path.Combine(_dir, "kept.pdf");
            string deleted = Path.Combine(_dir, "deleted.pdf");
            File.WriteAllText(kept, "%PDF-1.4");
            File.WriteAllText(deleted, "%PDF-1.4");
            var dispatcher = new JobsDispatcher { IsUsingLog = true, LogPath = log, LogType = logType };
            dispatcher.CreateJobs(0, kept, "default", deleteInFile: false);
            dispatcher.CreateJobs(0, deleted, "default", deleteInFile: true);
            File.Delete(kept);
            File.Delete(deleted);

            dispatcher.Start();
            for (int i = 0; i < 50 && dispatcher.jobs.Count > 0; i++)
                Thread.Sleep(100);
            dispatcher.Stop();

            string[] written = File.ReadAllLines(log);
            Assert.Equal(lines, written.Length);
            Assert.Contains(written, l => l.Contains(";ERROR;") && l.Contains(Properties.Resources.FileNotExist));
        }
    }
}
