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

            Label portLabel = new Label();
            portLabel.Location = new Point(8, 8);
            portLabel.Size = new Size(224, 16);
            portLabel.Text = "Port";
            portBox.Location = new Point(8, 26);
            portBox.Size = new Size(224, 20);
            portBox.Text = settings["Port"] as string;

            Label folderLabel = new Label();
            folderLabel.Location = new Point(8, 52);
            folderLabel.Size = new Size(224, 16);
            folderLabel.Text = "Map folder";
            folderBox.Location = new Point(8, 70);
            folderBox.Size = new Size(192, 20);
            folderBox.Text = settings["MapFolder"] as string;

            Button browseButton = new Button();
            browseButton.Location = new Point(204, 69);
            browseButton.Size = new Size(28, 22);
            browseButton.Text = "...";
            browseButton.Click += new EventHandler(browseButton_Click);

            Button okButton = new Button();
            okButton.Location = new Point(80, 100);
            okButton.Size = new Size(72, 24);
            okButton.Text = "OK";
            okButton.Click += new EventHandler(okButton_Click);

            Button cancelButton = new Button();
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(160, 100);
            cancelButton.Size = new Size(72, 24);
            cancelButton.Text = "Cancel";

            this.Controls.AddRange(new Control[] { portLabel, portBox, folderLabel, folderBox, browseButton, okButton, cancelButton });
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.ClientSize = new Size(240, 132);
            this.Text = "Settings";
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            OpenNETCF.Windows.Forms.FolderBrowserDialog dialog = new OpenNETCF.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = folderBox.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                folderBox.Text = dialog.SelectedPath;
            }
            dialog.Dispose();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            settings["Port"] = portBox.Text;
            settings["MapFolder"] = folderBox.Text;
            this.DialogResult = DialogResult.OK;
        }
    }
}
