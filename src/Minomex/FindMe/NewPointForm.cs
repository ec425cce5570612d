/*
 * Asks for the name and description of a new waypoint at a given position. Only the OK button's
 * Click handler adds a POI to the list the caller passed in and keeps, so Cancel or closing the
 * dialog adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Minomex.FindMe
{
    /// <summary>
    /// Names a new waypoint at the given position; OK adds it to the list, Cancel adds nothing.
    /// </summary>
    public class NewPointForm : Form
    {
        private GpsPoint position;
        private List<POI> waypoints;
        private TextBox nameBox = new TextBox();
        private TextBox descriptionBox = new TextBox();

        public NewPointForm(GpsPoint position, List<POI> waypoints)
        {
            this.position = position;
            this.waypoints = waypoints;

            Dialogs.AddField(this, "Name", nameBox, 8, 224);
            Dialogs.AddField(this, "Description", descriptionBox, 52, 224);
            Button okButton = Dialogs.AddButton(this, "OK", 80, 100, DialogResult.OK);
            okButton.Click += new EventHandler(okButton_Click);
            this.AcceptButton = okButton;
            this.CancelButton = Dialogs.AddButton(this, "Cancel", 160, 100, DialogResult.Cancel);
            this.ClientSize = new Size(240, 132);
            this.Text = "New Waypoint";
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Longitude and latitude are read from the stored position object at click time, not
            // at construction. They go in POI's argument order, with int.MaxValue as maxScale and
            // hint 0.
            waypoints.Add(new POI(nameBox.Text, descriptionBox.Text, position.Longitude, position.Latitude, int.MaxValue, 0));
        }
    }
}
