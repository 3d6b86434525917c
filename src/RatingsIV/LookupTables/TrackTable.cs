/*
 * Loads the track CSV named in settings into two lookups, one keyed by track code and one by track
 * name, each giving the track's Location. Load rebuilds both maps from scratch and lowercases and
 * trims every column. A repeated code, or a repeated name with a different location, aborts the
 * load. Lookups lowercase their argument and fall back to Country for anything not found, so
 * callers always get a Location, even before Load runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using RatingsIV.Properties;

namespace RatingsIV.LookupTables
{
    class TrackTable
    {
        /// <summary>
        /// Keyed by the lowercased, trimmed first column. Each code may appear only once.
        /// </summary>
        private Dictionary<string, Location> mCodeLocations;
        /// <summary>
        /// Keyed by the lowercased, trimmed second column. Several codes may share a name only if
        /// they agree on its location.
        /// </summary>
        private Dictionary<string, Location> mTrackLocations;

        public TrackTable()
        {
            mTrackLocations = new Dictionary<string, Location>();
            mCodeLocations = new Dictionary<string, Location>();
        }

        public void Load()
        {
            string trackDb = Settings.Default.TrackDB;
            string line = string.Empty;

            // New maps mean a second Load replaces earlier data rather than merging with it. If
            // loading fails part-way, the maps keep the rows read before the failure.
            mCodeLocations = new Dictionary<string, Location>();
            mTrackLocations = new Dictionary<string, Location>();

            try
            {
                CsvTable csvTable = new CsvTable();
                csvTable.Load(trackDb);

                for (int i = 0; i < csvTable.LinesCount; i++)
                {
                    string[] values = csvTable.GetLine(i);
                    line = values[0];

                    string key = values[0].ToLower().Trim();
                    string trackName = values[1].ToLower().Trim();
                    string locationCode = values[2].ToLower().Trim();
                    Location location = StringToLocations(locationCode);

                    if (mCodeLocations.ContainsKey(key))
                    {
                        throw new DuplicateNameException("Duplicate track code error");
                    }

                    // A name seen again with the same location is accepted and stored once. For
                    // example, "x" with "m" twice passes, but "x" with "m" and then "p" throws.
                    if (mTrackLocations.ContainsKey(trackName))
                    {
                        if (mTrackLocations[trackName] != location)
                        {
                            throw new DuplicateNameException("Duplicate track name error");
                        }
                    }
                    else
                    {
                        mTrackLocations.Add(trackName, location);
                    }

                    // Added only after the name check, so a row rejected for its name never enters
                    // the code map.
                    mCodeLocations.Add(key, location);
                }
            }
            catch (Exception e)
            {
                string filename = Path.GetFileName(trackDb);
                string errTxt = string.Format("Problem with {0} file.\r\nDetails: {1}", filename, e.Message);
                if(!string.IsNullOrEmpty(line))
                {
                    errTxt += "\r\nin line: " + line;
                }
                throw new FileLoadException(errTxt, e);
            }
        }


        /// <summary>
        /// Maps the lowercased one-letter third column to a Location. Any other text, including an
        /// empty column, throws and fails the whole load.
        /// </summary>
        private Location StringToLocations(string locationCode)
        {
            switch (locationCode)
            {
                case "c":
                    return Location.Country;

                case "p":
                    return Location.Province;

                case "m":
                    return Location.Metropolitan;

                default:
                    throw new ArgumentException("Unrecognized track code");
            }
        }

        public Location GetTrackLocationByCode(string trackCode)
        {
            Location location;
            // The code is lowercased but not trimmed, so a padded code misses and gets Country. A
            // null code throws.
            if (!mCodeLocations.TryGetValue(trackCode.ToLower(), out location))
            {
                return Location.Country;
            }
            return location;
        }

        public Location GetTrackLocationByTrackName(string trackName)
        {
            Location location;
            if (!mTrackLocations.TryGetValue(trackName.ToLower(), out location))
            {
                return Location.Country;
            }
            return location;
        }
    }
}
