// Stand-in for the outside SOAP print service that DropPrintCS talks to through
// ServiceReference1.WSTService2Client. It answers, over HTTP(S) and SOAP 1.1, the six operations the
// program calls: GetSettingsCollection, DownloadProfile, UploadJobEx8, GetStatus,
// GetServerVersion and GetServerHash; any other operation gets a SOAP fault. Profiles are text
// files (<name>.txt) in a profiles folder. The printer is a plain stand-in for the device: printing
// a job writes the document into <output folder>/<the profile's printer>/<label>.
//
// Usage: mono PrintService.exe [--prefix https://localhost:8007/] [--profiles DIR] [--output DIR]
//                              [--user admin] [--password pdfprint]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace PrintService
{
    internal class PrintJob
    {
        public string Guid;
        public string Profile;
        public string Label;
        public byte[] Data;
        public DateTime Uploaded;
        public volatile int Status = 1;
    }

    internal static class Program
    {
        private const string Tempuri = "http://tempuri.org/";
        private const string DataContractNs = "http://schemas.datacontract.org/2004/07/WSTService";
        private const int PrintSeconds = 2;

        private static string _profiles;
        private static string _output;
        private static string _user;
        private static string _password;
        private static readonly ConcurrentDictionary<string, PrintJob> Jobs = new ConcurrentDictionary<string, PrintJob>();
        private static readonly BlockingCollection<PrintJob> Queue = new BlockingCollection<PrintJob>();

        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>
            {
                ["--prefix"] = "https://localhost:8007/",
                ["--profiles"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "profiles"),
                ["--output"] = Path.Combine(Environment.CurrentDirectory, "printed"),
                ["--user"] = "admin",
                ["--password"] = "pdfprint"
            };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!options.ContainsKey(args[i]))
                {
                    Console.Error.WriteLine("unknown option " + args[i]);
                    return 2;
                }
                options[args[i]] = args[i + 1];
            }
            string prefix = options["--prefix"];
            _profiles = options["--profiles"];
            _output = options["--output"];
            _user = options["--user"];
            _password = options["--password"];

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            bool https = prefix.StartsWith("https", StringComparison.OrdinalIgnoreCase);
            if (https)
            {
                MakeCertificate(new Uri(prefix.Replace("*", "localhost").Replace("+", "localhost")).Port);
            }
            listener.Start();
            new Thread(Printer) { IsBackground = true }.Start();
            Console.WriteLine("print service listening on " + prefix + ", profiles in " + _profiles + ", printing into " + _output);

            while (true)
            {
                Handle(listener.GetContext(), https);
            }
        }

        /// <summary>
        /// HttpListener serves https on port P with ~/.config/.mono/httplistener/P.cer and P.pvk. Every
        /// port gets the same self-signed certificate for localhost, made once and then added to this
        /// user's trusted roots, as a service's administrator has its clients trust its certificate:
        /// the program checks the certificate of the service.
        /// </summary>
        private static void MakeCertificate(int port)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            string cer = Path.Combine(folder, "localhost.cer");
            string pvk = Path.Combine(folder, "localhost.pvk");
            if (!File.Exists(cer) || !File.Exists(pvk))
            {
                Directory.CreateDirectory(folder);
                Run("makecert", "-r -eku 1.3.6.1.5.5.7.3.1 -n \"CN=localhost\" -sv \"" + pvk + "\" \"" + cer + "\"");
                string pem = Path.Combine(folder, "localhost.pem");
                File.WriteAllText(pem, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(File.ReadAllBytes(cer), Base64FormattingOptions.InsertLineBreaks)
                    + "\n-----END CERTIFICATE-----\n");
                Run("cert-sync", "--user \"" + pem + "\"");
            }
            File.Copy(cer, Path.Combine(folder, port + ".cer"), true);
            File.Copy(pvk, Path.Combine(folder, port + ".pvk"), true);
        }

        private static void Run(string program, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
        }

        private static void Handle(HttpListenerContext context, bool https)
        {
            try
            {
                // The whole request is read before any answer, so that the connection stays usable.
                var request = new XmlDocument();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                if (https && !Authorized(context.Request.Headers["Authorization"]))
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"PrintService\"");
                    context.Response.Close();
                    return;
                }
                request.LoadXml(body);
                var ns = new XmlNamespaceManager(request.NameTable);
                ns.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                var operation = request.SelectSingleNode("/s:Envelope/s:Body/*", ns) as XmlElement;
                if (operation == null)
                {
                    Reply(context, 500, Fault("No SOAP body"));
                    return;
                }
                string result;
                try
                {
                    result = Call(operation);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(operation.LocalName + ": fault: " + ex.Message);
                    Reply(context, 500, Fault(ex.Message));
                    return;
                }
                Reply(context, 200, "<" + operation.LocalName + "Response xmlns=\"" + Tempuri + "\">" + result
                    + "</" + operation.LocalName + "Response>");
            }
            catch (Exception ex)
            {
                Console.WriteLine("request failed: " + ex.Message);
                try { context.Response.Abort(); } catch { }
            }
        }

        /// <summary>HTTP Basic: "Basic " and the Base64 of user:password.</summary>
        private static bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            if (pair == _user + ":" + _password)
                return true;
            Console.WriteLine("refused: wrong user name or password");
            return false;
        }

        private static string Arg(XmlElement operation, string name)
        {
            var node = operation.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name);
            return node?.InnerText ?? "";
        }

        private static string Call(XmlElement operation)
        {
            string op = operation.LocalName;
            string result = "<" + op + "Result xmlns:a=\"" + DataContractNs + "\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\"";
            switch (op)
            {
                case "GetSettingsCollection":
                    {
                        var names = Directory.Exists(_profiles)
                            ? Directory.GetFiles(_profiles, "*.txt").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n)
                            : Enumerable.Empty<string>();
                        return result + ">" + string.Concat(names.Select(n => "<a:EngineSettings><a:Name>" + Escape(n) + "</a:Name></a:EngineSettings>"))
                            + "</" + op + "Result>";
                    }
                case "DownloadProfile":
                    {
                        string file = ProfileFile(Arg(operation, "profileName"));
                        if (file == null)
                            return result + " i:nil=\"true\"/>";
                        return result + ">" + Convert.ToBase64String(File.ReadAllBytes(file)) + "</" + op + "Result>";
                    }
                case "UploadJobEx8":
                    {
                        var job = new PrintJob
                        {
                            Guid = Guid.NewGuid().ToString(),
                            Profile = Arg(operation, "settingsName"),
                            Label = Arg(operation, "label"),
                            Data = Convert.FromBase64String(Arg(operation, "data")),
                            Uploaded = DateTime.Now
                        };
                        Jobs[job.Guid] = job;
                        Queue.Add(job);
                        int pages = CountPages(job.Data);
                        Console.WriteLine("UploadJobEx8: job " + job.Guid + " '" + job.Label + "', profile '" + job.Profile + "', " + pages + " page(s)");
                        return result + "><a:JobGuid>" + job.Guid + "</a:JobGuid><a:PageCount>" + pages + "</a:PageCount></" + op + "Result>";
                    }
                case "GetStatus":
                    {
                        PrintJob job;
                        int status = Jobs.TryGetValue(Arg(operation, "jobID"), out job) ? job.Status : 6;
                        return "<" + op + "Result>" + status + "</" + op + "Result>";
                    }
                case "GetServerVersion":
                    return "<" + op + "Result>" + Version() + "</" + op + "Result>";
                case "GetServerHash":
                    return "<" + op + "Result>" + ServerHash() + "</" + op + "Result>";
                default:
                    throw new NotSupportedException("The operation " + op + " is not served");
            }
        }

        /// <summary>Prints the queued jobs one after another: 1 queued, 2 printing, 4 printed, 6 failed.</summary>
        private static void Printer()
        {
            foreach (var job in Queue.GetConsumingEnumerable())
            {
                job.Status = 2;
                Thread.Sleep(PrintSeconds * 1000);
                string file = ProfileFile(job.Profile);
                if (file == null)
                {
                    Console.WriteLine("job " + job.Guid + " failed: unknown profile '" + job.Profile + "'");
                    job.Status = 6;
                    continue;
                }
                if (CountPages(job.Data) == 0)
                {
                    Console.WriteLine("job " + job.Guid + " failed: '" + job.Label + "' is not a PDF");
                    job.Status = 6;
                    continue;
                }
                string printer = GetValue(File.ReadAllText(file), "printer", "Default printer");
                string folder = Path.Combine(_output, printer);
                Directory.CreateDirectory(folder);
                string target = Path.Combine(folder, Path.GetFileName(job.Label));
                File.WriteAllBytes(target, job.Data);
                job.Status = 4;
                Console.WriteLine("job " + job.Guid + " printed on '" + printer + "': " + target);
            }
        }

        private static string ProfileFile(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return null;
            string file = Path.Combine(_profiles, name + ".txt");
            return File.Exists(file) ? file : null;
        }

        /// <summary>The pages of a PDF are its "/Type /Page" objects; anything that is not a PDF has none.</summary>
        private static int CountPages(byte[] data)
        {
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(data);
            if (!text.StartsWith("%PDF-"))
                return 0;
            return Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count;
        }

        /// <summary>A profile line is an unquoted key followed by its value in quotes.</summary>
        private static string GetValue(string profile, string key, string defaultValue)
        {
            var match = Regex.Match(profile, "^\\s*" + Regex.Escape(key) + "\\s+\"([^\"]*)\"", RegexOptions.Multiline);
            return match.Success && match.Groups[1].Value.Trim().Length > 0 ? match.Groups[1].Value : defaultValue;
        }

        private static string Version()
        {
            return typeof(Program).Assembly.GetName().Version.ToString(3);
        }

        private static int ServerHash()
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in "PrintService " + Version())
                    hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        private static string Fault(string message)
        {
            return "<s:Fault><faultcode>s:Client</faultcode><faultstring xml:lang=\"en-US\">" + Escape(message) + "</faultstring></s:Fault>";
        }

        private static void Reply(HttpListenerContext context, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                + body + "</s:Body></s:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }
    }
}
