/*
 * Stores and restores a form's screen location in the current user's registry. SavePosition writes
 * X and Y as numbers. LoadPosition applies them only when both values exist and parse as integers,
 * and it must run before the form is shown to have any effect.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DropPrintCS
{
    /// <summary>
    /// Keeps a form's location under HKCU\keyPath, in the values prefix + "Left" and prefix + "Top".
    /// </summary>
    public static class WindowsPosition
    {
        public static void LoadPosition(string keyPath, string prefix, Form form)
        {
            using (var rk = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                // With no key, the form keeps its own start position.
                if (rk == null)
                    return;
                object left = rk.GetValue(prefix + "Left");
                object top = rk.GetValue(prefix + "Top");
                if (left != null && top != null && int.TryParse(left.ToString(), out int x) && int.TryParse(top.ToString(), out int y))
                {
                    // Without Manual, the form's StartPosition setting would replace this Location
                    // when the form is shown.
                    form.StartPosition = FormStartPosition.Manual;
                    form.Location = new Point(x, y);
                }
            }
        }

        public static void SavePosition(string keyPath, string prefix, Form form)
        {
            using (var rk = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                rk.SetValue(prefix + "Left", form.Location.X);
                rk.SetValue(prefix + "Top", form.Location.Y);
            }
        }
    }
}
