/*
 * Collects race-day form data from a website by scraping HTML pages with HtmlAgilityPack. A public
 * call starts a background thread that reads the today and tomorrow index pages, turns each listed
 * meeting into a Meeting, reads each meeting page for its race links, and queues every race of
 * that day. Up to five RaceScrapper workers then each fetch one race page at a time on their own
 * threads and report back through events. Meanwhile the fetching thread polls under a shared lock
 * until all races are done or one has failed. Progress, results and failures leave through the
 * State property, the meeting lists and the class events, which may be raised on worker threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using NLog;
using HtmlAgilityPack;
using System.Globalization;
using System.Threading;
using RatingsIV.Core.Data;

namespace RatingsIV.Core.Scrappers
{
    public class WebDataScrapper
    {
        /*********************************************/
        // Constants

        private const int WEB_STREAMS = 5;

        /// <summary>
        /// Upper bound on the LastStartInfo entries FetchLastStarts keeps per horse; rows with zero
        /// time or marked as a last win don't count toward it.
        /// </summary>
        public const int MAX_LAST_STARTS = 4;

        /// <summary>
        /// Read from application settings on each access; every WebClient here uses it as
        /// BaseAddress, so the page paths below and the links scraped from pages are resolved
        /// against it.
        /// </summary>
        private static string BASE_URL { get { return Properties.Settings.Default.BaseUrl; } }
        private const string HOME_PAGE_TODAY = "tab/form/index.php";
        /// <summary>
        /// Same index page as today, with the plusday=1 query.
        /// </summary>
        private const string HOME_PAGE_TOMORROW = "tab/form/index.php?plusday=1";

        /*********************************************/
        // Private classes

        private class MeetingInfo
        {
            /// <summary>
            /// One row of the index page meeting table: the trimmed meeting name, a site-relative
            /// link prefixed with tab/form/, and the trimmed track state text.
            /// </summary>
            public string Name
            {
                get;
                set;
            }
            public string Link
            {
                get;
                set;
            }
            public string TrackState
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One race option from a meeting page, plus the Meeting it belongs to, which
        /// FetchDayMeetings fills in before the race is queued.
        /// </summary>
        private class RaceInfo
        {
            public Meeting Meeting
            {
                get;
                set;
            }
            public string Name
            {
                get;
                set;
            }
            public string Link
            {
                get;
                set;
            }
            /// <summary>
            /// Zero-based position of the race in its meeting's drop-down; it indexes the null
            /// placeholder in Meeting.Races that the completion handler replaces.
            /// </summary>
            public int Index
            {
                get;
                set;
            }
            /// <summary>
            /// Date parsed from the meeting page heading, shared by all races of that meeting.
            /// </summary>
            public DateTime Date
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Downloads and parses one race page per FetchRaceAsync call, on a new background thread,
        /// and reports either ScrapeCompleted with the Race or ErrorOccured with a message.
        /// FetchRaces reuses one instance for many races by calling FetchRaceAsync again from its
        /// completion handler.
        /// </summary>
        private class RaceScrapper
        {
            /// <summary>
            /// Attempts per race page before the failure is reported.
            /// </summary>
            private const int MAX_TRY_COUNT = 3;

            /// <summary>
            /// Shared by all instances so each worker gets its own logger name, RaceScrapper[0],
            /// RaceScrapper[1] and so on, counting across every fetch run of the process.
            /// </summary>
            private static int mScrapperIndex = 0;
            private Logger mLogger;

            /// <summary>
            /// Both events are raised on the worker thread, so handlers must do their own locking.
            /// </summary>
            public event System.EventHandler<ErrorEventArgs> ErrorOccured;
            public event System.EventHandler<RaceEventArgs> ScrapeCompleted;

            /// <summary>
            /// Set before the thread starts, so it names the race being fetched when the completion
            /// handler reads it through the sender.
            /// </summary>
            public RaceInfo RaceInfo
            {
                get;
                private set;
            }

            public RaceScrapper()
            {
                string loggerName = string.Format("RaceScrapper[{0}]", mScrapperIndex);
                mLogger = LogManager.GetLogger( loggerName );
                mScrapperIndex++;
            }

            /// <summary>
            /// Returns at once; the result arrives only through the events. Each call starts a
            /// fresh thread, so a call made from a completion handler runs the next race on a new
            /// thread while the old one ends.
            /// </summary>
            public void FetchRaceAsync(RaceInfo raceInfo)
            {
                this.RaceInfo = raceInfo;
                Thread workThread = new Thread(new ParameterizedThreadStart(ExecuteFetch));
                workThread.IsBackground = true;
                workThread.Start(raceInfo);
            }

            /// <summary>
            /// Tries the page up to MAX_TRY_COUNT times, starting each try with a new Race so no
            /// half-filled data from a failed try survives. Any exception in a try (download,
            /// missing node, index out of range, parse failure) is logged and causes a retry; only
            /// the last try's message is reported. A page without the report element counts as
            /// success and yields a Race holding just the name and date.
            /// </summary>
            private void ExecuteFetch(object raceInfoObj)
            {
                Race race = null;
                Exception resultError = null;

                for (int tryCount = 0; tryCount < MAX_TRY_COUNT; tryCount++)
                {
                    race = new Race();
                    resultError = null;

                    try
                    {
                        // A new WebClient per try; the using below disposes it even if reading the
                        // page fails.
                        WebClient webClient = new WebClient();
                        webClient.BaseAddress = BASE_URL;

                        RaceInfo raceInfo = (RaceInfo)raceInfoObj;

                        race.Name = raceInfo.Name;
                        race.Date = raceInfo.Date;

                        using (webClient)
                        using (Stream pageStream = webClient.OpenRead(raceInfo.Link))
                        {
                            HtmlDocument htmlDoc = new HtmlDocument();
                            htmlDoc.OptionFixNestedTags = true;
                            htmlDoc.Load(pageStream);

                            HtmlNode documentNode = htmlDoc.DocumentNode;
                            HtmlNode reportNode = documentNode.SelectSingleNode("//*[@id=\"report\"]");
                            if (reportNode != null)
                            {
                                // Race header row: cell 0 holds the distance as its second
                                // space-separated token, cells 1 and 2 end in the class and the
                                // prize. For example a prize cell ending in "$30000" gives 30000
                                // once the dollar sign is trimmed.
                                HtmlNode infoNode = documentNode.SelectSingleNode("//*[@id=\"topleft\"]/table[2]/tr");
                                List<string> cells = FetchRowCells(infoNode);
                                string[] distanceParts = cells[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                double distance = double.Parse(distanceParts[1], CultureInfo.InvariantCulture);
                                string[] classParts = cells[1].Trim().Split(new char[] { ' ' });
                                string raceClass = classParts[classParts.Length - 1];
                                string[] prizeParts = cells[2].Trim().Split(new char[] { ' ' });
                                string prize = prizeParts[prizeParts.Length - 1];
                                prize = prize.TrimStart(new char[] { '$' });
                                double prizemoney = double.Parse(prize, CultureInfo.InvariantCulture);

                                race.Distance = distance;
                                race.Class = raceClass;
                                race.Prizemoney = prizemoney;

                                reportNode = documentNode.SelectSingleNode("//*[@id=\"report\"]");
                                // ChildNodes includes text nodes, so the loop below filters on
                                // element type; the first four child nodes are always skipped.
                                HtmlNodeCollection participantsNodes = reportNode.ChildNodes;
                                // Counts every runner row, scratched ones included, so TabNumber
                                // follows the row order on the page.
                                int participantIndex = 0;
                                List<Participant> participants = new List<Participant>();
                                for (int i = 4; i < participantsNodes.Count; i++)
                                {
                                    HtmlNode participantNode = participantsNodes[i];
                                    if (participantNode.NodeType == HtmlNodeType.Element)
                                    {
                                        mLogger.Debug("Fetch participant {0}", participantIndex + 1);

                                        cells = FetchRowCells(participantNode);
                                        // The jockey cell may end with a claim token: a final
                                        // token such as "a3" gives allowance 3, and a token that
                                        // fails to parse leaves allowance at 0 because TryParse
                                        // sets it to zero. A single-word cell has no allowance.
                                        string jokeyName = cells[6].Trim();
                                        string[] jockeyParts = jokeyName.Split(new char[] { ' ' });
                                        double allowance = 0d;
                                        if (jockeyParts.Length > 1)
                                        {
                                            string allow = jockeyParts[jockeyParts.Length - 1];
                                            allow = allow.TrimStart(new char[] { 'a' });
                                            double.TryParse(allow, NumberStyles.Any, CultureInfo.InvariantCulture, out allowance);
                                        }
                                        double weight = double.Parse(cells[7], CultureInfo.InvariantCulture);
                                        int barrier = int.Parse(cells[3]);

                                        Participant p = new Participant();
                                        p.TabNumber = participantIndex + 1;
                                        p.FormLine = cells[1];
                                        p.Horse = cells[2];
                                        p.Jokey = jokeyName;
                                        // Stored weight is the listed weight minus the claim, e.g.
                                        // 57 with a claim of 3 becomes 54.
                                        p.Weight = weight - allowance;
                                        p.Barrier = barrier;

                                        // Scratched runners get only the basic row data and are
                                        // removed later by RecalculateBarriers; every other runner
                                        // is followed by a details row, found as the next element
                                        // child after this one.
                                        if (!participantNode.Attributes["class"].Value.Contains("scratched"))
                                        {
                                            // move to participant details row
                                            i++;
                                            for (; i < participantsNodes.Count; i++)
                                            {
                                                if (participantsNodes[i].NodeType == HtmlNodeType.Element)
                                                {
                                                    break;
                                                }
                                            }

                                            int totalStarts = 0;
                                            double totalPrizemoney = 0;
                                            int trackWins = 0;
                                            int distanceWins = 0;
                                            int placeStrikeRate = 0;
                                            // First row of the details table: cell 2 starts with
                                            // total starts and ends with the place strike rate,
                                            // cells 4 and 6 start with track wins and distance
                                            // wins. Each value stays zero when this row is absent.
                                            HtmlNode wintableInfoNode = participantsNodes[i].SelectSingleNode("td/table[1]/tr[1]");
                                            if (wintableInfoNode != null)
                                            {
                                                cells = FetchRowCells(wintableInfoNode);
                                                string winnerData = cells[2].Trim();
                                                string[] winnerTokens = winnerData.Split(' ');
                                                totalStarts = int.Parse(winnerTokens[0]);
                                                string strikeRateStr = winnerTokens[winnerTokens.Length - 1];
                                                // Strips trailing percent, p and closing bracket
                                                // characters, so a last token like "40%p)" becomes
                                                // 40.
                                                strikeRateStr = strikeRateStr.TrimEnd(new char[] { '%', 'p', ')' });
                                                placeStrikeRate = int.Parse(strikeRateStr);

                                                string trackTotalWinsData = cells[4].Trim();
                                                string[] trackWinsTokens = trackTotalWinsData.Split(' ');
                                                trackWins = int.Parse(trackWinsTokens[0]);

                                                string distWinsData = cells[6];
                                                string[] distWinsTokens = distWinsData.Split(' ');
                                                distanceWins = int.Parse(distWinsTokens[0]);
                                            }

                                            // Third row holds total prize money in cell 1 after a
                                            // leading dollar sign; it is stored truncated to int,
                                            // so 1234.5 becomes 1234.
                                            HtmlNode totalprizeNode = participantsNodes[i].SelectSingleNode("td/table[1]/tr[3]");
                                            if (totalprizeNode != null)
                                            {
                                                cells = FetchRowCells(totalprizeNode);
                                                string prStr = cells[1].Trim();
                                                prStr = prStr.TrimStart(new char[] { '$' });
                                                totalPrizemoney = double.Parse(prStr, CultureInfo.InvariantCulture);
                                            }

                                            string trainerName = string.Empty;
                                            // Fifth row, cell 1, is the trainer name, which is
                                            // stored in Type; it stays empty when the row is
                                            // missing.
                                            HtmlNode trainerNode = participantsNodes[i].SelectSingleNode("td/table[1]/tr[5]");
                                            if (trainerNode != null)
                                            {
                                                cells = FetchRowCells(trainerNode);
                                                trainerName = cells[1];
                                            }

                                            // The second table holds recent runs; without it the
                                            // runner gets an empty list rather than null.
                                            HtmlNode lastStartsNode = participantsNodes[i].SelectSingleNode("td/table[2]");
                                            List<LastStartInfo> lastStarts = lastStartsNode != null ? FetchLastStarts(lastStartsNode) : new List<LastStartInfo>();

                                            p.Type = trainerName;
                                            p.TotalStarts = totalStarts;
                                            p.TotalPrizemoney = (int)totalPrizemoney;
                                            p.TrackWins = trackWins;
                                            p.DistaceWins = distanceWins;
                                            p.PlaceStrikeRate = placeStrikeRate;
                                            p.LastStarts = lastStarts;
                                        }
                                        else
                                        {
                                            p.WasScratched = true;
                                        }
                                        participants.Add(p);

                                        participantIndex++;
                                    }
                                }

                                // Runs after all rows are read, since renumbering needs every
                                // runner's barrier, including the scratched ones.
                                RecalculateBarriers(participants);
                                race.Participants = participants;
                            }
                            pageStream.Close();
                        }
                    }
                    catch (Exception error)
                    {
                        // Only the latest try's error survives to be reported.
                        resultError = error;
                        mLogger.Error(error.Message);
                    }

                    // A successful try ends the retries; after three failures the race is reported
                    // as an error and no Race is delivered.
                    if (resultError == null)
                    {
                        break;
                    }
                }

                if (resultError != null)
                {
                    OnErrorOccured(resultError.Message);
                }
                else
                {
                    OnScrapCompleted(race);
                }
            }

            /// <summary>
            /// Removes scratched runners and closes the gaps they leave in the barrier numbering:
            /// every runner with a higher barrier moves down by one. With barriers 1 to 5 and the
            /// runner at 3 scratched, the runners at 4 and 5 become 3 and 4. Scratched runners are
            /// handled in list order, and each removal is followed by i-- so the element shifted
            /// into slot i is not skipped.
            /// </summary>
            private void RecalculateBarriers(List<Participant> participants)
            {
                for (int i = 0; i < participants.Count; i++)
                {
                    if (participants[i].WasScratched)
                    {
                        for (int j = 0; j < participants.Count; j++)
                        {
                            if (participants[j].Barrier > participants[i].Barrier)
                            {
                                participants[j].Barrier--;
                            }
                        }

                        participants.RemoveAt(i);
                        i--;
                    }
                }
            }

            /// <summary>
            /// Reads a horse's recent runs from the element rows of its last-starts table, skipping
            /// the first element row as a header and any row whose first cell mentions a last win.
            /// Stops once MAX_LAST_STARTS runs are kept; any parse failure throws and fails the
            /// whole race try.
            /// </summary>
            private List<LastStartInfo> FetchLastStarts(HtmlNode lastStartsNode)
            {
                mLogger.Debug("Fetch last starts data");

                List<LastStartInfo> result = new List<LastStartInfo>();

                HtmlNodeCollection lasts = lastStartsNode.ChildNodes;

                bool isFirstTagSkipped = false;
                for (int i = 0; i < lasts.Count; i++)
                {
                    if (lasts[i].NodeType == HtmlNodeType.Element)
                    {
                        if (isFirstTagSkipped)
                        {
                            mLogger.Debug("Fetch last start {0} data", result.Count);

                            List<string> cells = FetchRowCells(lasts[i]);

                            string state = cells[0];
                            if (state.ToLower().Contains("last win"))
                            {
                                mLogger.Debug("It is last win. Skipping.");

                                continue;
                            }

                            // The first cell gives the place before a slash, e.g. "3/12" gives
                            // place 3.
                            string[] tokens = state.Split(new char[] { '/' });
                            int place = int.Parse(tokens[0]);

                            LastStartInfo p = new LastStartInfo();

                            // Margin in lengths with a trailing l removed after lowering case, so
                            // "1.5L" gives 1.5; a winner's margin is forced to 0 whatever the cell
                            // says.
                            string lengthStr = cells[1].ToLower().TrimEnd(new char[] { 'l' });
                            p.Margin = double.Parse(lengthStr, CultureInfo.InvariantCulture);
                            if (place == 1)
                            {
                                p.Margin = 0d;
                            }
                            p.Venue = cells[2];

                            p.Distance = double.Parse(cells[4], CultureInfo.InvariantCulture);

                            p.Weight = double.Parse(cells[6], CultureInfo.InvariantCulture);

                            // The barrier is the last bracket-delimited piece of cell 7, so
                            // "54.5(6)" splits into "54.5" and "6" and gives 6.
                            string[] bits = cells[7].Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                            p.Barrier = double.Parse(bits[bits.Length - 1], CultureInfo.InvariantCulture);

                            // Time as minutes:seconds, so "1:10.25" becomes 70.25 seconds.
                            string[] timeParts = cells[11].Split(new char[] { ':' });
                            int timeMin = int.Parse(timeParts[0]);
                            double timeSec = double.Parse(timeParts[1], CultureInfo.InvariantCulture);
                            p.TimeSeconds = timeMin * 60 + timeSec;

                            p.Track = cells[13];

                            p.Class = cells[5];

                            // Day.month.two-digit-year format, parsed the same whatever the
                            // machine culture.
                            DateTime date = DateTime.ParseExact(cells[3], "dd.MM.yy", CultureInfo.InvariantCulture);
                            p.Date = date;

                            // Rows with zero time are still parsed, so a bad cell in them throws,
                            // but they are not kept and don't count toward the limit.
                            if (p.TimeSeconds > double.Epsilon)
                            {
                                result.Add(p);
                            }

                            if (result.Count == MAX_LAST_STARTS)
                            {
                                break;
                            }
                        }
                        else
                        {
                            isFirstTagSkipped = true;
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Returns the trimmed inner text of the element children only, so cell indices used by
            /// callers count elements and skip whitespace text nodes. A node with no element
            /// children gives an empty list.
            /// </summary>
            private List<string> FetchRowCells(HtmlNode node)
            {
                List<string> result = new List<string>();
                HtmlNodeCollection childNodes = node.ChildNodes;
                for (int i = 0; i < childNodes.Count; i++)
                {
                    if (childNodes[i].NodeType == HtmlNodeType.Element)
                    {
                        result.Add(childNodes[i].InnerText.Trim());
                    }
                }
                return result;
            }

            /// <summary>
            /// Raised on the worker thread; with no listener the result is dropped.
            /// </summary>
            private void OnScrapCompleted(Race race)
            {
                if (ScrapeCompleted != null)
                {
                    ScrapeCompleted(this, new RaceEventArgs(race));
                }
            }

            private void OnErrorOccured(string error)
            {
                if (ErrorOccured != null)
                {
                    ErrorOccured(this, new ErrorEventArgs(error));
                }
            }
        }

        /*********************************************/

        private Logger mLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Name fragments from the last FetchWebData call; meetings whose lower-cased name contains
        /// any of them are left out.
        /// </summary>
        private string[] mExcludeRaces;

        /// <summary>
        /// Raised once if the whole fetch throws; ScrapeCompleted is not raised in that run.
        /// </summary>
        public event System.EventHandler<ErrorEventArgs> ErrorOccured;
        /// <summary>
        /// Raised after ScrapeCompleted when at least one meeting page lacked its race selector.
        /// </summary>
        public event System.EventHandler<ErrorEventArgs> WebSiteProblems;
        public event System.EventHandler ScrapeCompleted;
        /// <summary>
        /// Raised on every State change, including from race worker threads.
        /// </summary>
        public event System.EventHandler StateChanged;

        /// <summary>
        /// A single instance changed in place during a fetch, so readers on other threads may see
        /// message and percent change between reads.
        /// </summary>
        public ScrapperState State
        {
            get;
            private set;
        }
        /// <summary>
        /// Replaced as a whole when a day's fetch finishes; if the run fails before that, the
        /// previous list stays.
        /// </summary>
        public List<Meeting> TodayMeetings
        {
            get;
            private set;
        }
        public List<Meeting> TomorrowMeetings
        {
            get;
            private set;
        }

        public WebDataScrapper()
        {
            State = new ScrapperState();
            TodayMeetings = new List<Meeting>();
            TomorrowMeetings = new List<Meeting>();
        }

        /// <summary>
        /// Returns at once; the work runs on a background thread, which does not keep the process
        /// alive. Calling again while a fetch runs starts a second thread sharing the same State
        /// and exclusion field.
        /// </summary>
        public void FetchWebData( string[] excludeRaces )
        {
            mExcludeRaces = excludeRaces;

            Thread fetchThread = new Thread(new ThreadStart(FetchDataAsync));
            fetchThread.IsBackground = true;
            fetchThread.Start();
        }

        /// <summary>
        /// Fetches today then tomorrow in sequence. Percent goes from 0 to 50 across today's races
        /// and from 50 to 100 across tomorrow's, because FetchRaces adds up to 50 on top of the
        /// value set just before it. Any exception from either day ends the run with ErrorOccured.
        /// </summary>
        private void FetchDataAsync()
        {
            try
            {
                mLogger.Debug("Start fetch data");

                // fetch today meetings data
                mLogger.Debug("Fetch today meeting list");
                OnStateChanged( ScrapperStateType.FetchingData, "Fetching today meetings data...", 0d );
                bool todayProblems;
                TodayMeetings = FetchDayMeetings( HOME_PAGE_TODAY, out todayProblems );

                // fetch tomorrow meetings data
                mLogger.Debug("Fetch tomorrow meeting list");
                OnStateChanged( ScrapperStateType.FetchingData, "Fetching tomorrow meetings data...", 50d );
                bool tomorrowProblems;
                TomorrowMeetings = FetchDayMeetings( HOME_PAGE_TOMORROW, out tomorrowProblems );

                // Idle and 100 percent are set before ScrapeCompleted, so its handlers see the
                // final state.
                OnStateChanged( ScrapperStateType.Idle, "Fetching data completed", 100d );

                mLogger.Debug("Fetching data completed");
                OnScrapeCompleted();

                if (todayProblems || tomorrowProblems)
                {
                    OnWebSiteProblems("Unable to load some data from website. Try again later");
                }
            }
            catch (Exception e)
            {
                mLogger.ErrorException("Fetching data failed", e);
                OnErrorOccured(e.Message);
            }
        }

        /// <summary>
        /// Builds the Meeting list for one index page, then fetches all races of that page in one
        /// batch. A meeting whose page yields no race list is still returned, with no races, and
        /// sets the out flag.
        /// </summary>
        private List<Meeting> FetchDayMeetings(string url, out bool problemWithWebSite)
        {
            using (WebClient webClient = new WebClient())
            {
                webClient.BaseAddress = BASE_URL;

                List<Meeting> resultMeetings = new List<Meeting>();

                // fetch meetings
                List<MeetingInfo> meetingLinks = FetchMeetingsInfo(webClient, url);
                // Races from every meeting of the day share one queue so the workers spread over
                // meetings.
                Queue<RaceInfo> fetchQueue = new Queue<RaceInfo>();

                problemWithWebSite = false;

                for (int i = 0; i < meetingLinks.Count; i++)
                {
                    Meeting m = new Meeting();
                    m.FullName = meetingLinks[i].Name;
                    m.Track = meetingLinks[i].TrackState;
                    resultMeetings.Add(m);

                    // fetch races
                    List<RaceInfo> raceLinks = FetchRaceInfos(webClient, meetingLinks[i].Link);
                    if (raceLinks == null)
                    {
                        problemWithWebSite = true;
                        continue;
                    }
                    for (int j = 0; j < raceLinks.Count; j++)
                    {
                        raceLinks[j].Meeting = m;
                        fetchQueue.Enqueue(raceLinks[j]);
                        // A null placeholder per race keeps Races the same length and order as the
                        // drop-down, so workers finishing out of order can store each Race at its
                        // Index.
                        m.Races.Add(null);
                    }
                }

                // Blocks until every queued race is stored, or throws on the first worker error.
                FetchRaces(fetchQueue);

                return resultMeetings;
            }
        }

        /// <summary>
        /// Runs up to WEB_STREAMS workers and blocks the calling thread until all queued races are
        /// done. racesQueue doubles as the lock guarding the queue, counters, error flag and
        /// finished list shared with the worker callbacks. With an empty queue no worker is made,
        /// and the first poll sees zero of zero finished and returns.
        /// </summary>
        private void FetchRaces(Queue<RaceInfo> racesQueue)
        {
            OnStateChanged(ScrapperStateType.FetchingData, "Fetching races data...");

            // The percent set by the caller, 0 or 50, is the base that race progress adds to.
            double basePercent = State.PercentCompleted;

            List<RaceScrapper> scrappers = new List<RaceScrapper>();

            List<RaceScrapper> finishedScrappers = new List<RaceScrapper>();
            bool isErrorOccured = false;
            string error = null;

            int racesCount = racesQueue.Count;
            int racesLoaded = 0;

            for (int i = 0; i < WEB_STREAMS; i++)
            {
                if (racesQueue.Count > 0)
                {
                    RaceScrapper raceScrapper = new RaceScrapper();
                    // Only the first error message is kept; later ones are ignored.
                    raceScrapper.ErrorOccured += (sender, e) =>
                    {
                        lock (racesQueue)
                        {
                            if (!isErrorOccured)
                            {
                                error = e.Error;
                                isErrorOccured = true;
                            }
                        }
                    };
                    raceScrapper.ScrapeCompleted += (sender, e) =>
                    {
                        lock (racesQueue)
                        {
                            // After an error, completions are dropped: the Race is not stored and
                            // the worker takes no new race, so the work winds down.
                            if (!isErrorOccured)
                            {
                                racesLoaded++;

                                // Each batch covers 50 points: with base 50 and 10 races, the
                                // third completion gives 50 + 3/10*50 = 65.
                                State.PercentCompleted = basePercent + (double)racesLoaded / racesCount * 50d;
                                State.Message = string.Format("Fetching races data [{0}]...", e.Race.Name );
                                OnStateChanged();

                                var s = (RaceScrapper)sender;
                                Meeting m = s.RaceInfo.Meeting;
                                // Writes into the placeholder slot of the race's own meeting.
                                m.Races[s.RaceInfo.Index] = e.Race;

                                // The finishing worker takes the next race itself; a worker counts
                                // as finished only when it finds the queue empty.
                                if (racesQueue.Count > 0)
                                {
                                    var raceInfo = racesQueue.Dequeue();
                                    s.FetchRaceAsync(raceInfo);
                                }
                                else
                                {
                                    finishedScrappers.Add(s);
                                }
                            }
                        }
                    };
                    scrappers.Add(raceScrapper);
                }
            }

            // Starts under the lock because a worker started earlier in this loop may already be
            // calling back and taking from the queue.
            for (int i = 0; i < scrappers.Count; i++)
            {
                lock (racesQueue)
                {
                    if (racesQueue.Count > 0)
                    {
                        scrappers[i].FetchRaceAsync(racesQueue.Dequeue());
                    }
                    else
                    {
                        finishedScrappers.Add(scrappers[i]);
                    }
                }
            }

            // Polls every 300 ms. The exception is thrown on this thread, so it reaches
            // FetchDataAsync; workers still running go on but store nothing.
            while (true)
            {
                Thread.Sleep(300);

                lock (racesQueue)
                {
                    if (isErrorOccured)
                    {
                        throw new Exception(error);
                    }

                    // Done when every worker has found the queue empty; a worker that failed never
                    // counts as finished, but that case leaves through the throw above.
                    if (scrappers.Count == finishedScrappers.Count)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the meeting table of an index page. It finds the wrapper child with id heading
        /// whose text includes Race Meetings and takes the node two child positions after it,
        /// counting text nodes. Rows start at child 3, and each row's children are read at
        /// positions 1, 5 and 9, again counting text nodes. A missing wrapper or heading makes this
        /// throw.
        /// </summary>
        private List<MeetingInfo> FetchMeetingsInfo(WebClient webClient, string page)
        {
            mLogger.Debug("Fetch meetings info");

            List<MeetingInfo> resultLinks = new List<MeetingInfo>();

            using (Stream pageStream = webClient.OpenRead(page))
            {
                HtmlDocument htmlDoc = new HtmlDocument();
                htmlDoc.OptionFixNestedTags = true;
                htmlDoc.Load(pageStream);

                HtmlNode documentNode = htmlDoc.DocumentNode;

                HtmlNode wrapperNode = documentNode.SelectSingleNode("//*[@id=\"wrapper\"]");

                HtmlNode meetingsParentDiv = null;
                HtmlNodeCollection allWrapperChildren = wrapperNode.ChildNodes;
                for (int i = 0; i < allWrapperChildren.Count; i++)
                {
                    HtmlNode node = allWrapperChildren[i];
                    if (node.Id == "heading")
                    {
                        if (node.InnerText.Contains("Race Meetings"))
                        {
                            meetingsParentDiv = allWrapperChildren[i + 2];
                            break;
                        }
                    }
                }

                HtmlNodeCollection meetings = meetingsParentDiv.ChildNodes;
                for (int i = 3; i < meetings.Count; i++)
                {
                    HtmlNodeCollection link = meetings[i].ChildNodes;
                    if (link.Count > 0)
                    {
                        string name = link[1].InnerText.Trim();
                        // A row with this text ends the list; no rows after it are read.
                        if (name.Contains("not currently available"))
                        {
                            break;
                        }

                        // The link sits in the first attribute of the first child of cell 5; the
                        // text between the first pair of single quotes is taken, e.g.
                        // go('x.php?id=1') gives x.php?id=1, which is then prefixed with
                        // tab/form/.
                        string linkLine = link[5].ChildNodes[0].Attributes[0].Value;
                        string[] linkTokens = linkLine.Split(new char[] { '\'' });
                        string meetingLink = linkTokens[1];

                        string trackState = link[9].InnerText.Trim();

                        MeetingInfo mInfo = new MeetingInfo();
                        mInfo.Name = name;
                        mInfo.Link = "tab/form/" + meetingLink;
                        mInfo.TrackState = trackState;
 
                        // Excluded meetings are dropped here, before their race pages are
                        // requested.
                        if( CheckFilter( name ) )
                        {
                            resultLinks.Add(mInfo);
                        }
                    }
                }

                pageStream.Close();
            }

            return resultLinks;
        }

        /// <summary>
        /// Returns false as soon as the lower-cased name contains any exclusion token, true
        /// otherwise, including for an empty token list. Tokens are matched as given, so only
        /// lower-case tokens can match.
        /// </summary>
        private bool CheckFilter(string meetingName)
        {
            bool result = true;

            string lowerName = meetingName.ToLower();
            foreach( string token in mExcludeRaces )
            {
                if( lowerName.Contains( token ) )
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null, not an empty list, when the page has no race selector; FetchDayMeetings
        /// uses that null to flag website problems. Nested-tag fixing is off here, unlike on the
        /// other pages.
        /// </summary>
        private List<RaceInfo> FetchRaceInfos(WebClient webClient, string meetingLink)
        {
            mLogger.Debug("Fetch races info from {0}", meetingLink);

            List<RaceInfo> resultRaceInfos = null;

            using (Stream pageStream = webClient.OpenRead(meetingLink))
            {
                HtmlDocument htmlDoc = new HtmlDocument();
                htmlDoc.OptionFixNestedTags = false;
                htmlDoc.Load(pageStream);

                HtmlNode dropDownNode = htmlDoc.DocumentNode.SelectSingleNode("//*[@id=\"selector\"]/div[2]");
                if (dropDownNode != null)
                {
                    HtmlNode dateNode = htmlDoc.DocumentNode.SelectSingleNode("//*[@id=\"headdate\"]");
                    string dateStr = dateNode.InnerText;
                    // Parsed with the current culture, so the heading text must match the
                    // machine's date format.
                    DateTime date = DateTime.Parse(dateStr);

                    resultRaceInfos = new List<RaceInfo>();

                    // The select element is taken as the second child node of the selector div;
                    // only its option children become races, each keeping its value attribute as
                    // the link.
                    HtmlNodeCollection raceOptions = dropDownNode.ChildNodes[1].ChildNodes;
                    for (int i = 0; i < raceOptions.Count; i++)
                    {
                        if (raceOptions[i].Name == "option")
                        {
                            string url = raceOptions[i].Attributes[ "value" ].Value;
                            string name = raceOptions[i].InnerText.Trim();

                            RaceInfo rInfo = new RaceInfo();
                            rInfo.Name = name;
                            rInfo.Link = url;
                            // Index equals the race's position among the options, matching the
                            // placeholder added in FetchDayMeetings.
                            rInfo.Index = resultRaceInfos.Count;
                            rInfo.Date = date;

                            resultRaceInfos.Add(rInfo);
                        }
                    }
                }

                pageStream.Close();
            }

            return resultRaceInfos;
        }

        private void OnErrorOccured(string error)
        {
            if (ErrorOccured != null)
            {
                ErrorOccured(this, new ErrorEventArgs(error));
            }
        }

        private void OnWebSiteProblems(string error)
        {
            if (WebSiteProblems != null)
            {
                WebSiteProblems(this, new ErrorEventArgs(error));
            }
        }

        private void OnScrapeCompleted()
        {
            if (ScrapeCompleted != null)
            {
                ScrapeCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets state and message together; a null message clears the previous one. Percent is kept
        /// unless given.
        /// </summary>
        private void OnStateChanged( ScrapperStateType state, string message = null, double? percent = null )
        {
            State.State = state;
            State.Message = message;
            if( percent.HasValue )
            {
                State.PercentCompleted = percent.Value;
            }

            if( StateChanged != null )
            {
                StateChanged( this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Used from worker callbacks, which set Message and PercentCompleted directly; with no
        /// argument this only raises the event, on the calling worker thread.
        /// </summary>
        private void OnStateChanged( double? percent = null )
        {
            if( percent.HasValue )
            {
                State.PercentCompleted = percent.Value;
            }

            if( StateChanged != null )
            {
                StateChanged( this, EventArgs.Empty);
            }
        }
    }
}
