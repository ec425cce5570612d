/*
 * Tests points of interest: when their markers appear as the map zooms, the info dialog a tap
 * opens, hiding a layer from the layers dialog, reading .poi files that contain a bad line, and
 * the scale limits behind POI.MaxLevel. Each dialog is answered by a timer that App.OnDialog
 * starts before the action that opens it.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Minomex.FindMe;
using Xunit;

namespace FindMe.Tests
{
    public class PointTests
    {
        [Fact]
        public void MarkerShowsFromItsMaxLevelAndATapOpensItsNameAndDescription()
        {
            MainForm main = App.Start();
            Button zoomIn = App.Get<Button>(main, "zoomInButton");
            // The same list object is checked after each App.Map paint, so its count reflects the
            // most recent paint.
            System.Collections.IList markers = App.Get<System.Collections.IList>(main, "markers");
            System.Drawing.Bitmap map = App.Map(main);
            // The tap goes just up and left of the panel centre, where the test point's marker is
            // drawn.
            int x = map.Width / 2 - 2, y = map.Height / 2 - 2;
            // A maxScale of 60000 lies between the 50000 and 18057 cases below, both of which give
            // MaxLevel 14 or more. So the marker stays hidden at levels 11 and 13 and appears at
            // 14.
            Assert.Empty(markers);

            zoomIn.PerformClick();
            zoomIn.PerformClick();
            App.Map(main);
            Assert.Empty(markers);

            zoomIn.PerformClick();
            App.Map(main);
            Assert.Single(markers);
            string shown = null;
            App.OnDialog(delegate(Form dialog)
            {
                shown = dialog.GetType().Name + ":";
                foreach (Label label in App.All<Label>(dialog))
                    shown += " " + label.Text;
                App.Click(dialog, "OK");
            });
            App.Press(main, x, y);
            App.Release(main, x, y);
            // The dialog's labels give the name and then the description.
            Assert.Equal("InfoForm: Square centre", shown);
            App.Close(main);
        }

        [Fact]
        public void ALayerSwitchedOffInInfoLayersHidesItsMarkers()
        {
            // Starting at level 14 shows the single marker at once.
            MainForm main = App.Start("StartLevel:14\nMapFolder:" + App.MapFolder("Square;centre;20.461005277;44.816969166;60000;0"));
            App.Map(main);
            Assert.Single(App.Get<System.Collections.IList>(main, "markers"));

            App.OnDialog(delegate(Form dialog)
            {
                CheckBox box = App.All<CheckBox>(dialog)[0];
                Assert.Equal("Sights", box.Text);
                Assert.True(box.Checked);
                box.Checked = false;
                App.Click(dialog, "OK");
            });
            // The dialog answer is queued first because the menu handler shows the dialog modally,
            // and the call does not return until the dialog is closed.
            App.Menu(main, "layersMenuItem_Click");
            App.Map(main);
            Assert.Empty(App.Get<System.Collections.IList>(main, "markers"));
            App.Close(main);
        }

        [Fact]
        public void AFileWithAMalformedLineIsLeftOutAndTheOthersAreRead()
        {
            // The blank line is skipped, so Sights keeps both of its points.
            string folder = App.MapFolder("Square;centre;20.46;44.81;60000;0\n\nTower;Avala;20.5151;44.6953;20000;1\n");
            // The second line of Broken.poi has only one field. The whole Broken layer must be
            // missing, including its good first line.
            File.WriteAllText(Path.Combine(folder, "Broken.poi"), "Good;ok;20.46;44.81;300000;0\nno fields here\n");
            MainForm main = App.Start("MapFolder:" + folder);

            List<DataLayer> layers = App.Get<List<DataLayer>>(main, "layers");
            Assert.Single(layers);
            Assert.Equal("Sights", layers[0].Name);
            Assert.Equal(new[] { "Square", "Tower" }, layers[0].Points.ConvertAll(p => p.Name));
            Assert.Equal(1, layers[0].Points[1].Hint);
            Assert.Equal(20.5151, layers[0].Points[1].Longitude);
            App.Close(main);
        }

        [Fact]
        public void MaxLevelIsTheDeepestLevelWhoseScaleTheLimitExceeds()
        {
            // Each pair of limits one apart brackets a level's scale: 18056 does not exceed the
            // level-15 scale and 18057 does, and likewise 288895 and 288896 at level 11.
            Assert.Equal(16, new POI("", "", 0, 0, 18056, 0).MaxLevel);
            Assert.Equal(15, new POI("", "", 0, 0, 18057, 0).MaxLevel);
            Assert.Equal(14, new POI("", "", 0, 0, 50000, 0).MaxLevel);
            Assert.Equal(12, new POI("", "", 0, 0, 288895, 0).MaxLevel);
            Assert.Equal(11, new POI("", "", 0, 0, 288896, 0).MaxLevel);
        }
    }
}
