/*
 * Holds one earlier run of a horse: margin, venue, distance, weight, barrier, time, track, date
 * and class. The constructor zeroes the numbers and empties the strings, but leaves Date at its
 * default value and Class at null.
 */
using System;

namespace RatingsIV.Core.Data
{
    public class LastStartInfo
    {
        public double Margin { get; set; }
        public string Venue { get; set; }
        public double Distance { get; set; }
        public double Weight { get; set; }
        public double Barrier { get; set; }
        public double TimeSeconds { get; set; }
        public string Track { get; set; }
        public DateTime Date { get; set; }
        public string Class { get; set; }
        public LastStartInfo()
        {
            Margin = 0;
            Venue = string.Empty;
            Distance = 0;
            Weight = 0;
            Barrier = 0;
            TimeSeconds = 0;
            Track = string.Empty;
        }
    }
}
