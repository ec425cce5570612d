/*
 * Edits two entries of a Hashtable shared with the caller, changing it in place. Each text box is
 * filled from its key when the form is built; a missing or non-string entry gives null through
 * 'as', which the box shows as empty. The browse button opens a folder picker that can replace the
 * folder text, and only OK's Click handler copies both boxes back into the table.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Minomex.FindMe
{
    /// <summary>
    /// Edits the "Port" and "MapFolder" settings; OK keeps the changes, Cancel leaves the table as
    /// it was. Both take effect at the next start, when MainForm reads them.
    /// </summary>
    public class SettingsForm : Form
    {
        private Hashtable settings;
        private TextBox portBox = new TextBox();
        private TextBox folderBox = new TextBox();

        public SettingsForm(Hashtable settings)
        {
            this.settings = settings;

            Dialogs.AddField(this, "Port", portBox, 8, 224);
            portBox.Text = settings["Port"] as string;
            // The folder box is 192 pixels wide, not 224, which leaves room on its right for the
            // browse button at x 204.
            Dialogs.AddField(this, "Map folder", folderBox, 52, 192);
            folderBox.Text = settings["MapFolder"] as string;

            Button browseButton = new Button();
            // A y of 69 lines the button up with the folder box, which AddField places at 52 + 18
            // = 70.
            browseButton.Location = new Point(204, 69);
            browseButton.Size = new Size(28, 22);
            browseButton.Text = "...";
            browseButton.Click += new EventHandler(browseButton_Click);
            this.Controls.Add(browseButton);

            Button okButton = Dialogs.AddButton(this, "OK", 80, 100, DialogResult.OK);
            okButton.Click += new EventHandler(okButton_Click);
            this.AcceptButton = okButton;
            this.CancelButton = Dialogs.AddButton(this, "Cancel", 160, 100, DialogResult.Cancel);
            this.ClientSize = new Size(240, 132);
            this.Text = "Settings";
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            OpenNETCF.Windows.Forms.FolderBrowserDialog dialog = new OpenNETCF.Windows.Forms.FolderBrowserDialog();
            // The picker opens at the typed path, and only an OK answer replaces the box text.
            dialog.SelectedPath = folderBox.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                folderBox.Text = dialog.SelectedPath;
            }
            dialog.Dispose();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Both keys are written even when unchanged, so after OK each one holds a string,
            // empty if its box was empty.
            settings["Port"] = portBox.Text;
            settings["MapFolder"] = folderBox.Text;
        }
    }
}
