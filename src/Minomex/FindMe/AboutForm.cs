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

            Button okButton = new Button();
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(160, 56);
            okButton.Size = new Size(72, 24);
            okButton.Text = "OK";

            this.Controls.AddRange(new Control[] { label, okButton });
            this.AcceptButton = okButton;
            this.CancelButton = okButton;
            this.ClientSize = new Size(240, 88);
            this.Text = "About";
        }
    }
}
