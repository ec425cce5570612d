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

            Label nameLabel = new Label();
            nameLabel.Location = new Point(8, 8);
            nameLabel.Size = new Size(224, 16);
            nameLabel.Text = "Name";
            nameBox.Location = new Point(8, 26);
            nameBox.Size = new Size(224, 20);

            Label descriptionLabel = new Label();
            descriptionLabel.Location = new Point(8, 52);
            descriptionLabel.Size = new Size(224, 16);
            descriptionLabel.Text = "Description";
            descriptionBox.Location = new Point(8, 70);
            descriptionBox.Size = new Size(224, 20);

            Button okButton = new Button();
            okButton.Location = new Point(80, 100);
            okButton.Size = new Size(72, 24);
            okButton.Text = "OK";
            okButton.Click += new EventHandler(okButton_Click);

            Button cancelButton = new Button();
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(160, 100);
            cancelButton.Size = new Size(72, 24);
            cancelButton.Text = "Cancel";

            this.Controls.AddRange(new Control[] { nameLabel, nameBox, descriptionLabel, descriptionBox, okButton, cancelButton });
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.ClientSize = new Size(240, 132);
            this.Text = "New Waypoint";
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            waypoints.Add(new POI(nameBox.Text, descriptionBox.Text, position.Magnitude, position.Latitude, int.MaxValue, 0));
            this.DialogResult = DialogResult.OK;
        }
    }
}
