/*
 * Drives MainController through RecordingView as a user would, against the local form site, and
 * checks what is shown and exported. LoadedProgram starts the site, initializes the controller
 * once and waits for the first ratings. Every MainControllerTests test shares that view, so each
 * picks its date first rather than rely on where another test left the filter. Export tests write
 * into a fresh temp folder and compare files with the ratings currently shown.
 * MainControllerErrorTests build their own view and controller to check that a missing table halts
 * the start and that Reload recovers after a failed fetch.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RatingsIV.Tests
{
    /// <summary>
    /// The program as Program.Main joins it, with the form site's stand-in, loaded once for the browse and export tests.
    /// </summary>
    public sealed class LoadedProgram : ProgramFolderTest, IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so BaseUrl already points at the
        /// running site when Initialize fetches.
        /// </summary>
        private readonly FormSite mFormSite = new FormSite();
        public readonly RecordingView View = new RecordingView();

        public LoadedProgram()
        {
            new MainController().Initialize(View);
            // Ready is set by the first SetRatings; the next wait lets the expected partial-load
            // error arrive before tests read Errors. Both results are ignored, so a timeout shows
            // up as failing assertions instead.
            View.Ready.Wait(TimeSpan.FromSeconds(60));
            View.ErrorShown.Wait(TimeSpan.FromSeconds(10));
        }

        public void Dispose()
        {
            // Stops the site once every test sharing this fixture has run.
            mFormSite.Dispose();
        }
    }

    public class MainControllerTests : ProgramFolderTest, IClassFixture<LoadedProgram>
    {
        private readonly RecordingView mView;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public MainControllerTests(LoadedProgram program)
        {
            mView = program.View;
            Directory.CreateDirectory(mFolder);
        }

        /// <summary>
        /// Rows as an export should write them: highest rating first, the rating formatted N0 under
        /// the current culture, and the fields joined by the given separator.
        /// </summary>
        private string[] ExpectedRows(string separator)
        {
            return mView.Ratings.OrderByDescending(r => r.Rating)
                .Select(r => string.Join(separator, r.TabNo, r.FormLine, r.HorseName, r.Rating.ToString("N0"), r.RatingRank)).ToArray();
        }

        [Fact]
        public void StartFetchesRatesAndBrowses()
        {
            Assert.Equal("Loading vlookup tables...", mView.Messages[0]);
            Assert.Contains(mView.Messages, m => m.StartsWith("Fetching"));
            Assert.Contains("Ready", mView.Messages);
            // The partial load is reported as a single error, while browsing still works.
            Assert.Equal(new[] { "Unable to load some data from website. Try again later" }, mView.Errors);

            // Afterwards the shown ratings are Randwick's race 1, in the site's runner order.
            mView.PickDate(Date.Today);
            Assert.Equal(new[] { "Randwick (NSW)", "Geelong (VIC)" }, mView.Tracks);
            Assert.Equal(new[] { "Race 1 - 1200m", "Race 2 - 1400m" }, mView.Races.Select(r => r.Name));
            Assert.Equal(new[] { "Silver Arrow", "Coastal Breeze", "Red Ember", "Quiet Storm" }, mView.Ratings.Select(r => r.HorseName));
            // Ranks run 1 to 4 from the highest rating down.
            Assert.Equal(new[] { 1, 2, 3, 4 }, mView.Ratings.OrderByDescending(r => r.Rating).Select(r => r.RatingRank));
            Assert.All(mView.Ratings, r => Assert.InRange(r.Rating, 50, 200));

            mView.PickTrack(1);
            // PickTrack clears the race index; PickRace then selects Geelong's second race.
            mView.PickRace(1);
            Assert.Equal(new[] { "Star Gazer", "High Noon", "Sea Shanty", "River Dance" }, mView.Ratings.Select(r => r.HorseName));

            mView.PickDate(Date.Tomorrow);
            Assert.Equal(new[] { "Flemington (VIC)", "Dubbo (NSW)", "Mudgee (NSW)" }, mView.Tracks);
            Assert.Equal(3, mView.Races.Count);
            // Mudgee has no races tomorrow, so both races and ratings come back empty.
            mView.PickTrack(2);
            Assert.Empty(mView.Races);
            Assert.Empty(mView.Ratings);
        }

        [Fact]
        public void ExportRaceWritesTheChosenRaceWithItsSeparator()
        {
            mView.PickDate(Date.Today);
            string file = Path.Combine(mFolder, "race.csv");

            // CurrentRace writes only the shown race: a header, then its rows, with the chosen
            // separator throughout.
            mView.Export(file, ExportType.CurrentRace, ';');

            var lines = File.ReadAllLines(file);
            Assert.Equal("Tab No;Form;Horse;Rating;Rank", lines[0]);
            Assert.Equal(ExpectedRows(";"), lines.Skip(1));
        }

        [Fact]
        public void ExportAllRacesWritesAFileARaceByDayAndTrack()
        {
            mView.Export(mFolder, ExportType.AllRaces, ',');

            // Paths are made relative to the export folder by dropping the folder and one
            // separator.
            var files = Directory.GetFiles(mFolder, "*.csv", SearchOption.AllDirectories).Select(f => f.Substring(mFolder.Length + 1));
            // Four races today plus tomorrow's three, two and none make nine files, laid out as
            // day, then track, then race name.
            Assert.Equal(9, files.Count());
            Assert.Contains(Path.Combine("Today", "Geelong (VIC)", "Race 2 - 3200m.csv"), files);
            Assert.Contains(Path.Combine("Tomorrow", "Flemington (VIC)", "Race 3 - 2000m.csv"), files);
            // Shows today's Randwick race 1 so that ExpectedRows matches that file.
            mView.PickDate(Date.Today);
            var lines = File.ReadAllLines(Path.Combine(mFolder, "Today", "Randwick (NSW)", "Race 1 - 1200m.csv"));
            Assert.Equal("Tab No,Form,Horse,Rating,Rank", lines[0]);
            Assert.Equal(ExpectedRows(","), lines.Skip(1));
        }

        [Fact]
        public void ExportAllRacesToSingleFileWritesEveryRaceOfTheDay()
        {
            mView.PickDate(Date.Tomorrow);
            string file = Path.Combine(mFolder, "all.csv");

            // AllRaceAsSingleFile writes every race of the picked day into one file, prefixing
            // each row with date, track and race.
            mView.Export(file, ExportType.AllRaceAsSingleFile, ',');

            var lines = File.ReadAllLines(file);
            Assert.Equal("Date,Track,Race,Tab No,Form,Horse,Rating,Rank", lines[0]);
            // Tomorrow's five races hold 22 rows in all.
            Assert.Equal(22, lines.Length - 1);
            // The date is tomorrow's short date under the current culture; the first five rows are
            // Flemington's race 1 in rating order.
            string prefix = string.Format("{0},Flemington (VIC),Race 1 - 1000m,", DateTime.Today.AddDays(1).ToShortDateString());
            Assert.Equal(ExpectedRows(",").Select(r => prefix + r), lines.Skip(1).Take(5));
        }

        [Fact]
        public void ExportAllRacesExtendingAppendsWithoutAHeader()
        {
            mView.PickDate(Date.Today);
            string file = Path.Combine(mFolder, "all.csv");
            // Seeds the file with a header and one row that must survive.
            File.WriteAllLines(file, new[] { "Date,Track,Race,Tab No,Form,Horse,Rating,Rank", "earlier,row" });

            mView.Export(file, ExportType.AllRaceAsSingleFileExtending, ',');

            var lines = File.ReadAllLines(file);
            Assert.Equal(new[] { "Date,Track,Race,Tab No,Form,Horse,Rating,Rank", "earlier,row" }, lines.Take(2));
            // The two seeded lines stay, followed by today's 17 runners with no second header.
            Assert.Equal(2 + 17, lines.Length);
            Assert.StartsWith(DateTime.Today.ToShortDateString() + ",Randwick (NSW),Race 1 - 1200m,", lines[2]);
        }
    }

    public class MainControllerErrorTests : ProgramFolderTest
    {
        private readonly RecordingView mView = new RecordingView();

        [Fact]
        public void BrokenTableStopsTheStartWithAnError()
        {
            // Removing the jockey table makes table loading fail before any fetch; finally
            // restores it, since later tests share the Data folder.
            File.Move("Data/JockeyDB.csv", "Data/JockeyDB.csv.bak");
            try
            {
                new MainController().Initialize(mView);
            }
            finally
            {
                File.Move("Data/JockeyDB.csv.bak", "Data/JockeyDB.csv");
            }

            Assert.StartsWith("Problem with JockeyDB.csv file.", mView.Errors.Single());
            Assert.EndsWith("Please, fix an error and restart the program", mView.Errors.Single());
            // Only the loading message appears, showing that the start halted there.
            Assert.Equal(new[] { "Loading vlookup tables..." }, mView.Messages);
        }

        [Fact]
        public void ReloadFetchesAgainAfterAnError()
        {
            // A port with nothing listening makes the first fetch fail.
            int port = FormSite.FreePort();
            FormSite.PointAt(port);
            new MainController().Initialize(mView);
            Assert.True(mView.ErrorShown.Wait(TimeSpan.FromSeconds(60)));
            Assert.True(mView.Failed.IsSet);
            Assert.Contains("Error occurred while loading data ", mView.Messages);
            Assert.Single(mView.Errors);

            // Starting the site on that same port lets Reload succeed; the site is stopped once
            // Ready is set.
            using (new FormSite(port))
            {
                mView.Reload();
                Assert.True(mView.Ready.Wait(TimeSpan.FromSeconds(60)));
            }
            // After the reload, Tracks holds today's two meetings.
            Assert.Equal(2, mView.Tracks.Count);
        }
    }
}
