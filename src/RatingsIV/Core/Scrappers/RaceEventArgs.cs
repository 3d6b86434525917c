/*
 * Internal event arguments that carry a single Race, set only by the constructor and readable
 * afterwards.
 */
using RatingsIV.Core.Data;

namespace RatingsIV.Core.Scrappers
{
    internal class RaceEventArgs : System.EventArgs
    {
        public Race Race { get; private set; }

        public RaceEventArgs(Race race)
        {
            Race = race;
        }
    }
}
