/*
 * Shows a point of interest's name in bold above its description. The single OK button is both
 * Accept and Cancel button, so Enter or Escape closes the dialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Minomex.FindMe
{
    /// <summary>
    /// The name and description of the point of interest whose marker was tapped.
    /// </summary>
    public class InfoForm : Form
    {
        public InfoForm(POI point)
        {
            Label nameLabel = new Label();
            nameLabel.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            nameLabel.Location = new Point(8, 8);
            nameLabel.Size = new Size(224, 20);
            nameLabel.Text = point.Name;
            // With UseMnemonic off, an ampersand in a name is shown as typed and is not turned
            // into an access-key underline.
            nameLabel.UseMnemonic = false;

            Label descriptionLabel = new Label();
            descriptionLabel.Location = new Point(8, 32);
            // The description gets 92 pixels of height, from 32 down to just above the OK button
            // at 128.
            descriptionLabel.Size = new Size(224, 92);
            descriptionLabel.Text = point.Description;
            descriptionLabel.UseMnemonic = false;

            this.Controls.AddRange(new Control[] { nameLabel, descriptionLabel });
            this.AcceptButton = Dialogs.AddButton(this, "OK", 160, 128, DialogResult.OK);
            this.CancelButton = this.AcceptButton;
            this.ClientSize = new Size(240, 160);
            this.Text = "Info";
        }
    }
}
