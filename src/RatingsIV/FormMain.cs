/*
 * Implements IMainView for the main window. Subscribers attach through custom event accessors that
 * store them in private delegate fields, which the handlers raise. The presenter pushes tracks,
 * races, ratings, status and filters back through the public methods. Each setter does nothing
 * until the window handle exists, and when called from another thread it queues itself onto the UI
 * thread before touching the controls. mRaces and mRatings keep the last data shown, so the race
 * summary can be rebuilt from them.
 */
using RatingsIV.Core.Data;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RatingsIV
{
    using NLog;
    using System.Collections.Generic;

    /// <summary>
    /// Main view.
    /// </summary>
    public partial class FormMain : Form, IMainView
    {
        /// <summary>
        /// Backing fields for the public events below. Because they are plain delegates, the
        /// handler methods can test them for null and invoke them directly.
        /// </summary>
        private EventHandler DateHandler;
        private EventHandler TrackHandler;
        private EventHandler RaceHandler;
        private EventHandler ReloadHandler;
        private EventHandler<FileNameEventArgs> ExportRacesHandler;
        private Logger mLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The last list passed to SetRatings; its count is the horse total in the race summary.
        /// </summary>
        private List<ParticipantRating> mRatings;
        /// <summary>
        /// A copy of the races passed to SetRaces, indexed the same way as the race combo items.
        /// </summary>
        private List<Race> mRaces;

        #region IMainView Members

        /// <summary>
        /// Handle date changes.
        /// </summary>
        public event EventHandler DateChanged
        {
            add { DateHandler += value; }
            remove { DateHandler -= value; }
        }

        /// <summary>
        /// Handle track changes.
        /// </summary>
        public event EventHandler TrackChanged
        {
            add { TrackHandler += value; }
            remove { TrackHandler -= value; }
        }

        /// <summary>
        /// Handle race changes.
        /// </summary>
        public event EventHandler RaceChanged
        {
            add { RaceHandler += value; }
            remove { RaceHandler -= value; }
        }

        /// <summary>
        /// Get current filter.
        /// </summary>
        public RatingsFilter Filter { get; private set; }

        /// <summary>
        /// Raised by the Reload status label, which SetStatusMessage shows only after an error.
        /// </summary>
        public event EventHandler ReloadeDataNeed
        {
            add { ReloadHandler += value; }
            remove { ReloadHandler -= value; }
        }

        public event EventHandler<FileNameEventArgs> ExportRacesNeeded
        {
            add { ExportRacesHandler += value; }
            remove { ExportRacesHandler -= value; }
        }

        /// <summary>
        /// Show tracks.
        /// </summary>
        /// <param name="tracks">Tracks list.</param>
        public void SetTracks(List<string> tracks)
        {
            // Calls made before the handle exists are dropped, since BeginInvoke needs a handle.
            // The same guard opens every setter here except ShowError.
            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    // BeginInvoke queues the same call on the UI thread and returns at once, so
                    // the caller does not wait for the combo box to be filled.
                    BeginInvoke(new Action<List<string>>(SetTracks), tracks);
                    return;
                }

                try
                {
                    cbTracks.Items.Clear();

                    for (int idx = 0; idx < tracks.Count; ++idx)
                    {
                        cbTracks.Items.Add(tracks[idx]);
                    }

                    cbTracks.Enabled = tracks.Count > 0;
                }
                catch (Exception ex)
                {
                    mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Show races.
        /// </summary>
        /// <param name="races">Races list.</param>
        public void SetRaces(List<Race> races)
        {
            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action<List<Race>>(SetRaces), races);
                    return;
                }

                try
                {
                    // A new list is made, so later changes to the caller's list cannot shift the
                    // indices UpdateRaceInfo uses. The combo shows only each race's Name.
                    mRaces = new List<Race>(races);
                    cbRaces.Items.Clear();

                    for (int idx = 0; idx < races.Count; ++idx)
                    {
                        cbRaces.Items.Add(races[idx].Name);
                    }

                    cbRaces.Enabled = races.Count > 0;
                }
                catch (Exception ex)
                {
                    mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Show chosen race.
        /// </summary>
        /// <param name="ratings">Ratings list.</param>
        public void SetRatings(List<ParticipantRating> ratings)
        {
            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action<List<ParticipantRating>>(SetRatings), ratings);
                    return;
                }

                try
                {
                    // Setting RowCount to 0 removes every row before the new ratings are added.
                    // The ratings list itself is kept by reference, not copied.
                    dgvResults.RowCount = 0;
                    mRatings = ratings;

                    for (int idx = 0; idx < mRatings.Count; ++idx)
                    {
                        var rating = mRatings[idx];
                        double currentRating = Math.Round(rating.Rating, 0);

                        dgvResults.Rows.Add(rating.TabNo, rating.FormLine, rating.HorseName, currentRating);

                        // Rows whose raw rating is zero are painted red, also when selected. For
                        // example, 0.0 turns red, while 0.4 shows as 0 but keeps the default
                        // colour, because the test uses the unrounded value.
                        if (Math.Abs(rating.Rating) <= Double.Epsilon)
                        {
                            var dgvRow = dgvResults.Rows[dgvResults.RowCount - 1];

                            dgvRow.DefaultCellStyle.ForeColor = Color.Red;
                            dgvRow.DefaultCellStyle.SelectionForeColor = dgvRow.DefaultCellStyle.ForeColor;
                        }
                    }

                    tsmiExportCSV.Enabled = mRatings.Count > 0;

                    // Reapplies the current sort column and direction, which start as Rating
                    // descending from the constructor, so the new rows follow that order rather
                    // than the order of the list.
                    if (dgvResults.SortOrder != SortOrder.None)
                    {
                        ListSortDirection direction = ListSortDirection.Ascending;

                        if (dgvResults.SortOrder == SortOrder.Descending)
                        {
                            direction = ListSortDirection.Descending;
                        }

                        dgvResults.Sort(dgvResults.SortedColumn, direction);
                    }

                    // Runs after mRatings is replaced, so the horse count in the summary matches
                    // the rows just shown.
                    UpdateRaceInfo();
                }
                catch (Exception ex)
                {
                    mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Set status message.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="isError">Is error or not.</param>
        /// <param name="percentCompleted">Percent completed.</param>
        /// <param name="isProgressBarVisible">Is progress bar visible or not.</param>
        public void SetStatusMessage(string message, bool isError, double percentCompleted, bool isProgressBarVisible)
        {
            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action<string, bool, double, bool>(SetStatusMessage), message, isError, percentCompleted, isProgressBarVisible);
                    return;
                }

                try
                {
                    tsssStatusMessage.Text = message;

                    // The progress value is truncated, not rounded: 42.9 percent shows as 42.
                    if (isProgressBarVisible && !isError)
                    {
                        tspbProcessProgress.Value = (int)percentCompleted;
                    }

                    // An error hides the progress bar and shows the Reload label instead, so the
                    // user can ask for the data again through ReloadeDataNeed.
                    tspbProcessProgress.Visible = isProgressBarVisible && !isError;
                    tsslReload.Visible = isError;
                }
                catch (Exception ex)
                {
                    mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Show error message box.
        /// </summary>
        /// <param name="message">Message.</param>
        public void ShowError(string message)
        {
            // The other setters also call this from their catch blocks. From another thread, the
            // box is queued on the UI thread instead of shown directly.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(ShowError), message);
                return;
            }

            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Update filter.
        /// </summary>
        /// <param name="filter">Filter.</param>
        public void UpdateFilter(RatingsFilter filter)
        {
            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    // Unlike the other setters, this uses Invoke, so the caller waits until Filter
                    // and the combo boxes hold the new values.
                    Invoke(new Action<RatingsFilter>(UpdateFilter), filter);
                    return;
                }

                try
                {
                    Filter = filter;

                    // The change handlers are detached while the selection is set in code.
                    // Otherwise these assignments would rebuild Filter from the combo boxes and
                    // raise DateChanged, TrackChanged and RaceChanged back to the subscribers.
                    // They are attached again afterwards.
                    cbDate.SelectedIndexChanged -= cbDate_SelectedIndexChanged;
                    cbTracks.SelectedIndexChanged -= cbTracks_SelectedIndexChanged;
                    cbRaces.SelectedIndexChanged -= cbRaces_SelectedIndexChanged;

                    // An index of -1 clears the selection. The date index uses the same
                    // Date-to-position mapping as the handlers.
                    cbDate.SelectedIndex = (int)Filter.Date;
                    cbTracks.SelectedIndex = Filter.TrackIndex;
                    cbRaces.SelectedIndex = Filter.RaceIndex;

                    // The race box is enabled only if races are already loaded, whatever its
                    // earlier state.
                    cbRaces.Enabled = cbRaces.Items.Count > 0;

                    cbDate.SelectedIndexChanged += cbDate_SelectedIndexChanged;
                    cbTracks.SelectedIndexChanged += cbTracks_SelectedIndexChanged;
                    cbRaces.SelectedIndexChanged += cbRaces_SelectedIndexChanged;
                }
                catch (Exception ex)
                {
                    mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Set filter enables.
        /// </summary>
        /// <param name="isEnable">Enable or not.</param>
        public void SetFilterEnables(bool isEnable)
        {
            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action<bool>(SetFilterEnables), isEnable);
                    return;
                }

                // Turns the whole filter and the three all-races exports on or off together. The
                // single-race export is left to SetRatings, which enables it only when ratings
                // exist.
                cbDate.Enabled = isEnable;
                cbTracks.Enabled = isEnable;
                cbRaces.Enabled = isEnable;
                tsmiExportAllRaces.Enabled = isEnable;
                tsmiExportAllRacesSingleFile.Enabled = isEnable;
                tsmiExportWithExtending.Enabled = isEnable;
            }
        }

        #endregion IMainView Members
    }
}
