using System;
using System.Windows.Forms;

namespace Minomex.FindMe
{
    static class Program
    {
        /// <summary> 
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            MainForm main = new MainForm();
            // The splash screen becomes the message loop's main form, so the application ends when
            // it closes, not MainForm.
            SplashScreen ss = new SplashScreen(main);
            Application.Run(ss);
        }
    }
}
