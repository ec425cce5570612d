/*
 * Drives the settings and about dialogs of a started MainForm through their menu handlers. Before
 * each menu call, a handler registered with App.OnDialog answers the dialog that call opens. The
 * static shown field carries what the dialog displayed back to the assertions, and the form's
 * settings Hashtable shows what was kept.
 */
using System.Collections;
using System.Windows.Forms;
using Minomex.FindMe;
using Xunit;

namespace FindMe.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Static so that the delegate built in Answer and the test bodies share one value.
        /// </summary>
        static string shown;

        static void Answer(string port, string folder, string button)
        {
            App.OnDialog(delegate(Form dialog)
            {
                // Records both boxes' starting values, joined by a space, before they are
                // overwritten; for example "/dev/ttyS0 /maps".
                shown = App.All<TextBox>(dialog)[0].Text + " " + App.All<TextBox>(dialog)[1].Text;
                App.All<TextBox>(dialog)[0].Text = port;
                App.All<TextBox>(dialog)[1].Text = folder;
                App.Click(dialog, button);
            });
        }

        [Fact]
        public void SettingsKeepsPortAndMapFolderAfterOkAndDropsThemAfterCancel()
        {
            MainForm main = App.Start("Port:/dev/ttyS0\nMapFolder:/maps\n");
            // The test reads this same instance after both dialogs, so it passes only if OK writes
            // into this table rather than replacing it.
            Hashtable settings = App.Get<Hashtable>(main, "settings");
            // Cancel must leave the values parsed from the start text unchanged.
            Answer("/dev/ttyUSB1", "/other", "Cancel");
            App.Menu(main, "settingsMenuItem_Click");
            Assert.Equal("/dev/ttyS0 /maps", shown);
            Assert.Equal("/dev/ttyS0", settings["Port"]);
            Assert.Equal("/maps", settings["MapFolder"]);

            Answer("/dev/ttyUSB1", "/other", "OK");
            App.Menu(main, "settingsMenuItem_Click");
            Assert.Equal("/dev/ttyUSB1", settings["Port"]);
            Assert.Equal("/other", settings["MapFolder"]);
            App.Close(main);
        }

        [Fact]
        public void AboutShowsTheNameAndVersion()
        {
            MainForm main = App.Start();
            App.OnDialog(delegate(Form dialog)
            {
                shown = App.All<Label>(dialog)[0].Text;
                App.Click(dialog, "OK");
            });
            App.Menu(main, "aboutMenuItem_Click");
            Assert.Equal("FindMe 1.0.0.0", shown);
            App.Close(main);
        }
    }
}
