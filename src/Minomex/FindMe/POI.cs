/*
 * Holds points of interest with a name, description, coordinates and a maximum map scale, plus a
 * Marker that pairs a point with a screen rectangle. MaxLevel converts the maximum scale into a
 * zoom level between 11 and 16.
 */
using System.Drawing;
using System.IO.Ports;

namespace Minomex.FindMe
{
    class Marker
    {
        public Rectangle Bounds = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Overwritten by the constructor, which is the only way to create a Marker.
        /// </summary>
        public POI Point = new POI(string.Empty, string.Empty, 0.0, 0.0, 10000, 0);
        public Marker(Rectangle area, POI point)
        {
            Bounds = area;
            Point = point;
        }
    }

    public class POI
    {
        private string name = string.Empty;
        private string description = string.Empty;
        private double latitude = 0.0;
        private double longitude = 0.0;
        /// <summary>
        /// As a default this would map to level 11 in MaxLevel, but the constructor always
        /// overwrites it.
        /// </summary>
        private int maxScale = int.MaxValue;
        private int hint = 0;

        /// <summary>
        /// Longitude comes before latitude here, unlike the field order.
        /// </summary>
        public POI(string name, string description, double longitude, double latitude, int maxScale, int hint)
        {
            this.name = name;
            this.description = description;
            this.longitude = longitude;
            this.latitude = latitude;
            this.maxScale = maxScale;
            this.hint = hint;
        }


        public int MaxScale
        {
            get
            {
                return maxScale;
            }
            set
            {
                maxScale = value;
            }
        }

        public int Hint
        {
            get
            {
                return hint;
            }
            set
            {
                hint = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public double Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }

        public double Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }
        /// <summary>
        /// Thresholds are checked in rising order, each about double the last, so the last one
        /// exceeded wins. For example, maxScale 50000 passes 36111 but not 72223, giving 14.
        /// Anything up to 18056 gives 16, and anything above 288895 gives 11.
        /// </summary>
        public int MaxLevel
        {
            get
            {
                int z = 16;
                if (maxScale > 9028)
                    z = 16;
                if (maxScale > 18056)
                    z = 15;
                if (maxScale > 36111)
                    z = 14;
                if (maxScale > 72223)
                    z = 13;
                if (maxScale > 144447)
                    z = 12;
                if (maxScale > 288895)
                    z = 11;
                return z;
            }
        }
    }
}
