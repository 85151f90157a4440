/*
 * Tests DropZoneCS.GetValue, Job and JobsDispatcher without a print service. Each test gets its
 * own temporary folder, made in the constructor and deleted with its contents in Dispose, since
 * xUnit creates one instance per test.
 */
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
            // The title's quoted value contains "printer", so only a key outside quotes may match;
            // tray-name is absent, so the default comes back.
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
            // The second call for the same path leaves the first job, keyed by its path, in place.
            dispatcher.CreateJobs(0, file, "first");
            dispatcher.CreateJobs(0, file, "second");
            Assert.Single(dispatcher.jobs);
            Assert.Equal("first", dispatcher.jobs[file].Profile);
        }

        [Fact]
        public void AJobThatCannotBeUploadedUsesUpItsAttemptAndIsLogged()
        {
            string log = Path.Combine(_dir, "log.txt");
            string file = Path.Combine(_dir, "no-client.pdf");
            File.WriteAllText(file, "%PDF-1.4");
            // No Client is set, so the upload cannot connect and the failure is logged.
            var dispatcher = new JobsDispatcher { IsUsingLog = true, LogPath = log, LogType = 0 };
            dispatcher.CreateJobs(0, file, "default", deleteInFile: false);

            dispatcher.Start();
            // Three seconds give the single attempt time to run before the dispatcher is stopped.
            Thread.Sleep(3000);
            dispatcher.Stop();

            // Exactly one error line with the connection-failed text is expected; a missing log
            // counts as no lines.
            Assert.Single(File.Exists(log) ? File.ReadAllLines(log) : new string[0],
                l => l.Contains(";ERROR;") && l.Contains(Properties.Resources.strConnectionFailed));
        }
    }
}
