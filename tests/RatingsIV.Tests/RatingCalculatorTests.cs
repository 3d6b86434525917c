/*
 * Checks RatingCalculator against the shipped lookup tables, using runners and races built in
 * code; a rating starts at 100 and is multiplied by one factor per rule. Rate mirrors the
 * controller's order of calls: CalculateTotalAPM works out the race's average prize money per
 * start over all its runners, and only then does Calculate rate one runner at a Randwick meeting.
 * The race date is fixed, so the days since the last start do not depend on the clock.
 */
using System;
using System.Collections.Generic;
using RatingsIV.Core.Data;
using RatingsIV.LookupTables;
using Xunit;

namespace RatingsIV.Tests
{
    public class RatingCalculatorTests : ProgramFolderTest
    {
        private readonly RatingCalculator mCalculator;

        public RatingCalculatorTests()
        {
            var tables = new LookupTableCollection();
            tables.Load();
            mCalculator = new RatingCalculator(tables);
        }

        /// <summary>
        /// One last start, 14 days before the race date, at 1200 m and 57 kg with the given class;
        /// the runner itself carries 56 kg and earns 10000 per start.
        /// </summary>
        private static Participant Runner(string lastStartClass)
        {
            var runner = new Participant
            {
                Horse = "Iron Duke", Weight = 56, Barrier = 1, Jokey = "H Bowman",
                TrackWins = 1, DistaceWins = 0, PlaceStrikeRate = 40, TotalStarts = 10, TotalPrizemoney = 100000
            };
            runner.LastStarts.Add(new LastStartInfo
            {
                Margin = 0.5, Venue = "FLEM", Date = new DateTime(2026, 11, 28), Distance = 1200, Weight = 57, Class = lastStartClass
            });
            return runner;
        }

        private static Race Race(string raceClass, params Participant[] runners)
        {
            // Every race is 1400 m, so the last start's 1200 m is a +200 m change.
            var race = new Race { Distance = 1400, Class = raceClass, Date = new DateTime(2026, 12, 12) };
            race.Participants.AddRange(runners);
            return race;
        }

        private double Rate(Participant runner, Race race)
        {
            var meeting = new Meeting { FullName = "Randwick (NSW)" };
            // The APM comes from the race's runners, so adding a runner changes every rating.
            double totalApm = mCalculator.CalculateTotalAPM(race.Participants);
            return mCalculator.Calculate(runner, race, meeting, totalApm).Rating;
        }

        [Fact]
        public void RateUsesAllEightFactors()
        {
            var runner = Runner("BM70");
            var other = new Participant { Barrier = 12, Jokey = "A Nobody", PlaceStrikeRate = 10, TotalStarts = 10, TotalPrizemoney = 20000 };
            // Average prize money per start: (100000/10 + 20000/10) / 2 = 6000.
            var race = Race("BM70", runner, other);

            // margin 0.5 at 1400 m, metropolitan both: 1.06 * 1.00; weight -1 kg: 1.02; distance +200 m: 0.98;
            // 14 days: 1.03; barrier 1: 1.04; track win: 1.03, placed 40 %: 1.04; prize money 10000 over 6000: 1.02; jockey: 1.06
            double expected = 100 * 1.06 * 1.02 * 0.98 * 1.03 * 1.04 * 1.03 * 1.04 * 1.02 * 1.06;
            Assert.Equal(expected, Rate(runner, race), 6);
            // no starts; barrier 12: 0.95; no wins, placed 10 %: 0.95; prize money 2000 over 6000: 0.95
            Assert.Equal(100 * 0.95 * 0.95 * 0.95, Rate(other, race), 6);
        }

        [Fact]
        public void JumpStartsDropThreeFactorsInAFlatRaceOnly()
        {
            // The rated runner is not in the race; the race's one BM70 runner sets the APM to
            // 10000 in every case.
            double flat = Rate(Runner("BM70"), Race("BM70", Runner("BM70")));

            // A hurdle last start before a flat race loses the margin, weight and distance
            // factors; before a Hurdle race the same run keeps them.
            Assert.Equal(flat / (1.06 * 1.02 * 0.98), Rate(Runner("Maiden Hurdle"), Race("BM70", Runner("BM70"))), 6);
            Assert.Equal(flat, Rate(Runner("Maiden Hurdle"), Race("Hurdle", Runner("BM70"))), 6);
        }

        [Fact]
        public void RanksGoHighestFirstAndTheAverageCountsEveryRunner()
        {
            var ratings = new[] { new ParticipantRating { Rating = 90 }, new ParticipantRating { Rating = 110 }, new ParticipantRating { Rating = 100 } };
            // Ranks are written into each rating in place: 110 ranks 1, 100 ranks 2, 90 ranks 3.
            mCalculator.CalculateRanks(ratings);
            Assert.Equal(new[] { 3, 1, 2 }, Array.ConvertAll(ratings, r => r.RatingRank));

            var runners = new List<Participant>
            {
                new Participant { TotalStarts = 10, TotalPrizemoney = 100000 },
                new Participant(),
                new Participant { TotalStarts = 4, TotalPrizemoney = 8000 }
            };
            // The runner with no starts counts as 0: (10000 + 0 + 8000/4) / 3 = 4000.
            Assert.Equal(4000, mCalculator.CalculateTotalAPM(runners), 6);
        }
    }
}
