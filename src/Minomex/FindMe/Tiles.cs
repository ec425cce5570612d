/*
 * Converts latitude and longitude to pixel coordinates on a square Mercator world map at a zoom
 * level, and back. It also turns pixels into 256-pixel tile indexes and those into the string key
 * a tile is stored under. Every conversion clips its input to the map, so out-of-range values land
 * on an edge.
 */
using System;

namespace Minomex.FindMe
{
    /// <summary>
    /// The spherical Mercator tile system of 256-pixel tiles: level n is 256 * 2^n pixels wide.
    /// </summary>
    public static class Tiles
    {
        public const int TileSize = 256;
        /// <summary>
        /// The latitude at which projected y reaches 0 and 1, the top and bottom edges of the
        /// square map; nearer the poles the log term grows without bound.
        /// </summary>
        private const double MaxLatitude = 85.05112878;

        private static double Clip(double n, double minValue, double maxValue)
        {
            return Math.Min(Math.Max(n, minValue), maxValue);
        }

        private static int MapSize(int level)
        {
            // Each level doubles the width: level 11 gives 256 << 11 = 524288 pixels. Levels up to
            // 22 fit in an int.
            return TileSize << level;
        }

        public static void LatLongToPixelXY(double latitude, double longitude, int level, out int pixelX, out int pixelY)
        {
            latitude = Clip(latitude, -MaxLatitude, MaxLatitude);
            longitude = Clip(longitude, -180, 180);

            double x = (longitude + 180) / 360;
            double sinLatitude = Math.Sin(latitude * Math.PI / 180);
            // y runs from 0 at the top to 1 at the bottom. At the equator sin is 0 and log(1) is
            // 0, so y is 0.5.
            double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);

            int mapSize = MapSize(level);
            // Adding 0.5 rounds to the nearest pixel, and the clip keeps longitude 180 off pixel
            // mapSize. For example, longitude 0 at level 1 gives 0.5 * 512 + 0.5 = 256.5, so pixel
            // 256.
            pixelX = (int)Clip(x * mapSize + 0.5, 0, mapSize - 1);
            pixelY = (int)Clip(y * mapSize + 0.5, 0, mapSize - 1);
        }

        /// <summary>
        /// The inverse of LatLongToPixelXY.
        /// </summary>
        public static void PixelToLocation(int pixelX, int pixelY, int level, out double longitude, out double latitude)
        {
            double mapSize = MapSize(level);
            double x = Clip(pixelX, 0, mapSize - 1) / mapSize - 0.5;
            // y is flipped so that it is positive north of the centre, as the inverse formula
            // below expects.
            double y = 0.5 - Clip(pixelY, 0, mapSize - 1) / mapSize;

            // y = 0 gives atan(exp(0)) = pi/4, so latitude = 90 - 360 * (pi/4) / pi = 0.
            latitude = 90 - 360 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI;
            longitude = 360 * x;
        }

        public static void PixelXYToTileXY(int pixelX, int pixelY, out int tileX, out int tileY)
        {
            // This is integer division: pixel 291943 is tile 1140 (1140 * 256 = 291840) and lies
            // 103 pixels into it.
            tileX = pixelX / TileSize;
            tileY = pixelY / TileSize;
        }

        /// <summary>
        /// The key that MainForm.ReadMapFolder indexes a MGMaps tile under: the tile
        /// MGMapsCache/MapName_12/2287_1471.mgm is "12_2287_1471".
        /// </summary>
        public static string TileXYToQuadKey(int tileX, int tileY, int level)
        {
            return level + "_" + tileX + "_" + tileY;
        }
    }
}
