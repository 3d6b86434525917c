/*
 * Connects the main view to a web scraper and the rating calculator. Initialize wires the view's
 * events, loads the lookup tables and the exclude list, then starts a scrape while a timer polls
 * the scraper's state into the status message. When the scrape completes, ratings, track names and
 * races for today and tomorrow are built into parallel jagged arrays indexed by day, meeting and
 * race. The view's Filter picks which slice is displayed or exported. The export handlers write
 * that data as CSV, either per race, for the current race, or as one combined file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NLog;
using RatingsIV.Core.Data;
using RatingsIV.Core.Scrappers;
using RatingsIV.LookupTables;

namespace RatingsIV
{
    class MainController
    {
        /// <summary>
        /// Milliseconds between status polls, used as both the timer's first delay and its period.
        /// </summary>
        private const int UPDATE_STATE_INTERVAL = 300;

        private WebDataScrapper mDataScrapper;
        private RatingCalculator mRatingCalculator;
        /// <summary>
        /// mRaces, mTracks and mRatings share one layout: the first index is 0 for today and 1 for
        /// tomorrow, the second is the meeting and the third is the race. All three are null until
        /// the first scrape completes.
        /// </summary>
        private Race[][][] mRaces;
        private string[][] mTracks;
        /// <summary>
        /// The fourth level is the participant, in the scraper's order. Sorting by rating happens
        /// only when exporting.
        /// </summary>
        private ParticipantRating[][][][] mRatings;
        private IMainView mMainView;
        private Timer mUpdateTimer;
        private LookupTableCollection mLookupTableCollection;
        private ExcludeRacesList mExcludeRacesList;

        /// <summary>
        /// Column order for the per-race exports. The AddLine calls below supply values in this
        /// order.
        /// </summary>
        private string[] CSV_HEADER = new string[] {"Tab No", "Form", "Horse", "Rating", "Rank"};

        private Logger mLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Scraper events are hooked before any view exists. Their handlers use mMainView, which
        /// Initialize sets before it starts the first scrape.
        /// </summary>
        public MainController()
        {
            mDataScrapper = new WebDataScrapper();
            mDataScrapper.ErrorOccured += mDataScrapper_ErrorOccured;
            mDataScrapper.ScrapeCompleted += mDataScrapper_ScrapeCompleted;
            mDataScrapper.StateChanged += mDataScrapper_StateChanged;
            mDataScrapper.WebSiteProblems += mDataScrapper_WebSiteProblems;
        }

        /// <summary>
        /// Only shows the error. Unlike ErrorOccured, this handler leaves the status timer running.
        /// </summary>
        private void mDataScrapper_WebSiteProblems(object sender, Core.Scrappers.ErrorEventArgs e)
        {
            mMainView.ShowError(e.Error);
        }

        /// <summary>
        /// Passes the percentage with a true flag only while fetching. Every other state passes 0
        /// and false.
        /// </summary>
        private void mDataScrapper_StateChanged(object sender, EventArgs e)
        {
            try
            {
                ScrapperState state = mDataScrapper.State;

                string message = state.Message;
                if (state.State == ScrapperStateType.FetchingData)
                {
                    mMainView.SetStatusMessage(message, false, state.PercentCompleted, true);
                }
                else
                {
                    mMainView.SetStatusMessage(message, false, 0, false);
                }
            }
            catch (Exception exc)
            {
                mLogger.Error(string.Format("Error {0} {1}", exc.Message, exc.StackTrace));
                mMainView.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Order matters here. The lookup tables must load before RatingCalculator is built from
        /// them, and the exclude list must load before StartLoadingData hands its races to the
        /// scraper. Any failure, such as a FileLoadException from a table, stops the sequence and
        /// asks the user to restart.
        /// </summary>
        public void Initialize(IMainView mainView)
        {
            try
            {
                mLogger.Debug("Initialize");

                mMainView = mainView;

                mMainView.TrackChanged += mMainView_TrackChanged;
                mMainView.RaceChanged += mMainView_RaceChanged;
                mMainView.DateChanged += mMainView_DateChanged;
                mMainView.ReloadeDataNeed += mMainView_ReloadeDataNeed;
                mMainView.ExportRacesNeeded += MainViewExportRacesNeeded;

                mMainView.SetStatusMessage("Loading vlookup tables...", false, 0, false);

                mLookupTableCollection = new LookupTableCollection();
                mLookupTableCollection.Load();
                mRatingCalculator = new RatingCalculator(mLookupTableCollection);
                
                mExcludeRacesList = new ExcludeRacesList();
                mExcludeRacesList.Load();

                StartLoadingData();
            }
            catch (Exception e)
            {
                mLogger.Error("Initialize {0} {1}", e.Message, e.StackTrace);
                string errTxt = string.Format("{0}\r\nPlease, fix an error and restart the program", e.Message);
                mMainView.ShowError(errTxt);
            }
        }

        /// <summary>
        /// Routes by export type. An unknown type throws, and the catch turns it into an error
        /// shown in the view.
        /// </summary>
        private void MainViewExportRacesNeeded(object sender, FileNameEventArgs e)
        {
            try
            {
                switch (e.ExportType)
                {
                    case ExportType.AllRaces:
                        ExportAllRaces(e.Filename);
                        break;
                    case ExportType.AllRaceAsSingleFile:
                        ExportAllRacesSingleFile(e.Filename, e.Commas, false);
                        break;
                    case ExportType.AllRaceAsSingleFileExtending:
                        ExportAllRacesSingleFile(e.Filename, e.Commas, true);
                        break;
                    case ExportType.CurrentRace:
                        ExportCurrentRace(e.Filename, e.Commas);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception exc)
            {
                mLogger.Error(string.Format("Error {0} {1}", exc.Message, exc.StackTrace));
                mMainView.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Writes every race of the selected day into one CSV with a row per runner, repeating the
        /// date, track and race on each row. The extend flag is handed to CsvTable unchanged.
        /// </summary>
        private void ExportAllRacesSingleFile(string filename, char commas, bool extend)
        {
            string[] header =
                {"Date", "Track", "Race", "Tab No", "Form", "Horse", "Rating", "Rank"};
            CsvTable csvTable = new CsvTable(header, commas);
            csvTable.Extend = extend;

            RatingsFilter filter = mMainView.Filter;
            // The Date filter's numeric value serves as both the array slot and the day offset: 0
            // gives today and 1 gives tomorrow. The date string uses the current culture's short
            // format.
            int dayIndex = (int) filter.Date;
            DateTime dt = DateTime.Today;
            dt = dt.AddDays(dayIndex);
            string dateStr = dt.ToShortDateString();

            for (int iTrack = 0; iTrack < mRatings[dayIndex].Length; iTrack++)
            {
                for (int iRace = 0; iRace < mRatings[dayIndex][iTrack].Length; iRace++)
                {
                    ParticipantRating[] participantRatings = mRatings[dayIndex][iTrack][iRace];

                    List<ParticipantRating> ratings = new List<ParticipantRating>(participantRatings);
                    // Sorts descending by comparing r2 to r1, so a rating of 90 comes before 75. A
                    // copied list is sorted, so the stored array keeps its order.
                    ratings.Sort((r1, r2) => r2.Rating.CompareTo(r1.Rating));

                    for (int i = 0; i < ratings.Count; i++)
                    {
                        ParticipantRating rating = ratings[i];

                        string track = mTracks[dayIndex][iTrack];
                        string race = mRaces[dayIndex][iTrack][iRace].Name;
                        string tabNo = rating.TabNo.ToString();
                        string form = rating.FormLine;
                        string name = rating.HorseName;
                        // "N0" rounds to a whole number with the current culture's group
                        // separators; for example, 1234.6 becomes "1,235" under en-US.
                        string participantRating = rating.Rating.ToString("N0");
                        string rank = rating.RatingRank.ToString();
                        
                        csvTable.AddLine(new List<string>() { dateStr, track, race, tabNo, form, name, participantRating, rank });
                    }
                }
            }
            csvTable.Save(filename);
        }

        /// <summary>
        /// Exports both days regardless of the filter, into Today and Tomorrow subfolders of the
        /// chosen folder.
        /// </summary>
        private void ExportAllRaces(string folder)
        {
            string pathToday = Path.Combine(folder, "Today");
            string pathTomorrow = Path.Combine(folder, "Tomorrow");

            ExportAllTracks(pathToday, 0);
            ExportAllTracks(pathTomorrow, 1);
        }

        /// <summary>
        /// Builds folder/track/race.csv for every race, creating folders as needed. It always uses
        /// a comma separator, while the other exports take the caller's.
        /// </summary>
        private void ExportAllTracks(string folder, int dayIndex)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            for (int iTrack = 0; iTrack < mRatings[dayIndex].Length; iTrack++)
            {
                string track = mTracks[dayIndex][iTrack];
                // The track name goes through GetFilename with no extension, then loses leading
                // and trailing dots and spaces. For example, "A/B." becomes "A B." and then "A B".
                string trackPath = Path.Combine(folder, GetFilename(track, string.Empty).Trim('.', ' '));
                if (!Directory.Exists(trackPath))
                {
                    Directory.CreateDirectory(trackPath);
                }
                for (int iRace = 0; iRace < mRatings[dayIndex][iTrack].Length; iRace++)
                {
                    string race = mRaces[dayIndex][iTrack][iRace].Name;
                    CsvTable csvTable = new CsvTable(CSV_HEADER, ',');
                    ParticipantRating[] participantRatings = mRatings[dayIndex][iTrack][iRace];

                    List<ParticipantRating> ratings = new List<ParticipantRating>(participantRatings);
                    ratings.Sort((r1, r2) => r2.Rating.CompareTo(r1.Rating));

                    for (int i = 0; i < ratings.Count; i++)
                    {
                        ParticipantRating rating = ratings[i];

                        string tabNo = rating.TabNo.ToString();
                        string form = rating.FormLine;
                        string name = rating.HorseName;
                        string participantRating = rating.Rating.ToString("N0");
                        string rank = rating.RatingRank.ToString();

                        csvTable.AddLine(new List<string>() { tabNo, form, name, participantRating, rank });
                    }
                    string outputFilename = GetFilename(race);
                    string path = Path.Combine(trackPath, outputFilename);
                    csvTable.Save(path);
                }
            }
        }

        /// <summary>
        /// Replaces each listed character with a space, trims, and then appends the extension. For
        /// example, "R1: Maiden?" becomes "R1  Maiden.csv", keeping the inner double space.
        /// Characters not in the list pass through unchanged.
        /// </summary>
        private string GetFilename(string name, string extension = ".csv")
        {
            char[] invalidChars = new char[] {':', '\\', '?', '/', '*', '<', '>', '"', '|'};
            string fileName = name;
            foreach (char invalidChar in invalidChars)
            {
                fileName = fileName.Replace(invalidChar, ' ');
            }
            fileName = fileName.Trim() + extension; 
            return fileName;
        }

        /// <summary>
        /// Expects the filter's track and race indexes to be valid for the selected day. Otherwise
        /// the array lookup throws, and the caller's catch reports it.
        /// </summary>
        private void ExportCurrentRace(string filename, char commas)
        {
            RatingsFilter filter = mMainView.Filter;
            int dayIndex = (int) filter.Date;
            ParticipantRating[] participantRatings = mRatings[dayIndex][filter.TrackIndex][filter.RaceIndex];

            List<ParticipantRating> ratings = new List<ParticipantRating>(participantRatings);
            ratings.Sort((r1, r2) => r2.Rating.CompareTo(r1.Rating));

            CsvTable csvTable = new CsvTable(CSV_HEADER, commas);

            for (int i = 0; i < ratings.Count; i++)
            {
                ParticipantRating rating = ratings[i];

                string tabNo = rating.TabNo.ToString();
                string form = rating.FormLine;
                string name = rating.HorseName;
                string participantRating = rating.Rating.ToString("N0");
                string rank = rating.RatingRank.ToString();


                csvTable.AddLine(new List<string>() { tabNo, form, name, participantRating, rank });
            }
            csvTable.Save(filename);
        }

        /// <summary>
        /// Starts a fresh scrape with the same exclude list. The arrays are replaced when
        /// ScrapeCompleted fires.
        /// </summary>
        private void mMainView_ReloadeDataNeed(object sender, EventArgs e)
        {
            try
            {
                StartLoadingData();
            }
            catch (Exception exc)
            {
                mLogger.Error("Initialize {0} {1}", exc.Message, exc.StackTrace);
                mMainView.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// A new timer starts polling before FetchWebData is called. It is disposed in
        /// ScrapeCompleted or ErrorOccured. The timer callback runs on a thread-pool thread.
        /// </summary>
        private void StartLoadingData()
        {
            mUpdateTimer = new Timer(stateObj =>
                                        {
                                            ScrapperState state = mDataScrapper.State;
                                            mMainView.SetStatusMessage(state.Message, false, state.PercentCompleted, true);
                                        }, null, UPDATE_STATE_INTERVAL, UPDATE_STATE_INTERVAL);

            mDataScrapper.FetchWebData(mExcludeRacesList.ExcludeRaces);
        }

        private void mMainView_DateChanged(object sender, EventArgs e)
        {
            try
            {
                DateUpdated();
            }
            catch (Exception exc)
            {
                mLogger.Error(string.Format("Error {0} {1}", exc.Message, exc.StackTrace));
                mMainView.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// After a day change, repopulates the tracks and races, selects the first track and race
        /// if the day has any (-1 otherwise), and shows that race's ratings. UpdateRatings ignores
        /// -1, so no ratings are pushed in that case.
        /// </summary>
        private void DateUpdated()
        {
            UpdateTracks();
            RatingsFilter filter = mMainView.Filter;

            int iTrack = -1;
            int iRace = -1;

            int dayIndex = (int)filter.Date;
            // mTracks and mRaces hold one entry per meeting, so a non-empty track list means
            // mRaces[dayIndex][0] exists.
            if (mTracks[dayIndex].Length > 0)
            {
                iTrack = 0;
                if (mRaces[dayIndex][iTrack].Length > 0)
                {
                    iRace = 0;
                }
            }
            RatingsFilter filterNew = new RatingsFilter(filter.Date, iTrack, iRace);

            mMainView.UpdateFilter(filterNew);
            UpdateRatings();
        }


        /// <summary>
        /// A chosen track with races gets its race list and has its first race selected. A negative
        /// index, or a track with no races, clears both races and ratings.
        /// </summary>
        private void mMainView_TrackChanged(object sender, EventArgs e)
        {
            try
            {
                RatingsFilter filter = mMainView.Filter;
                int dayIndex = (int)filter.Date;

                // The index check comes first so -1 never indexes the array.
                if (filter.TrackIndex >= 0 && mRaces[dayIndex][filter.TrackIndex].Length > 0)
                {
                    mMainView.SetRaces(new List<Race>(mRaces[dayIndex][filter.TrackIndex]));
                    RatingsFilter nextFilter = new RatingsFilter(filter.Date, filter.TrackIndex, 0);

                    mMainView.UpdateFilter(nextFilter);
                    UpdateRatings();
                }
                else
                {
                    mMainView.SetRaces(new List<Race>());
                    mMainView.SetRatings(new List<ParticipantRating>());
                }
            }
            catch (Exception exc)
            {
                mLogger.Error(string.Format("Error {0} {1}", exc.Message, exc.StackTrace));
                mMainView.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// A race change keeps the same track and race lists, so only the ratings need refreshing.
        /// </summary>
        private void mMainView_RaceChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateRatings();
            }
            catch (Exception exc)
            {
                mLogger.Error(string.Format("Error {0} {1}", exc.Message, exc.StackTrace));
                mMainView.ShowError(exc.Message);
            }
        }


        /// <summary>
        /// Stops the status timer, then builds the three per-day arrays. Slot 0 is filled from
        /// TodayMeetings and slot 1 from TomorrowMeetings, matching the Date filter's values.
        /// Filters are enabled and the view refreshed only after all three arrays exist.
        /// </summary>
        private void mDataScrapper_ScrapeCompleted(object sender, EventArgs e)
        {
            try
            {
                mUpdateTimer.Dispose();
                mMainView.SetStatusMessage("Calculating ratings...", false, 100, true);

                mRatings = new ParticipantRating[2][][][];
                mRatings[0] = CalculateRatings(mDataScrapper.TodayMeetings);
                mRatings[1] = CalculateRatings(mDataScrapper.TomorrowMeetings);

                mTracks = new string[2][];
                mTracks[0] = GetTracks(mDataScrapper.TodayMeetings);
                mTracks[1] = GetTracks(mDataScrapper.TomorrowMeetings);

                mRaces = new Race[2][][];
                mRaces[0] = GetRaces(mDataScrapper.TodayMeetings);
                mRaces[1] = GetRaces(mDataScrapper.TomorrowMeetings);

                mMainView.SetStatusMessage("Ready", false, 0, false);
                mMainView.SetFilterEnables(true);
                DateUpdated();
            }
            catch (Exception exc)
            {
                mLogger.Error(string.Format("Error {0} {1}", exc.Message, exc.StackTrace));
                mMainView.ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Sends only the first meeting's races to the view. The race list for any other track
        /// comes from the TrackChanged handler.
        /// </summary>
        private void UpdateTracks()
        {
            RatingsFilter filter = mMainView.Filter;
            int dayIndex = (int) filter.Date;

            mMainView.SetTracks(new List<string>(mTracks[dayIndex]));


            if (mRaces[dayIndex].Length > 0)
            {
                mMainView.SetRaces(new List<Race>(mRaces[dayIndex][0]));
            }
            else
            {
                mMainView.SetRaces(new List<Race>());
                mMainView.SetRatings(new List<ParticipantRating>());
            }
        }

        /// <summary>
        /// Pushes ratings only when both indexes are non-negative and in range for the day;
        /// otherwise the view keeps what it showed before. Ratings are sent in stored order,
        /// unsorted.
        /// </summary>
        private void UpdateRatings()
        {
            List<ParticipantRating> ratings = new List<ParticipantRating>();
            RatingsFilter filter = mMainView.Filter;
            int dayIndex = (int) filter.Date;

            int iTrack = filter.TrackIndex;
            if (iTrack >= 0 &&
                filter.RaceIndex >= 0 &&
                mRatings[dayIndex].Length > iTrack &&
                mRaces[dayIndex][iTrack].Length > filter.RaceIndex)
            {
                ratings = new List<ParticipantRating>(mRatings[dayIndex][iTrack][filter.RaceIndex]);
                mMainView.SetRatings(ratings);
            }
        }

        /// <summary>
        /// Copies each meeting's race list into an array, keeping meeting and race order so the
        /// indexes line up with mRatings and mTracks.
        /// </summary>
        private Race[][] GetRaces(List<Meeting> meetings)
        {
            Race[][] races = new Race[meetings.Count][];
            for (int iMeeting = 0; iMeeting < meetings.Count; iMeeting++)
            {
                Meeting meeting = meetings[iMeeting];
                List<Race> meetingRaces = meeting.Races;
                races[iMeeting] = new Race[meetingRaces.Count];
                for (int iRace = 0; iRace < meetingRaces.Count; iRace++)
                {
                    races[iMeeting][iRace] = meetingRaces[iRace];
                }
            }

            return races;
        }

        /// <summary>
        /// Uses each meeting's FullName as its track label, one per meeting.
        /// </summary>
        private string[] GetTracks(List<Meeting> meetings)
        {
            string[] tracks = new string[meetings.Count];
            for (int i = 0; i < meetings.Count; i++)
            {
                tracks[i] = meetings[i].FullName;
            }

            return tracks;
        }

        /// <summary>
        /// For each race, the total APM is computed once over all participants and passed to every
        /// participant's calculation. CalculateRanks then runs on the completed array for that
        /// race.
        /// </summary>
        private ParticipantRating[][][] CalculateRatings(List<Meeting> meetings)
        {
            ParticipantRating[][][] ratings = new ParticipantRating[meetings.Count][][];
            for (int iMeeting = 0; iMeeting < meetings.Count; iMeeting++)
            {
                Meeting meeting = meetings[iMeeting];
                List<Race> races = meeting.Races;
                ratings[iMeeting] = new ParticipantRating[races.Count][];
                for (int iRace = 0; iRace < races.Count; iRace++)
                {
                    Race race = races[iRace];
                    List<Participant> participants = race.Participants;
                    ratings[iMeeting][iRace] = new ParticipantRating[participants.Count];
                    double totalApm = mRatingCalculator.CalculateTotalAPM(participants);
                    for (int iParticipant = 0; iParticipant < participants.Count; iParticipant++)
                    {
                        Participant participant = participants[iParticipant];
                        ParticipantRating rating = mRatingCalculator.Calculate(participant, race, meeting, totalApm);

                        ratings[iMeeting][iRace][iParticipant] = rating;
                    }
                    mRatingCalculator.CalculateRanks(ratings[iMeeting][iRace]);
                }
            }
            return ratings;
        }

        /// <summary>
        /// Stops status polling and reports the scraper's error. The filters' enabled state is left
        /// unchanged.
        /// </summary>
        void mDataScrapper_ErrorOccured(object sender, Core.Scrappers.ErrorEventArgs e)
        {
            mUpdateTimer.Dispose();
            mMainView.SetStatusMessage("Error occurred while loading data ", true, 0, false);
            mMainView.ShowError(e.Error);
        }


        public void Deinitialize()
        {
        }



    }
}
