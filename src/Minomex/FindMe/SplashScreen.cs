using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Minomex.FindMe
{
    /// <summary>
    /// Shown while MainForm.Init reads the settings, the tile index and the points on a thread of
    /// its own; Init then shows MainForm and hides this form through DoClose.
    /// </summary>
    public class SplashScreen : Form
    {
        private MainForm main;

        public SplashScreen(MainForm main)
        {
            this.main = main;
            main.splashScreen = this;
            // CloseSplash calls Invoke on MainForm from Init's thread, which needs its handle.
            IntPtr handle = main.Handle;

            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = "FindMe\r\nLoading maps ...";

            this.Controls.Add(label);
            this.ClientSize = new Size(240, 100);
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FenviNo";
            this.Load += new EventHandler(SplashScreen_Load);
        }

        private void SplashScreen_Load(object sender, EventArgs e)
        {
            new Thread(new ThreadStart(main.Init)).Start();
        }

        /// <summary>
        /// Hides the splash: it is the message loop's main form, so closing it would end the
        /// program, which ends through MainForm's Exit instead.
        /// </summary>
        public void DoClose(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
