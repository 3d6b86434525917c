/*
 * Turns the user's actions on the form into events for whoever subscribes to the view. A change of
 * the date, track or race combo box first rebuilds Filter from the three selected indices and
 * refreshes the race summary label, and only then raises its event, so a subscriber reading Filter
 * sees the new selection. The export menu items ask for a folder or a CSV file and a delimiter,
 * then all pass through OnExportRaces. Exceptions thrown by subscribers are logged and shown in a
 * message box instead of leaving the handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RatingsIV.Core.Data;

namespace RatingsIV
{
    using NLog;

    public partial class FormMain
    {
        /// <summary>
        /// Starts with an empty race summary, a filter for today with no track (-1) and no race
        /// (-1), and empty lists so UpdateRaceInfo can run before any data arrives. The grid starts
        /// sorted by rating from highest to lowest, and SetRatings later reapplies whichever sort
        /// is current.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            lRaceInfo.Text = string.Empty;
            Filter = new RatingsFilter(Date.Today, -1, -1);
            mRaces = new List<Race>();
            mRatings = new List<ParticipantRating>();
            dgvResults.Sort(ColumnRating, ListSortDirection.Descending);
        }

        private void UpdateFilter()
        {
            // The Date value is cast straight from the combo position, so the order of the Today
            // and Tomorrow items stands for the Date values. UpdateFilter(RatingsFilter) relies on
            // the same mapping in reverse, and an empty selection gives -1.
            var date = (Date)cbDate.SelectedIndex;
            int race = cbRaces.SelectedIndex;
            Filter = new RatingsFilter(date, cbTracks.SelectedIndex, race);
            UpdateRaceInfo();
        }

        private void UpdateRaceInfo()
        {
            int race = cbRaces.SelectedIndex;

            // The race index points into mRaces, which SetRaces fills in the same order as the
            // combo items. With no races or no selection the label keeps its last text. The horse
            // count is the size of the last list passed to SetRatings, so it matches this race
            // only after its ratings have arrived.
            if (mRaces.Count > 0 && race >= 0)
            {
                var raceInfo = mRaces[race];

                lRaceInfo.Text =
                    string.Format("Distance: {0} meters; Class: {1}; Prizemoney: ${2}; Horses in race: {3}", 
                    raceInfo.Distance, raceInfo.Class, raceInfo.Prizemoney, mRatings.Count);
            }
        }

        private void tsmiExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void tsmiAbout_Click(object sender, EventArgs e)
        {
            using (var about = new AboutBox1())
            {
                about.ShowDialog();
            }
        }

        private void cbTracks_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateFilter();

                if (TrackHandler != null)
                {
                    TrackHandler(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                ShowError(ex.Message);
            }
        }

        private void cbRaces_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateFilter();

                if (RaceHandler != null)
                {
                    RaceHandler(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                ShowError(ex.Message);
            }
        }

        private void cbDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateFilter();

                if (DateHandler != null)
                {
                    DateHandler(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                ShowError(ex.Message);
            }
        }
        private void tsslReload_Click(object sender, EventArgs e)
        {
            try
            {
                if (ReloadHandler != null)
                {
                    ReloadHandler(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                ShowError(ex.Message);
            }
        }

        private void tsmiExportAllRaces_Click(object sender, EventArgs e)
        {
            try
            {
                using (var folderDlg = new FolderBrowserDialog())
                {
                    folderDlg.Description = "Export All Races";
                    folderDlg.ShowNewFolderButton = true;

                    // Only OK continues, and cancelling raises nothing. A folder rather than a
                    // file is passed on, and the delimiter falls back to the default comma.
                    if (folderDlg.ShowDialog(this) == DialogResult.OK)
                    {
                        OnExportRaces(folderDlg.SelectedPath, ExportType.AllRaces);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
                mLogger.Error(ex.Message);
            }
        }

        private void tsmiExportAllRacesSingleFile_Click(object sender, EventArgs e)
        {
            try
            {
                using (var saveDialog = new SaveFileDialog())
                {
                    saveDialog.DefaultExt = ".csv";
                    saveDialog.Filter = "csv file with commas|*.csv|csv file with semicolons|*.csv";
                    saveDialog.FilterIndex = 0;

                    if (saveDialog.ShowDialog() == DialogResult.OK)
                    {
                        char commas = ',';

                        // FilterIndex is one-based, so 2 is the second entry, the semicolon
                        // variant. For example, picking "csv file with semicolons" sends ';',
                        // while the first entry keeps ','.
                        if (saveDialog.FilterIndex == 2)
                        {
                            commas =  ';';
                        }

                        OnExportRaces(saveDialog.FileName, ExportType.AllRaceAsSingleFile, commas);
                    }
                }
            }
            catch (Exception ex)
            {
                mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                ShowError(ex.Message);
            }
        }

        private void tsmiExportCSV_Click(object sender, EventArgs e)
        {
            try
            {
                using (var saveDialog = new SaveFileDialog())
                {
                    saveDialog.DefaultExt = ".csv";
                    saveDialog.Filter = "csv file with commas|*.csv|csv file with semicolons|*.csv";
                    saveDialog.FilterIndex = 0;

                    if (saveDialog.ShowDialog() == DialogResult.OK)
                    {
                        char commas = ',';

                        if (saveDialog.FilterIndex == 2)
                        {
                            commas = ';';
                        }

                        // Same dialog and delimiter rule as the single-file export of all races,
                        // but the export type asks only for the currently selected race.
                        OnExportRaces(saveDialog.FileName, ExportType.CurrentRace, commas);
                    }
                }
            }
            catch (Exception ex)
            {
                mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                ShowError(ex.Message);
            }
        }

        private void tsmiExportWithExtending_Click(object sender, EventArgs e)
        {
            try
            {
                // This uses an open dialog rather than a save dialog, so by default the user must
                // pick a file that already exists. The delimiter rule is the same as for the other
                // CSV exports.
                using (var loadDialog = new OpenFileDialog())
                {
                    loadDialog.DefaultExt = ".csv";
                    loadDialog.Filter = "csv file with commas|*.csv|csv file with semicolons|*.csv";
                    loadDialog.FilterIndex = 0;

                    if (loadDialog.ShowDialog() == DialogResult.OK)
                    {
                        char commas = ',';

                        if (loadDialog.FilterIndex == 2)
                        {
                            commas = ';';
                        }

                        OnExportRaces(loadDialog.FileName, ExportType.AllRaceAsSingleFileExtending, commas);
                    }
                }
            }
            catch (Exception ex)
            {
                mLogger.Error(string.Format("Error {0} {1}", ex.Message, ex.StackTrace));
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Forwards every export request in one shape: path, export type and delimiter. With no
        /// subscriber, nothing happens.
        /// </summary>
        private void OnExportRaces(string filename, ExportType exportType, char commas = ',')
        {
            if (ExportRacesHandler != null)
            {
                ExportRacesHandler(this, new FileNameEventArgs(filename, exportType, commas));
            }
        }

        private void tsmiExportRaceData_Click(object sender, EventArgs e)
        {
            
        }
    }
}
