/*
 * Builds the About dialog: one label with the running assembly's version, and an OK button from
 * Dialogs.AddButton that is both Accept and Cancel button, so Enter or Escape closes it.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Minomex.FindMe
{
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Label label = new Label();
            label.Location = new Point(8, 8);
            label.Size = new Size(224, 40);
            label.Text = "FindMe " + Assembly.GetExecutingAssembly().GetName().Version;

            this.Controls.Add(label);
            this.AcceptButton = Dialogs.AddButton(this, "OK", 160, 56, DialogResult.OK);
            this.CancelButton = this.AcceptButton;
            this.ClientSize = new Size(240, 88);
            this.Text = "About";
        }
    }
}
