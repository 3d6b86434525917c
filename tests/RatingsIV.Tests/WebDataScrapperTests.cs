/*
 * Runs WebDataScrapper against the local form site, or against a port with nothing listening, and
 * checks what it parses or reports. The constructor hooks both the problem event and the error
 * event to record the message and release mDone. Fetch waits up to 60 seconds on mDone, so a fetch
 * counts as finished when either event fires. The first test reads today's and tomorrow's meetings
 * down to one runner's last starts; the second checks that an unreachable site gives an error and
 * no problem report.
 */
using System;
using System.Linq;
using System.Threading;
using RatingsIV.Core.Scrappers;
using RatingsIV.LookupTables;
using Xunit;

namespace RatingsIV.Tests
{
    public class WebDataScrapperTests : ProgramFolderTest
    {
        private readonly WebDataScrapper mScrapper = new WebDataScrapper();
        private readonly ManualResetEventSlim mDone = new ManualResetEventSlim();
        private string mProblem;
        private string mError;

        public WebDataScrapperTests()
        {
            // Either event ends the wait; the message is stored before Set, so it can be read once
            // Wait returns.
            mScrapper.WebSiteProblems += (sender, e) => { mProblem = e.Error; mDone.Set(); };
            mScrapper.ErrorOccured += (sender, e) => { mError = e.Error; mDone.Set(); };
        }

        private void Fetch()
        {
            var excludeRaces = new ExcludeRacesList();
            excludeRaces.Load();
            // The exclude list comes from the shipped Data folder, as the program loads it.
            mScrapper.FetchWebData(excludeRaces.ExcludeRaces);
            Assert.True(mDone.Wait(TimeSpan.FromSeconds(60)));
        }

        [Fact]
        public void FetchReadsBothDaysAsTheSiteShowsThem()
        {
            using (new FormSite())
            {
                // The site is stopped before the asserts; the parsed meetings stay in the
                // scrapper.
                Fetch();
            }

            Assert.Null(mError);
            // A fetch that loads the meetings still reports this site problem, and no error.
            Assert.Equal("Unable to load some data from website. Try again later", mProblem);
            Assert.Equal(new[] { "Randwick (NSW)", "Geelong (VIC)" }, mScrapper.TodayMeetings.Select(m => m.FullName));
            Assert.Equal(new[] { "Flemington (VIC)", "Dubbo (NSW)", "Mudgee (NSW)" }, mScrapper.TomorrowMeetings.Select(m => m.FullName));
            // Mudgee has no races tomorrow.
            Assert.Equal(new[] { 3, 2, 0 }, mScrapper.TomorrowMeetings.Select(m => m.Races.Count));
            // Tomorrow's races carry the next day's date.
            Assert.Equal(DateTime.Today.AddDays(1), mScrapper.TomorrowMeetings[0].Races[2].Date);

            var race = mScrapper.TodayMeetings[0].Races[0];
            Assert.Equal("Race 1 - 1200m", race.Name);
            Assert.Equal(DateTime.Today, race.Date);
            Assert.Equal(1200, race.Distance);
            Assert.Equal("MDN", race.Class);
            Assert.Equal(50000, race.Prizemoney);
            Assert.Equal(new[] { "Silver Arrow", "Coastal Breeze", "Red Ember", "Quiet Storm" }, race.Participants.Select(p => p.Horse));
            // Tab numbers skip 2 while barriers run 1 to 4, so the two are read separately.
            Assert.Equal(new[] { 1, 3, 4, 5 }, race.Participants.Select(p => p.TabNumber));
            Assert.Equal(new[] { 1, 2, 3, 4 }, race.Participants.Select(p => p.Barrier));
            Assert.Equal(new[] { 58.5, 53, 54.5, 55.5 }, race.Participants.Select(p => p.Weight));

            var runner = race.Participants[0];
            Assert.Equal("12", runner.FormLine);
            Assert.Equal("G Waterhouse", runner.Type);
            Assert.Equal(13, runner.TotalStarts);
            Assert.Equal(30, runner.PlaceStrikeRate);
            Assert.Equal(1, runner.TrackWins);
            Assert.Equal(0, runner.DistaceWins);
            Assert.Equal(117000, runner.TotalPrizemoney);
            Assert.Equal(2, runner.LastStarts.Count);
            var lastStart = runner.LastStarts[0];
            Assert.Equal(1.9, lastStart.Margin);
            Assert.Equal("HORS", lastStart.Venue);
            // Last-start dates are relative to today, here 115 days back.
            Assert.Equal(DateTime.Today.AddDays(-115), lastStart.Date);
            Assert.Equal(1400, lastStart.Distance);
            Assert.Equal("BM64", lastStart.Class);
            Assert.Equal(60, lastStart.Weight);
            Assert.Equal(2, lastStart.Barrier);
            Assert.Equal(86.1, lastStart.TimeSeconds, 6);
            Assert.Equal(0, runner.LastStarts[1].Margin);
            // The fourth runner has no last starts, and the list is empty rather than null.
            Assert.Empty(race.Participants[3].LastStarts);
        }

        [Fact]
        public void FetchWithTheSiteDownReportsAnError()
        {
            // Nothing listens on this port, so the fetch fails outright.
            FormSite.PointAt(FormSite.FreePort());

            Fetch();

            // An unreachable site raises ErrorOccured and not WebSiteProblems.
            Assert.NotNull(mError);
            Assert.Null(mProblem);
        }
    }
}
