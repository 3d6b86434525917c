/*
 * Reads the track/distance bonus CSV named in settings and keeps one bonus for each combination of
 * two on/off flags. Load parses each row's first two columns as the flags and its third as the
 * bonus, then stores the bonus in the matching property. Any failure is rethrown as a
 * FileLoadException that names the file and the last row reached.
 */
using System;
using System.Globalization;
using System.IO;
using RatingsIV.Properties;

namespace RatingsIV.LookupTables
{
    class TrackDistanceBonus
    {
        /// <summary>
        /// Set from a row whose first two columns are both 1, and left at 0 if no such row exists.
        /// </summary>
        public double TrackAndDistanceBonus { get; private set; }
        public double TrackBonus { get; private set; }
        public double DistanceBounus { get; private set; }
        public double NoBonus { get; private set; }

        public void Load()
        {
            string trackDb = Settings.Default.TrackDistanceDB;
            string line = string.Empty;
            try
            {
                CsvTable csvTable = new CsvTable();
                csvTable.Load(trackDb);

                for (int i = 0; i < csvTable.LinesCount; i++)
                {
                    string[] values = csvTable.GetLine(i);
                    // Kept so the error message can show the row being parsed. Only the first
                    // column is recorded.
                    line = values[0];

                    int trackOn = int.Parse(values[0]);
                    int distanceOn = int.Parse(values[1]);
                    // Invariant culture makes "1.5" parse the same whatever the machine's locale.
                    double bonus = double.Parse(values[2], CultureInfo.InvariantCulture);

                    // Only the value 1 counts as on, so a row starting "2,0" lands in NoBonus.
                    // When several rows map to the same combination, the later row wins.
                    if (trackOn == 1 && distanceOn == 1)
                    {
                        TrackAndDistanceBonus = bonus;
                    }
                    else if (trackOn == 1)
                    {
                        TrackBonus = bonus;
                    }
                    else if (distanceOn == 1)
                    {
                        DistanceBounus = bonus;
                    }
                    else
                    {
                        NoBonus = bonus;
                    }
                }
            }
            catch(Exception e)
            {
                string filename = Path.GetFileName(trackDb);
                string errTxt = string.Format("Problem with {0} file.\r\nDetails: {1}", filename, e.Message);
                if (!string.IsNullOrEmpty(line))
                {
                    errTxt += "\r\nin line: " + line;
                }
                throw new FileLoadException(errTxt, e);
            }
        }
        
    }
}
