/*
 * Lists each data layer as a check box whose Tag holds that layer, so the change handler can write
 * the new state straight back to DataLayer.Visible. A change applies the moment a box is clicked,
 * and OK only closes the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Minomex.FindMe
{
    /// <summary>
    /// One check box a layer: unchecking one hides its points on the map.
    /// </summary>
    public class LayersForm : Form
    {
        public LayersForm(List<DataLayer> layers)
        {
            int y = 8;
            foreach (DataLayer layer in layers)
            {
                CheckBox box = new CheckBox();
                box.Checked = layer.Visible;
                box.Location = new Point(8, y);
                box.Size = new Size(224, 20);
                box.Tag = layer;
                box.Text = layer.Name;
                box.CheckedChanged += new EventHandler(box_CheckedChanged);
                this.Controls.Add(box);
                y += 24;
            }

            this.AcceptButton = Dialogs.AddButton(this, "OK", 160, y + 8, DialogResult.OK);
            this.CancelButton = this.AcceptButton;
            this.AutoScroll = true;
            // The client height follows the list but is capped at 268 pixels, and AutoScroll
            // reaches the rest. With two layers y ends at 56, so the height is 96; ten layers give
            // y 248, which is capped at 268.
            this.ClientSize = new Size(240, Math.Min(y + 40, 268));
            this.Text = "Info Layers";
        }

        private void box_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            ((DataLayer)box.Tag).Visible = box.Checked;
        }
    }
}
