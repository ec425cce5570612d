using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Minomex.FindMe
{
    class POIReader
    {
        /// <summary>
        /// Reads one point a line, its fields in the POI constructor's order and separated by ';':
        /// name;description;longitude;latitude;maxScale;hint, numbers in en-US format. Blank lines
        /// are skipped; any other malformed line throws.
        /// </summary>
        public static List<POI> Read(string filename)
        {
            CultureInfo usFormat = new CultureInfo("en-US");
            List<POI> points = new List<POI>();
            StreamReader textReader = new StreamReader(filename);
            try
            {
                string dataLine;
                while ((dataLine = textReader.ReadLine()) != null)
                {
                    if (dataLine.Trim().Length == 0)
                        continue;
                    string[] s = dataLine.Split(';');
                    points.Add(new POI(s[0], s[1], Convert.ToDouble(s[2], usFormat), Convert.ToDouble(s[3], usFormat),
                        Convert.ToInt32(s[4], usFormat), Convert.ToInt32(s[5], usFormat)));
                }
            }
            finally
            {
                textReader.Close();
            }
            return points;
        }
    }
}
