/*
 * One runner's rating and rank within its race, plus the fields exported beside them.
 */
namespace RatingsIV
{
    public class ParticipantRating
    {
        public int TabNo { get; set; }
        public string FormLine { get; set; }
        public string HorseName { get; set; }
        public double Rating { get; set; }
        public int RatingRank { get; set; }
    }
}
