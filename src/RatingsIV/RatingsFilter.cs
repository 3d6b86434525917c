/*
 * Bundles a date with a track index and a race index. Its properties are set only by the
 * constructor, so a filter keeps its values after it is built.
 */
namespace RatingsIV
{
    public class RatingsFilter
    {
        public Date Date { get; private set; }
        public int TrackIndex { get; private set; }
        public int RaceIndex { get; private set; }

        public RatingsFilter(Date date, int trackIndex, int raceIndex)
        {
            Date = date;
            TrackIndex = trackIndex;
            RaceIndex = raceIndex;            
        }
    }
}
