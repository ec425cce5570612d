/*
 * Holds one named list of points and a visibility flag that LayersForm's check boxes change. The
 * constructor keeps the caller's list object itself, so later changes to that list show through
 * Points.
 */
using System.Collections.Generic;

namespace Minomex.FindMe
{
    /// <summary>
    /// The points of one *.poi file, shown on the map while Visible.
    /// </summary>
    public class DataLayer
    {
        private string name = string.Empty;
        private List<POI> points = null;
        private bool visible = true;

        public DataLayer(string name, List<POI> points, bool visible)
        {
            this.name = name;
            this.points = points;
            this.visible = visible;
        }

        public string Name
        {
            get { return name; }
        }

        public List<POI> Points
        {
            get { return points; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
    }
}
