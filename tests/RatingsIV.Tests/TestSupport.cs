/*
 * Shared helpers for the tests. ProgramFolderTest sets the working directory to the output folder,
 * so relative Data paths resolve as they do when the program runs. FormSite runs the Python form
 * site from stubs/formsite on a loopback port, waits until it accepts connections, points the
 * program's BaseUrl at it and stops it on Dispose. RecordingView implements IMainView by storing
 * what the controller shows, and it raises the controller's events when a test picks a date, track
 * or race, reloads or exports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RatingsIV;
using RatingsIV.Core.Data;
using Xunit;

// The tests share the program's settings and the shipped Data folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RatingsIV.Tests
{
    /// <summary>
    /// Runs the tests from the output folder, where Data/ lies, as the program runs.
    /// </summary>
    public abstract class ProgramFolderTest
    {
        protected ProgramFolderTest()
        {
            // Each test class's constructor sets this before any relative path is read.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }
    }

    /// <summary>
    /// The form site's stand-in (stubs/formsite) on a free loopback port; the program's BaseUrl points at it.
    /// </summary>
    public sealed class FormSite : IDisposable
    {
        private Process mProcess;

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port; stopping the listener releases it so the
            // server can bind it, so the port is only known to be free at the moment of the call.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void PointAt(int port)
        {
            // Changes the in-memory setting only, with a trailing slash.
            Properties.Settings.Default["BaseUrl"] = string.Format("http://127.0.0.1:{0}/", port);
        }

        public FormSite() : this(FreePort())
        {
        }

        public FormSite(int port)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the output folder to the first folder that holds stubs.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            {
                dir = dir.Parent;
            }
            string server = Path.Combine(dir.FullName, "stubs", "formsite", "server.py");
            // The script path is quoted so spaces survive; python3 must be on the path.
            mProcess = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" {1}", server, port)) { UseShellExecute = false });

            // Polls up to about 10 seconds (100 tries, 100 ms apart) until a connection succeeds;
            // BaseUrl is then pointed at the port whether or not the server answered.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            PointAt(port);
        }

        public void Dispose()
        {
            // Killing the process and waiting for it to exit frees the port for reuse, as the
            // reload test needs for its own port.
            mProcess.Kill();
            mProcess.WaitForExit();
        }
    }

    /// <summary>
    /// A main view that records what the controller shows and picks as a user would.
    /// </summary>
    public class RecordingView : IMainView
    {
        /// <summary>
        /// The controller attaches these handlers in Initialize; the Pick, Reload and Export
        /// methods invoke them directly, so those methods must not be called before Initialize.
        /// </summary>
        public event EventHandler DateChanged;
        public event EventHandler TrackChanged;
        public event EventHandler RaceChanged;
        public event EventHandler ReloadeDataNeed;
        public event EventHandler<FileNameEventArgs> ExportRacesNeeded;

        public RatingsFilter Filter { get; private set; }
        public List<string> Tracks = new List<string>();
        public List<Race> Races = new List<Race>();
        public List<ParticipantRating> Ratings = new List<ParticipantRating>();
        public List<string> Messages = new List<string>();
        public List<string> Errors = new List<string>();
        /// <summary>
        /// SetRatings sets Ready, an error status sets Failed and ShowError sets ErrorShown; tests
        /// wait on them because loading may complete after Initialize returns.
        /// </summary>
        public readonly ManualResetEventSlim Ready = new ManualResetEventSlim();
        public readonly ManualResetEventSlim Failed = new ManualResetEventSlim();
        public readonly ManualResetEventSlim ErrorShown = new ManualResetEventSlim();

        public RecordingView()
        {
            // No track or race is selected at first.
            Filter = new RatingsFilter(Date.Today, -1, -1);
        }

        public void SetTracks(List<string> tracks) { Tracks = tracks; }
        public void SetRaces(List<Race> races) { Races = races; }
        public void SetRatings(List<ParticipantRating> ratings) { Ratings = ratings; Ready.Set(); }
        public void UpdateFilter(RatingsFilter filter) { Filter = filter; }
        public void SetFilterEnables(bool isEnable) { }

        public void SetStatusMessage(string message, bool isError, double percentCompleted, bool isProgressBarVisible)
        {
            // Adding under a lock keeps concurrent reports from colliding.
            lock (Messages)
            {
                Messages.Add(message);
            }
            if (isError)
            {
                Failed.Set();
            }
        }

        public void ShowError(string message)
        {
            lock (Errors)
            {
                Errors.Add(message);
            }
            ErrorShown.Set();
        }

        public void PickDate(Date date)
        {
            // A new date keeps the track and race indexes; the handler runs before this method
            // returns.
            Filter = new RatingsFilter(date, Filter.TrackIndex, Filter.RaceIndex);
            DateChanged(this, EventArgs.Empty);
        }

        public void PickTrack(int track)
        {
            // Picking a track resets the race index to -1.
            Filter = new RatingsFilter(Filter.Date, track, -1);
            TrackChanged(this, EventArgs.Empty);
        }

        public void PickRace(int race)
        {
            Filter = new RatingsFilter(Filter.Date, Filter.TrackIndex, race);
            RaceChanged(this, EventArgs.Empty);
        }

        public void Reload()
        {
            ReloadeDataNeed(this, EventArgs.Empty);
        }

        public void Export(string filename, ExportType exportType, char commas)
        {
            // The separator travels in the event args along with the path and the export type.
            ExportRacesNeeded(this, new FileNameEventArgs(filename, exportType, commas));
        }
    }
}
