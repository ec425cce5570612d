using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Minomex.FindMe;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FindMe.Tests
{
    /// <summary>
    /// Starts FindMe the way Program.Main does, with settings.dat beside FindMe.exe, and drives it
    /// through the handlers that its menus, buttons and map call.
    /// </summary>
    static class App
    {
        public static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "settings.dat");

        /// <summary>
        /// A MGMaps cache with one red tile, 1140_738 at level 11, which holds the default
        /// position 103 px from its left and 48 px from its top, and one layer of points.
        /// </summary>
        public static string MapFolder(string points)
        {
            string folder = Path.Combine(Path.GetTempPath(), "FindMe.Tests", Guid.NewGuid().ToString("N"), "MGMapsCache");
            Directory.CreateDirectory(Path.Combine(folder, "Test_11"));
            using (Bitmap tile = new Bitmap(256, 256))
            {
                using (Graphics g = Graphics.FromImage(tile))
                    g.Clear(Color.Red);
                tile.Save(Path.Combine(folder, "Test_11", "1140_738.mgm"), ImageFormat.Png);
            }
            File.WriteAllText(Path.Combine(folder, "Sights.poi"), points);
            return folder;
        }

        public static MainForm Start(string settings)
        {
            File.WriteAllText(SettingsPath, settings);
            MainForm main = new MainForm();
            SplashScreen splash = new SplashScreen(main);
            splash.Show();
            Pump(delegate { return main.Visible && !splash.Visible; });
            return main;
        }

        public static MainForm Start()
        {
            return Start("MapFolder:" + MapFolder("Square;centre;20.461005277;44.816969166;60000;0"));
        }

        public static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        /// <summary>
        /// What a click on a menu item calls, by the name of its handler.
        /// </summary>
        public static void Menu(MainForm main, string handler)
        {
            Call(main, handler, null, EventArgs.Empty);
        }

        public static void Press(MainForm main, int x, int y)
        {
            Call(main, "displayPane_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public static void Release(MainForm main, int x, int y)
        {
            Call(main, "displayPane_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        /// <summary>
        /// The map as the panel paints it.
        /// </summary>
        public static Bitmap Map(MainForm main)
        {
            Control pane = Get<Control>(main, "displayPane");
            Bitmap map = new Bitmap(pane.Width, pane.Height);
            pane.DrawToBitmap(map, new Rectangle(0, 0, pane.Width, pane.Height));
            return map;
        }

        /// <summary>
        /// Hands the next modal dialog to answer, which must close it.
        /// </summary>
        public static void OnDialog(Action<Form> answer)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                Form dialog = null;
                foreach (Form form in Application.OpenForms)
                    if (form.Modal && form.Visible)
                        dialog = form;
                if (dialog != null)
                {
                    timer.Dispose();
                    answer(dialog);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// The text of the message box that action shows, answered with OK.
        /// </summary>
        public static string Message(Action action)
        {
            string shown = null;
            OnDialog(delegate(Form dialog)
            {
                shown = Get<string>(dialog, "msgbox_text");
                Click(dialog, "OK");
            });
            action();
            return shown;
        }

        public static List<T> All<T>(Control parent) where T : Control
        {
            List<T> found = new List<T>();
            foreach (Control control in parent.Controls)
            {
                if (control is T)
                    found.Add((T)control);
                found.AddRange(All<T>(control));
            }
            return found;
        }

        public static void Click(Form dialog, string text)
        {
            All<Button>(dialog).Find(delegate(Button b) { return b.Text.Replace("&", "") == text; }).PerformClick();
        }

        public static void Close(MainForm main)
        {
            main.Dispose();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
        }
    }
}
