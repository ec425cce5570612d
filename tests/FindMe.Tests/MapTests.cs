/*
 * Tests the map display through the panel's painted image, the zoom buttons, drags sent to the
 * mouse handlers, the start values saved at close, and the point-thinning helpers. Most tests
 * start from App.Start's map folder, which holds one red tile at level 11, so red pixels show
 * where that tile was drawn.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Minomex.FindMe;
using Xunit;

namespace FindMe.Tests
{
    public class MapTests
    {
        static readonly int Red = Color.Red.ToArgb();

        [Fact]
        public void StartShowsTheTileUnderTheDefaultPositionAtLevel11()
        {
            MainForm main = App.Start();
            Bitmap map = App.Map(main);
            // The default position lies 103 pixels right of and 48 pixels below the tile's
            // top-left corner. With the position at the panel centre, that corner is at the centre
            // minus (103, 48).
            int left = map.Width / 2 - 103, top = map.Height / 2 - 48;

            // Red 3 pixels inside the corner, and not red 3 pixels above or to its left, pins the
            // corner to within a few pixels.
            Assert.Equal(Red, map.GetPixel(left + 3, top + 3).ToArgb());
            Assert.NotEqual(Red, map.GetPixel(left + 3, top - 3).ToArgb());
            Assert.NotEqual(Red, map.GetPixel(left - 3, top + 3).ToArgb());

            // After a resize the centre moves, but the tile must still be drawn around it; (100,
            // 45) back from the new centre lies just inside the corner.
            main.Size = new Size(main.Width * 3, main.Height * 2);
            map = App.Map(main);
            Assert.Equal(Red, map.GetPixel(map.Width / 2 - 100, map.Height / 2 - 45).ToArgb());
            App.Close(main);
        }

        [Fact]
        public void ZoomButtonsStepAndAreDisabledAtLevels16And1()
        {
            MainForm main = App.Start();
            Button zoomIn = App.Get<Button>(main, "zoomInButton");
            Button zoomOut = App.Get<Button>(main, "zoomOutButton");

            zoomIn.PerformClick();
            Assert.Equal(12, App.Get<int>(main, "level"));
            // Eight more clicks from 12 would reach 20, but the level must stop at 16 with zoom in
            // disabled.
            for (int i = 0; i < 8; i++)
                zoomIn.PerformClick();
            Assert.Equal(16, App.Get<int>(main, "level"));
            Assert.False(zoomIn.Enabled);
            // Twenty clicks from 16 go well past the bottom, so ending at exactly 1 shows the
            // lower limit.
            for (int i = 0; i < 20; i++)
                zoomOut.PerformClick();
            Assert.Equal(1, App.Get<int>(main, "level"));
            Assert.False(zoomOut.Enabled);
            Assert.True(zoomIn.Enabled);
            App.Close(main);
        }

        [Fact]
        public void DragOfMoreThan5PixelsMovesTheCentreWithTheMap()
        {
            MainForm main = App.Start();
            App.Map(main);
            int x, y, movedX, movedY;
            GpsPoint before = App.Get<GpsPoint>(main, "position");
            Tiles.LatLongToPixelXY(before.Latitude, before.Longitude, 11, out x, out y);

            App.Press(main, 100, 100);
            // A release 4 and 5 pixels from the press must leave the very same position object, so
            // no move took place.
            App.Release(main, 104, 105);
            Assert.Same(before, App.Get<GpsPoint>(main, "position"));

            // There is no new press, so this release is measured from the press at (100, 100).
            // Moving 40 right and 30 down must move the centre 40 left and 30 up in level-11
            // pixels, as the map follows the pointer.
            App.Release(main, 140, 130);
            GpsPoint after = App.Get<GpsPoint>(main, "position");
            Tiles.LatLongToPixelXY(after.Latitude, after.Longitude, 11, out movedX, out movedY);
            Assert.Equal(x - 40, movedX);
            Assert.Equal(y - 30, movedY);
            App.Close(main);
        }

        [Fact]
        public void DefaultViewReturnsToLevel11OverTheDefaultPosition()
        {
            // Start values come from the settings text. StartLevel 15 lets a single zoom click
            // reach the top level, 16.
            MainForm main = App.Start("MapFolder:none\nStartLevel:15\nStartLatitude:10.5\nStartMagnitude:-3.25\n");
            Button zoomIn = App.Get<Button>(main, "zoomInButton");
            zoomIn.PerformClick();
            Assert.False(zoomIn.Enabled);

            // Default view must ignore those start values, restore level 11 and the default
            // position exactly, and enable zoom in again.
            App.Menu(main, "defaultViewMenuItem_Click");
            GpsPoint position = App.Get<GpsPoint>(main, "position");
            Assert.Equal(11, App.Get<int>(main, "level"));
            Assert.Equal(44.816969166, position.Latitude);
            Assert.Equal(20.461005277, position.Longitude);
            Assert.True(zoomIn.Enabled);
            App.Close(main);
        }

        [Fact]
        public void ClosingTheWindowSavesPositionAndLevelForTheNextStart()
        {
            MainForm main = App.Start("MapFolder:C:\\maps\nPort:COM7\n");
            App.Get<Button>(main, "zoomInButton").PerformClick();
            App.Press(main, 100, 100);
            App.Release(main, 120, 100);
            GpsPoint position = App.Get<GpsPoint>(main, "position");

            // Closing writes the settings file, which the second start reads back unchanged.
            main.Close();
            string saved = File.ReadAllText(App.SettingsPath);
            Assert.Contains("StartLevel:12", saved);
            Assert.Contains("MapFolder:C:\\maps", saved);
            App.Close(main);

            main = App.Start(saved);
            Assert.Equal(12, App.Get<int>(main, "level"));
            // Longitude is compared to 9 places after a 20-pixel drag, so the saved text must keep
            // that precision.
            Assert.Equal(position.Longitude, App.Get<GpsPoint>(main, "position").Longitude, 9);
            // Port was never edited, but it must survive the save and reload.
            Assert.Equal("COM7", App.Get<System.Collections.Hashtable>(main, "settings")["Port"]);
            App.Close(main);
        }

        [Fact]
        public void FilterKeepsEachPointFartherThanTheDistanceFromTheLastKeptOne()
        {
            List<Point> points = new List<Point> { new Point(0, 0), new Point(3, 4), new Point(4, 4), new Point(10, 0), new Point(20, 0) };

            // (0,0) to (3,4) is the 3-4-5 triangle, so the distance is exactly 5.
            Assert.Equal(5.0, MainForm.Distance(points[0], points[1]));
            // (3,4) is dropped because 5 is not more than 5. (4,4) is about 5.66 from (0,0) and
            // kept, then (10,0) is about 7.21 from (4,4), and (20,0) is 10 from (10,0).
            Assert.Equal(new List<Point> { new Point(0, 0), new Point(4, 4), new Point(10, 0), new Point(20, 0) }, MainForm.Filter(points, 5));
        }
    }
}
