/*
 * Defines what the main view offers its controller. The view raises events for user actions such
 * as changing date, track or race, asking for a reload, or asking for an export. The controller
 * pushes tracks, races, ratings, status and filter state back through the setter methods.
 */
using System;
using System.Collections.Generic;
using RatingsIV.Core.Data;

namespace RatingsIV
{
    /// <summary>
    /// Main view, as MainController uses it.
    /// </summary>
    public interface IMainView
    {
        event EventHandler DateChanged;
        event EventHandler TrackChanged;
        event EventHandler RaceChanged;
        event EventHandler ReloadeDataNeed;
        /// <summary>
        /// Unlike the other events, this one carries a file name in its arguments.
        /// </summary>
        event EventHandler<FileNameEventArgs> ExportRacesNeeded;

        RatingsFilter Filter { get; }

        void SetTracks(List<string> tracks);
        void SetRaces(List<Race> races);
        void SetRatings(List<ParticipantRating> ratings);
        /// <summary>
        /// Pairs a status message with an error flag, a completion percentage and progress bar
        /// visibility.
        /// </summary>
        void SetStatusMessage(string message, bool isError, double percentCompleted, bool isProgressBarVisible);
        void ShowError(string message);
        void UpdateFilter(RatingsFilter filter);
        void SetFilterEnables(bool isEnable);
    }
}
