using System.Collections.Generic;
using RatingsIV.Core.Data;
using RatingsIV.LookupTables;

namespace RatingsIV
{
    internal class RatingCalculator
    {
        private LookupTableCollection mLookupTableCollection;

        public RatingCalculator(LookupTableCollection tableCollection)
        {
            mLookupTableCollection = tableCollection;
        }

        public ParticipantRating Calculate(Participant participant, Race race, Meeting meeting, double totalApm)
        {
            double rating = 0;

            double beatenDistanceBonus = 1;
            double allocatedWeightBonus = 1;
            double distanceBonus = 1;
            double daysSinceLastStartBonus = 1;
            double barrierBonus = 1;
            double horseHistoryBonus = 1;
            double prizeMoneyBonus = 1;
            double jockeyRatingBonus = 1;

            beatenDistanceBonus = GetBeatenDistanceBonus(participant, meeting, race);
            allocatedWeightBonus = GetAllocatedWeightChangeBonus(participant, race);
            distanceBonus = GetDistanceChangeBonus(participant, race);
            daysSinceLastStartBonus = GetDaysSinceLastStartBonus(participant, race);
            barrierBonus = GetBarrierBonus(participant);
            horseHistoryBonus = GetHorseHistoryBonus(participant);
            prizeMoneyBonus = GetPrizeMoneyBonus(participant, totalApm);
            jockeyRatingBonus = GetJockeyRatingBonus(participant);

            if (!IsJumpRace(race.Class))
            {
                if (IsJumpStarts(participant))
                {
                    beatenDistanceBonus = 1;
                    allocatedWeightBonus = 1;
                    distanceBonus = 1;
                }
            }
            
            rating = 100 * beatenDistanceBonus * allocatedWeightBonus * distanceBonus * daysSinceLastStartBonus * barrierBonus * horseHistoryBonus * prizeMoneyBonus * jockeyRatingBonus;

            ParticipantRating participantRating = new ParticipantRating()
            {
                FormLine = participant.FormLine,
                HorseName = participant.Horse,
                TabNo = participant.TabNumber,
                Rating = rating
            };

            return participantRating;
        }

        private bool IsJumpStarts(Participant participant)
        {
            for (int i = 0; i < participant.LastStarts.Count; ++i)
            {
                if (IsJumpRace(participant.LastStarts[i].Class))
                    return true;
            }

            return false;
        }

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

        private double GetJockeyRatingBonus(Participant participant)        {
            double bonus = 1;

            bonus = mLookupTableCollection.JockeyTable.GetFactor(participant.Jokey);

            return bonus;
        }

        private double GetPrizeMoneyBonus(Participant participant, double totalApm)        
        {
            double bonus = 1;
            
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
            
            bonus = mLookupTableCollection.PrizeMoneyTable.GetFactor(factor);
            return bonus;
        }

        private double GetHorseHistoryBonus(Participant participant)
        {
            double bonus = 1;
            TrackDistanceBonus trackDistanceBonus = mLookupTableCollection.TrackDistanceBonus;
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

            double strikeRate = participant.PlaceStrikeRate / 100.0;
            double placeStrikeRateBonus = mLookupTableCollection.PlaceStrikeRateTable.GetFactor(strikeRate);
            bonus *= placeStrikeRateBonus;

            return bonus;
        }

        private double GetBarrierBonus(Participant participant)
        {
            double bonus = 0;
            bonus = mLookupTableCollection.BarrierTable.GetFactor(participant.Barrier);
            return bonus;
        }

        private double GetDaysSinceLastStartBonus(Participant participant, Race race)
        {
            double bonus = 1;
            //multiple factors by factors of days since start
            var raceDate = race.Date.Date;
            for (int i = 0; i < participant.LastStarts.Count; ++i)
            {
                var lastStart = participant.LastStarts[i];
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
            double rWeight = participant.Weight;
            for (int i = 0; i < participant.LastStarts.Count; ++i)
            {
                var lastStart = participant.LastStarts[i];
                double weight = (rWeight - lastStart.Weight);
                var intDistance = (int)race.Distance;
                var factor = mLookupTableCollection.AllocatedWeightTable.GetFactor(weight, intDistance, i);

                bonus *= factor;
            }

            return bonus;
        }

        private double GetBeatenDistanceBonus(Participant participant, Meeting meeting, Race race)
        {
            var location = mLookupTableCollection.TrackTable.GetTrackLocationByTrackName(meeting.Name);
            double bonus = 1;
            double cpmValue = 1;
            for (int i = 0; i < participant.LastStarts.Count; ++i)
            {
                var lastStart = participant.LastStarts[i];
                var intDistance = (int)race.Distance;
                var factor = mLookupTableCollection.BeatenDistanceTable.GetFactor(lastStart.Margin, intDistance, i);
                bonus *= factor;
                var lLocation = mLookupTableCollection.TrackTable.GetTrackLocationByCode(lastStart.Venue);

                var lCpmValue = mLookupTableCollection.CpmTable.GetValue(location, lLocation);
                cpmValue *= lCpmValue;
                var isSaturdayRace = lastStart.Date.DayOfWeek == System.DayOfWeek.Saturday;
                if (!isSaturdayRace)
                {
                    if (lLocation != Location.Metropolitan)
                    {
                        cpmValue *= 0.975;
                    }
                }
            }

            return bonus * cpmValue;
        }
        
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
