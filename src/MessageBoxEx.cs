/*
 * Passes each call straight to MessageBox.Show with the same arguments and returns the button the
 * user chose; the second overload also takes an owner window for the box.
 */
using System.Windows.Forms;

namespace DropPrintCS
{
    /// <summary>
    /// Message boxes of the program, shown through MessageBox.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
        }
    }
}
