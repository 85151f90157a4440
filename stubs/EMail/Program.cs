// Stand-in for the outside e-mail tool that DropPrintCS starts at Program.GetEMailPath() with the
// arguments of DropZoneCS.GetEMailArguments. With /config it writes MailSettings.xml at the
// /XMLPROFILE path with default fields when none is there, and exits. Otherwise it reads
// MailSettings.xml and makes one message to the recipient with each /FILES entry of /FOLDER
// attached; no mail server is to be had, so System.Net.Mail delivers it as an .eml file into the
// folder Pickup beside MailSettings.xml. A missing file makes no message and exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Xml.Linq;

namespace EMail
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                options[(eq < 0 ? arg : arg.Substring(0, eq)).TrimStart('/')] = eq < 0 ? "" : arg.Substring(eq + 1).Trim('"');
            }
            if (!options.TryGetValue("XMLPROFILE", out string settingsPath))
            {
                Console.Error.WriteLine("e-mail tool: /XMLPROFILE is missing");
                return 2;
            }
            if (!File.Exists(settingsPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
                new XElement("MailSettings",
                    new XElement("Sender", "dropprint@localhost"),
                    new XElement("Recipient", "printed@localhost"),
                    new XElement("Subject", "Printed documents")).Save(settingsPath);
                Console.WriteLine("e-mail tool: default settings written to " + settingsPath);
            }
            if (options.ContainsKey("config"))
                return 0;

            var settings = XElement.Load(settingsPath);
            string folder = options.TryGetValue("FOLDER", out string f) ? f : "";
            var files = (options.TryGetValue("FILES", out string list) ? list : "")
                .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => Path.Combine(folder, name)).ToList();
            string missing = files.FirstOrDefault(file => !File.Exists(file));
            if (files.Count == 0 || missing != null)
            {
                Console.Error.WriteLine("e-mail tool: no message made, file not found: " + (missing ?? "(none given)"));
                return 1;
            }

            string pickup = Path.Combine(Path.GetDirectoryName(settingsPath), "Pickup");
            Directory.CreateDirectory(pickup);
            using (var message = new MailMessage((string)settings.Element("Sender"), (string)settings.Element("Recipient"))
            {
                Subject = (string)settings.Element("Subject"),
                Body = string.Join(Environment.NewLine, files.Select(Path.GetFileName))
            })
            using (var smtp = new SmtpClient("localhost") { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickup })
            {
                foreach (string file in files)
                    message.Attachments.Add(new Attachment(file));
                smtp.Send(message);
            }
            Console.WriteLine("e-mail tool: message with " + files.Count + " attachment(s) to " + (string)settings.Element("Recipient") + " in " + pickup);
            return 0;
        }
    }
}
