/*
 * Holds one runner in a race: tab number, form line, Horse, Jokey, earlier runs in LastStarts,
 * weight, barrier, TrackWins, DistaceWins, start and prizemoney totals, place strike rate and a
 * scratched flag. The constructor sets the strings to empty and LastStarts to an empty list. The
 * numbers start at zero and WasScratched starts at false.
 */
using System;
using System.Collections.Generic;

namespace RatingsIV.Core.Data
{
    public class Participant
    {
        public int TabNumber { get; set; }
        public string FormLine { get; set; }    
        public string Horse { get; set; }
        public string Jokey { get; set; }
        public List<LastStartInfo> LastStarts { get; set; }
        public string Type { get; set; }
        public double Weight { get; set; }
        public int Barrier { get; set; }
        public int TrackWins { get; set; }
        public int DistaceWins { get; set; }
        public int TotalStarts { get; set; }
        public int TotalPrizemoney { get; set; }
        public bool WasScratched { get; set; }

        public int PlaceStrikeRate { get; set; }

        public Participant()
        {
            Weight = 0;
            TabNumber = 0;
            FormLine = string.Empty;
            Horse = string.Empty;
            Jokey = string.Empty;
            LastStarts = new List<LastStartInfo>();
            Type = string.Empty;
        }
    }
}
