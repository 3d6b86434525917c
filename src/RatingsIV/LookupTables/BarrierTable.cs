/*
 * Maps a barrier number to a factor read from the CSV file named by the TodayBarrierDB setting.
 * Load fills the dictionary from each data row, with the barrier in column 0 and the factor in
 * column 1. GetFactor falls back to 1 for any barrier missing from the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace RatingsIV.LookupTables
{
    class BarrierTable
    {
        Dictionary<int, double> mBarrierFactors;

        public BarrierTable()
        {
            mBarrierFactors = new Dictionary<int, double>();
        }

        public void Load()
        {
            var fileName = RatingsIV.Properties.Settings.Default.TodayBarrierDB;

            string line = string.Empty;
            // The dictionary is replaced before parsing starts, so a failed load leaves only the
            // rows read before the error.
            mBarrierFactors = new Dictionary<int, double>();
            try
            {
                var csv = new CsvTable();
                csv.Load(fileName);

                for (int i = 0; i < csv.LinesCount; i++)
                {
                    var values = csv.GetLine(i);

                    line = values[0];

                    int barrier = int.Parse(values[0]);
                    double factor = double.Parse(values[1], CultureInfo.InvariantCulture);
                    // A repeated barrier number makes Add throw, which ends the load with a
                    // FileLoadException.
                    mBarrierFactors.Add(barrier, factor);
                }
            }
            catch (Exception ex)
            {
                var file = Path.GetFileName(fileName);
                var messageText = string.Format("Problem with {0} file.\r\nDetails: {1}", file, ex.Message);
                // line holds column 0 of the last row reached, so the message names that row.
                if (!string.IsNullOrEmpty(line))
                {
                    messageText += "\r\nin line: " + line;
                }
                throw new FileLoadException(messageText, ex);
            }
        }

        public double GetFactor(int barrier)
        {
            double factor;
            if (!mBarrierFactors.TryGetValue(barrier, out factor))
            {
                factor = 1;
            }
            return factor;
        }
    }
}
