using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DropPrintCS.Tests
{
    /// <summary>What the tests share: the program's registry key, private members, message loops.</summary>
    internal static class Helpers
    {
        internal const string Key = "Software\\GalviVel\\DropPrintCS";

        static Helpers()
        {
            // As Program.Main does: the WCF client's completions must not wait for a form's thread.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        /// <summary>Starts from an empty key holding only the given values.</summary>
        internal static void ResetRegistry(params (string Name, object Value)[] values)
        {
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            RunKey().Dispose();
            using (var rk = Registry.CurrentUser.CreateSubKey(Key))
            {
                foreach (var (name, value) in values)
                    rk.SetValue(name, value);
            }
        }

        internal static object RegistryValue(string name)
        {
            using (var rk = Registry.CurrentUser.OpenSubKey(Key))
                return rk?.GetValue(name);
        }

        internal static RegistryKey RunKey()
        {
            return Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
        }

        internal static object Call(object target, string method, params object[] args)
        {
            var info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return info.Invoke(target, args);
        }

        internal static T Field<T>(object target, string name)
        {
            var info = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)info.GetValue(target);
        }

        /// <summary>Runs this thread's message loop until the condition holds or the time is up.</summary>
        internal static bool PumpUntil(Func<bool> condition, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (condition())
                    return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// Answers the modal windows that an action opens: each open form is handed to the
        /// answer, from a timer of this thread's loop, and the message boxes' texts are returned.
        /// </summary>
        internal static List<string> WithDialogs(Action action, Action<Form> answer = null)
        {
            var texts = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                        form.Close();
                    }
                    else if (form.Modal)
                    {
                        answer?.Invoke(form);
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return texts;
        }

        /// <summary>
        /// Runs a static method in a new domain and returns what it stored with SetData under
        /// "result". The domain first runs an executable, so that it has the entry assembly that
        /// a test host lacks and the started program has.
        /// </summary>
        internal static string InEntryDomain(CrossAppDomainDelegate method, params (string Name, string Value)[] data)
        {
            var domain = AppDomain.CreateDomain("entry", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicMan.exe"));
                foreach (var (name, value) in data)
                    domain.SetData(name, value);
                domain.DoCallBack(method);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>A drop zone as the program starts it, shown, so that its Load has run.</summary>
        internal static DropZoneCS OpenZone()
        {
            var zone = new DropZoneCS();
            zone.Show();
            return zone;
        }

        internal static void Drop(DropZoneCS zone, params string[] paths)
        {
            var data = new DataObject(DataFormats.FileDrop, paths);
            var drag = new DragEventArgs(data, 0, 10, 10, DragDropEffects.All, DragDropEffects.None);
            Call(zone, "labelDropTarget_DragEnter", zone.labelDropTarget, drag);
            Call(zone, "labelDropTarget_DragDrop", zone.labelDropTarget, drag);
        }

        internal static byte[] Pdf(int pages)
        {
            string kids = string.Join(" ", Enumerable.Range(0, pages).Select(i => (3 + i) + " 0 R"));
            string objects = string.Concat(Enumerable.Range(0, pages).Select(i => (3 + i) + " 0 obj << /Type /Page /Parent 2 0 R >> endobj\n"));
            return System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n2 0 obj << /Type /Pages /Kids ["
                + kids + "] /Count " + pages + " >> endobj\n" + objects + "%%EOF\n");
        }

        internal static string NewFolder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "dropprint-" + name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// The print-service stand-in of stubs/PrintService, started for the tests on a free local
    /// port over https, with two profiles of its own and an output folder.
    /// </summary>
    public sealed class PrintServiceFixture : IDisposable
    {
        public string Url { get; }
        public string Output { get; }
        private readonly Process _process;

        public PrintServiceFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string profiles = Helpers.NewFolder("profiles");
            File.WriteAllText(Path.Combine(profiles, "default.txt"), "printer \"Office Laser\"\ncopies \"1\"\ntray-name \"Tray 1\"\n");
            File.WriteAllText(Path.Combine(profiles, "photo.txt"), "printer \"Photo Printer\"\ncopies \"2\"\ntray-name \"Manual feed\"\n");
            Output = Helpers.NewFolder("printed");
            Url = "https://localhost:" + port + "/PDFPrintServiceCSSOAP";

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintService.exe");
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --prefix https://localhost:" + port + "/ --profiles \""
                + profiles + "\" --output \"" + Output + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string line = _process.StandardOutput.ReadLine();
            Assert.True(line != null && line.StartsWith("print service listening"), line ?? _process.StandardError.ReadToEnd());
            new Thread(() => _process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            new Thread(() => _process.StandardError.ReadToEnd()) { IsBackground = true }.Start();
        }

        public string Printed(string printer, string label)
        {
            return Path.Combine(Output, printer, label);
        }

        public void Dispose()
        {
            try { _process.Kill(); } catch { }
        }
    }

    [CollectionDefinition("PrintService")]
    public class PrintServiceCollection : ICollectionFixture<PrintServiceFixture>
    {
    }
}
