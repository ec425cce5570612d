using System;
using System.Globalization;

namespace Minomex.FindMe
{
    /// <summary>
    /// A position in degrees. Longitude comes before latitude, as in POI.
    /// </summary>
    public class GpsPoint
    {
        private double longitude = 0.0;
        private double latitude = 0.0;

        public GpsPoint()
        {
        }

        public GpsPoint(double longitude, double latitude)
        {
            this.longitude = longitude;
            this.latitude = latitude;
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

        public GpsPoint Clone()
        {
            return new GpsPoint(longitude, latitude);
        }

        /// <summary>
        /// The status bar text, e.g. "Lat 44.816969 Lon 20.461005".
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "Lat {0:0.000000} Lon {1:0.000000}", latitude, longitude);
        }
    }
}
