/*
 * Prints a one-page PDF through the shared print-service fixture with SendByEmail on. It then
 * checks that the mail event is logged and that exactly one new message with the PDF attached
 * appears in the pickup folder. The body runs in the entry domain, takes the service URL and the
 * folder as domain data, and returns "mailed" or a summary of what was missing.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DropPrintCS.Tests
{
    [Collection("PrintService")]
    public class MailTests
    {
        private readonly PrintServiceFixture _service;

        public MailTests(PrintServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void APrintedFileIsMailedAndTheMailIsLogged()
        {
            string folder = Helpers.NewFolder("mail");
            // The e-mail tool's arguments name the entry assembly.
            Assert.Equal("mailed", Helpers.InEntryDomain(PrintAndMail, ("url", _service.Url), ("folder", folder)));
        }

        private static void PrintAndMail()
        {
            string folder = (string)AppDomain.CurrentDomain.GetData("folder");
            string pickup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "GalviVel", "DropPrintCS", "Email", "Pickup");
            // Files already in the pickup folder are noted so that only this run's message is
            // checked.
            var before = Directory.Exists(pickup) ? Directory.GetFiles(pickup) : new string[0];
            string pdf = Path.Combine(folder, "mailed.pdf");
            File.WriteAllBytes(pdf, Helpers.Pdf(1));
            string log = Path.Combine(folder, "Log.txt");
            Helpers.ResetRegistry(("SendByEmail", "True"));

            // InitClient sets the static Client, which the dispatcher is then given.
            DropZoneCS.InitClient((string)AppDomain.CurrentDomain.GetData("url"), "admin", "pdfprint");
            var dispatcher = new JobsDispatcher { Client = DropZoneCS.Client, IsUsingLog = true, LogPath = log, LogType = 0, ProcessingTimeout = 60 };
            dispatcher.Start();
            dispatcher.CreateJobs(0, pdf, "default", deleteInFile: false);
            bool logged = Helpers.PumpUntil(() => File.Exists(log) && File.ReadAllText(log).Contains(";" + Properties.Resources.eventMailed + ";"), 40);
            dispatcher.Stop();

            var messages = Directory.Exists(pickup) ? Directory.GetFiles(pickup).Except(before).Select(File.ReadAllText).ToList() : null;
            // The attachment must name the file and hold the start of the same PDF's base64,
            // compared with line breaks removed since base64 bodies are wrapped.
            bool attached = messages != null && messages.Count == 1 && messages[0].Contains("filename=mailed.pdf")
                && messages[0].Replace("\r\n", "").Contains(Convert.ToBase64String(Helpers.Pdf(1)).Substring(0, 40));
            AppDomain.CurrentDomain.SetData("result", logged && attached ? "mailed" : "logged " + logged + ", messages " + messages?.Count);
        }
    }
}
