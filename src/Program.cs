using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DropPrintCS
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Mono's WCF client would post its completions to this thread while a button's sync
            // call (Test connection) waits on it.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DropZoneCS());
        }

        /// <summary>
        /// The e-mail tool lies in the program's own folder.
        /// </summary>
        internal static string GetEMailPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EMail.exe");
        }

        /// <summary>
        /// The /LANG= value for the e-mail tool from the stored Language setting: 0 system
        /// default, 1 English, 2 German.
        /// </summary>
        internal static string GetEMailLanguage()
        {
            string lang = "0";
            using (var rk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                if (rk != null)
                    lang = rk.GetValue("Language", "0").ToString();
            }
            if (lang == "2")
                return "DE";
            if (lang == "1")
                return "EN";
            return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper();
        }
    }
}
