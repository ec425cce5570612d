using System.Drawing;
using System.Windows.Forms;

namespace Minomex.FindMe
{
    /// <summary>
    /// The GPS Log window: every line received, the newest last. MainForm keeps one and shows it
    /// again each time, so closing it by hand only hides it.
    /// </summary>
    public class LogForm : Form
    {
        private ListBox listBox;

        public LogForm()
        {
            listBox = new ListBox();
            listBox.Dock = DockStyle.Fill;
            listBox.Font = new Font("Tahoma", 7F, FontStyle.Regular);

            this.Controls.Add(listBox);
            this.ClientSize = new Size(240, 268);
            this.Text = "GPS Log";
            this.FormClosing += new FormClosingEventHandler(LogForm_FormClosing);
        }

        public void AppendMessage(string message)
        {
            listBox.Items.Add(message);
            listBox.TopIndex = listBox.Items.Count - 1;
        }

        private void LogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}
