/*
 * Scores each race participant by multiplying eight lookup-table factors into a base of 100, then
 * ranks the scores within a field. Every factor comes from the LookupTableCollection given to the
 * constructor, which the calculator only reads. Callers get the field's average prize money per
 * start from CalculateTotalAPM before calling Calculate for each participant, because that average
 * scales the prize money factor. CalculateRanks then takes the finished ratings array and writes
 * ranks into it. Several factors walk the participant's LastStarts list and pass each start's
 * position to the table lookup.
 */
using System.Collections.Generic;
using RatingsIV.Core.Data;
using RatingsIV.LookupTables;

namespace RatingsIV
{
    internal class RatingCalculator
    {
        /// <summary>
        /// Source of every factor and track lookup below; it is assigned only in the constructor.
        /// </summary>
        private LookupTableCollection mLookupTableCollection;

        public RatingCalculator(LookupTableCollection tableCollection)
        {
            mLookupTableCollection = tableCollection;
        }

        /// <summary>
        /// Computes all eight factors first, then multiplies them into 100. A factor of 1 is
        /// neutral, values above or below 1 scale the rating, and any 0 zeroes it. Example: factors
        /// 1.1 and 0.9 with the rest at 1 give 100 × 0.99 = 99.
        /// </summary>
        public ParticipantRating Calculate(Participant participant, Race race, Meeting meeting, double totalApm)
        {
            double beatenDistanceBonus = GetBeatenDistanceBonus(participant, meeting, race);
            double allocatedWeightBonus = GetAllocatedWeightChangeBonus(participant, race);
            double distanceBonus = GetDistanceChangeBonus(participant, race);
            double daysSinceLastStartBonus = GetDaysSinceLastStartBonus(participant, race);
            double barrierBonus = GetBarrierBonus(participant);
            double horseHistoryBonus = GetHorseHistoryBonus(participant);
            double prizeMoneyBonus = GetPrizeMoneyBonus(participant, totalApm);
            double jockeyRatingBonus = GetJockeyRatingBonus(participant);

            // In a flat race, a horse with any hurdle or steeplechase start has its three
            // form-comparison factors reset to 1, so that form neither helps nor hurts; the other
            // five factors still apply.
            if (!IsJumpRace(race.Class))
            {
                if (IsJumpStarts(participant))
                {
                    beatenDistanceBonus = 1;
                    allocatedWeightBonus = 1;
                    distanceBonus = 1;
                }
            }
            
            double rating = 100 * beatenDistanceBonus * allocatedWeightBonus * distanceBonus * daysSinceLastStartBonus * barrierBonus * horseHistoryBonus * prizeMoneyBonus * jockeyRatingBonus;

            ParticipantRating participantRating = new ParticipantRating()
            {
                FormLine = participant.FormLine,
                HorseName = participant.Horse,
                TabNo = participant.TabNumber,
                Rating = rating
            };

            return participantRating;
        }

        /// <summary>
        /// Returns true at the first jump race in LastStarts; an empty list gives false.
        /// </summary>
        private bool IsJumpStarts(Participant participant)
        {
            for (int i = 0; i < participant.LastStarts.Count; ++i)
            {
                if (IsJumpRace(participant.LastStarts[i].Class))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lowercases the class name, then does a substring test against full and shortened hurdle
        /// and steeplechase words. For example, "Maiden Hdle" becomes "maiden hdle" and matches
        /// "hdle".
        /// </summary>
        private static bool IsJumpRace(string className)
        {
            string[] sections = new string[]{"hurdle", "steeple", "hdle", "stple"};

            className = className.ToLower();

            for (int sectionIndex = 0; sectionIndex < sections.Length; ++sectionIndex)
            {
                if (className.Contains(sections[sectionIndex]))
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Ranks in place by descending rating. The ranking array holds indexes into ratings and is
        /// reordered by an exchange sort; position i then gives RatingRank i + 1. Example: ratings
        /// 80, 120, 100 sort to indexes 1, 2, 0, which gives ranks 3, 1, 2. Only a strictly higher
        /// rating causes a swap.
        /// </summary>
        public void CalculateRanks(ParticipantRating[] ratings)
        {
            int count = ratings.Length;
            int[] ranking = new int[count];
            int i;
            for (i = 0; i < count; ++i)
            {
                ranking[i] = i;
            }

            for (i = 0; i < count; ++i)
            {
                int index1 = ranking[i];
                for (int j = i + 1; j < count; ++j)
                {
                    int index2 = ranking[j];

                    if (ratings[index1].Rating < ratings[index2].Rating)
                    {
                        ranking[i] = index2;
                        ranking[j] = index1;
                        // index1 has to follow the swap so that later comparisons in this pass
                        // test against the new highest candidate held at position i.
                        index1 = index2;
                    }
                }
            }

            for (i = 0; i < count; ++i)
            {
                int index = ranking[i];
                ratings[index].RatingRank = i + 1;
            }
        }

        private double GetJockeyRatingBonus(Participant participant)
        {
            return mLookupTableCollection.JockeyTable.GetFactor(participant.Jokey);
        }

        /// <summary>
        /// Compares this horse's average prize money per start with the field average from
        /// CalculateTotalAPM. Example: 10000 over 5 starts is 2000, and against a field average of
        /// 1000 the table receives 2.0. A horse with no starts, or a zero field average, gives a
        /// ratio of 0.
        /// </summary>
        private double GetPrizeMoneyBonus(Participant participant, double totalApm)        
        {
            double prizeMoney = 0;
            if (participant.TotalStarts > 0)
            {
                prizeMoney = (double)participant.TotalPrizemoney / participant.TotalStarts;
            }

            double factor = 0;
            if (totalApm > 0)
            {
                factor = prizeMoney / totalApm;
            }
            
            return mLookupTableCollection.PrizeMoneyTable.GetFactor(factor);
        }

        private double GetHorseHistoryBonus(Participant participant)
        {
            double bonus = 1;
            TrackDistanceBonus trackDistanceBonus = mLookupTableCollection.TrackDistanceBonus;
            // Only one of the four track/distance values is chosen. Track-and-distance winners
            // take precedence, then distance-only winners, then track-only winners.
            if (participant.DistaceWins > 0 && participant.TrackWins > 0)
            {
                bonus = trackDistanceBonus.TrackAndDistanceBonus;
            }
            else if (participant.DistaceWins > 0)
            {
                bonus = trackDistanceBonus.DistanceBounus;
            }
            else if (participant.TrackWins > 0)
            {
                bonus = trackDistanceBonus.TrackBonus;
            }
            else
            {
                bonus = trackDistanceBonus.NoBonus;
            }

            // PlaceStrikeRate is a percentage, so 45 becomes 0.45 before the table lookup.
            double strikeRate = participant.PlaceStrikeRate / 100.0;
            double placeStrikeRateBonus = mLookupTableCollection.PlaceStrikeRateTable.GetFactor(strikeRate);
            bonus *= placeStrikeRateBonus;

            return bonus;
        }

        private double GetBarrierBonus(Participant participant)
        {
            return mLookupTableCollection.BarrierTable.GetFactor(participant.Barrier);
        }

        private double GetDaysSinceLastStartBonus(Participant participant, Race race)
        {
            double bonus = 1;
            //multiple factors by factors of days since start
            var raceDate = race.Date.Date;
            for (int i = 0; i < participant.LastStarts.Count; ++i)
            {
                var lastStart = participant.LastStarts[i];
                // Uses the date parts only, so times of day are ignored. A race on the 20th after
                // a start on the 6th gives 14 days. The index i is passed so the table can give a
                // separate factor for each position in LastStarts.
                var days = (raceDate - lastStart.Date.Date).TotalDays;
                int daysInt = (int)days;
                var distance = (int)race.Distance;                
                var factor = mLookupTableCollection.DaysSinceStartTable.GetFactor(daysInt, distance, i);
                bonus *= factor;
            }

            return bonus;
        }

        private double GetDistanceChangeBonus(Participant participant, Race race)
        {
            double bonus = 1;
            var raceDistance = race.Distance;
            for (int i = 0; i < participant.LastStarts.Count; ++i)
            {
                var lastStart = participant.LastStarts[i];
                // Positive when this race is longer than that start: 1400 now after 1200 gives
                // +200.
                double change = raceDistance - lastStart.Distance;
                var intDistance = (int)raceDistance;

                double factor = mLookupTableCollection.DistanceChangeTable.GetFactor(change, intDistance, i);
                bonus *= factor;
            }
            return bonus;
        }

        private double GetAllocatedWeightChangeBonus(Participant participant, Race race)
        {
            double bonus = 1;
            double participantWeight = participant.Weight;
            for (int i = 0; i < participant.LastStarts.Count; ++i)
            {
                var lastStart = participant.LastStarts[i];
                // Positive when the horse carries more weight now than it did in that start.
                double weightChange = participantWeight - lastStart.Weight;
                var intDistance = (int)race.Distance;
                var factor = mLookupTableCollection.AllocatedWeightTable.GetFactor(weightChange, intDistance, i);

                bonus *= factor;
            }

            return bonus;
        }

        private double GetBeatenDistanceBonus(Participant participant, Meeting meeting, Race race)
        {
            // The current meeting is located by its name, while each earlier start is located by
            // its venue code.
            var location = mLookupTableCollection.TrackTable.GetTrackLocationByTrackName(meeting.Name);
            double bonus = 1;
            double cpmValue = 1;
            for (int i = 0; i < participant.LastStarts.Count; ++i)
            {
                var lastStart = participant.LastStarts[i];
                var intDistance = (int)race.Distance;
                var factor = mLookupTableCollection.BeatenDistanceTable.GetFactor(lastStart.Margin, intDistance, i);
                bonus *= factor;
                var lastStartLocation = mLookupTableCollection.TrackTable.GetTrackLocationByCode(lastStart.Venue);

                // For every start, multiplies in a value keyed by the pair of locations: the
                // current meeting and the earlier start.
                var lastStartCpmValue = mLookupTableCollection.CpmTable.GetValue(location, lastStartLocation);
                cpmValue *= lastStartCpmValue;
                var isSaturdayRace = lastStart.Date.DayOfWeek == System.DayOfWeek.Saturday;
                // Each non-Saturday start at a non-metropolitan venue takes an extra 0.975, so two
                // such starts give 0.975 × 0.975 ≈ 0.951.
                if (!isSaturdayRace)
                {
                    if (lastStartLocation != Location.Metropolitan)
                    {
                        cpmValue *= 0.975;
                    }
                }
            }

            // Margin factors and location factors build up separately in the loop and are combined
            // only here.
            return bonus * cpmValue;
        }
        
        /// <summary>
        /// Averages prize money per start across the whole field. Horses with no starts add nothing
        /// but still count in the divisor, so one horse at 2000 per start and one unstarted horse
        /// average 1000.
        /// </summary>
        public double CalculateTotalAPM(List<Participant> participants)
        {
            double totalApm = 0;
            for (int i = 0; i < participants.Count; ++i)
            {
                Participant participant = participants[i];
                if (participant.TotalStarts > 0)
                {
                    totalApm += ((double)participant.TotalPrizemoney / participant.TotalStarts);
                }
            }
            totalApm /= participants.Count;

            return totalApm;
        }
    }
}
