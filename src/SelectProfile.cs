/*
 * Collects print options for a drop: the caller sets Profiles and DefaultProfile before showing
 * the form, Load fills the list, and OK copies the controls into the read-only properties, which
 * keep their defaults after Cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DropPrintCS
{
    /// <summary>
    /// Asks on a drop which profile, how many copies, whether to preview and which paper tray to
    /// print with. IsSelectedProfile is true only after OK.
    /// </summary>
    public partial class SelectProfile : Form
    {
        public string DefaultProfile { get; set; }
        public List<string> Profiles { get; set; }
        public bool IsSelectedProfile { get; private set; }
        public string SelectedProfile { get; private set; }
        public int Copies { get; private set; }
        public bool ShowPreview { get; private set; }
        public string PaperTray { get; private set; }

        public SelectProfile()
        {
            InitializeComponent();
        }

        private void SelectProfile_Load(object sender, EventArgs e)
        {
            if (Profiles != null)
            {
                foreach (string profile in Profiles)
                {
                    cmbProfiles.Items.Add(profile);
                }
            }
            // Preselects DefaultProfile when it is listed, otherwise the first entry; with no
            // profiles nothing is selected, so OK then yields an empty SelectedProfile.
            if (cmbProfiles.Items.Contains(DefaultProfile))
                cmbProfiles.SelectedItem = DefaultProfile;
            else if (cmbProfiles.Items.Count > 0)
                cmbProfiles.SelectedIndex = 0;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            IsSelectedProfile = true;
            SelectedProfile = cmbProfiles.Text;
            // The spin box is limited to 1 through 999, so the cast to int cannot overflow.
            Copies = (int)updCopies.Value;
            ShowPreview = chkShowPreview.Checked;
            PaperTray = txtPaperTray.Text;
            Close();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            IsSelectedProfile = false;
            Close();
        }
    }
}
