/*
 * Tests waypoint handling in MainForm: adding a named point through a two-box dialog from either
 * add-waypoint menu handler, how the map looks around its centre before and after one zoom-in,
 * saving waypoints as GPX through a file dialog, and clearing them. Each dialog is answered by a
 * handler registered before the menu call that opens it. The form's private waypoints list is
 * fetched once, and the tests watch that same instance for additions and clears.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Minomex.FindMe;
using Xunit;

namespace FindMe.Tests
{
    public class WaypointTests
    {
        static void Answer(string name, string button)
        {
            App.OnDialog(delegate(Form dialog)
            {
                List<TextBox> boxes = App.All<TextBox>(dialog);
                boxes[0].Text = name;
                // The description is fixed so the test can assert it after OK.
                boxes[1].Text = "by the river";
                App.Click(dialog, button);
            });
        }

        [Fact]
        public void AddWaypointHereAddsANamedPointAtTheCentreDrawnFromLevel15()
        {
            MainForm main = App.Start("StartLevel:14\nMapFolder:none\n");
            List<POI> waypoints = App.Get<List<POI>>(main, "waypoints");
            Answer("Camp", "Cancel");
            App.Menu(main, "addWaypointMenuItem_Click");
            Assert.Empty(waypoints);

            Answer("Camp", "OK");
            // This is a second handler name from the one above, answered by the same kind of
            // dialog.
            App.Menu(main, "addWaypointMainMenuItem_Click");
            Assert.Single(waypoints);
            Assert.Equal("Camp", waypoints[0].Name);
            Assert.Equal("by the river", waypoints[0].Description);
            // Only the latitude is compared, against the form's current position.
            Assert.Equal(App.Get<GpsPoint>(main, "position").Latitude, waypoints[0].Latitude);

            Bitmap map = App.Map(main);
            // Two pixels up and left of centre; on a 200x200 map this is (98,98).
            Point corner = new Point(map.Width / 2 - 2, map.Height / 2 - 2);
            Assert.NotEqual(Color.Black.ToArgb(), map.GetPixel(corner.X, corner.Y).ToArgb());
            App.Get<Button>(main, "zoomInButton").PerformClick();
            // After one zoom-in click, the same pixel must be black.
            Assert.Equal(Color.Black.ToArgb(), App.Map(main).GetPixel(corner.X, corner.Y).ToArgb());
            App.Close(main);
        }

        [Fact]
        public void SaveWaypointsWritesGpxWithEscapedTextAndClearLeavesNothingToSave()
        {
            MainForm main = App.Start();
            List<POI> waypoints = App.Get<List<POI>>(main, "waypoints");
            // The name holds &, quotes, an apostrophe and angle brackets, so the round trip checks
            // escaping. The assertions below show that the third argument is longitude and the
            // fourth is latitude: 44.75 becomes lat and -3.25 becomes lon.
            waypoints.Add(new POI("Tom & \"Jerry's\" <den>", "by the river", 20.5, 44.75, int.MaxValue, 0));
            waypoints.Add(new POI("Camp", "", -3.25, 10.5, int.MaxValue, 0));
            string file = Path.Combine(Path.GetTempPath(), "FindMe.Tests", "saved.gpx");
            // This stops a file from an earlier run from satisfying the load below.
            File.Delete(file);
            App.OnDialog(delegate(Form dialog)
            {
                // The file name box is taken to be the combo box whose text ends in ".gpx".
                App.All<ComboBox>(dialog).Find(delegate(ComboBox box) { return box.Text.EndsWith(".gpx"); }).Text = file;
                App.Click(dialog, "Save");
            });
            App.Menu(main, "saveWaypointsMenuItem_Click");

            XmlDocument gpx = new XmlDocument();
            gpx.Load(file);
            XmlNodeList points = gpx.SelectNodes("/gpx/wpt");
            Assert.Equal(2, points.Count);
            Assert.Equal("Tom & \"Jerry's\" <den>", points[0]["name"].InnerText);
            // The coordinate must be written with a dot decimal separator.
            Assert.Equal("44.75", points[0].Attributes["lat"].Value);
            Assert.Equal("-3.25", points[1].Attributes["lon"].Value);

            App.Menu(main, "clearWaypointsMenuItem_Click");
            Assert.Empty(waypoints);
            // With the list empty, saving must show this message instead of writing a file.
            Assert.Equal("Nothing to save.", App.Message(() => App.Menu(main, "saveWaypointsMenuItem_Click")));
            App.Close(main);
        }
    }
}
