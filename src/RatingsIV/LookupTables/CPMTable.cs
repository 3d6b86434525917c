/*
 * Load reads the first three data rows of the CpmDB file into mMap, skipping each row's first
 * column. GetValue casts both Location arguments to int and uses them as row and column. Before
 * Load, every lookup returns 0.
 */
using System;
using System.Linq;
using System.Globalization;

using System.IO;

namespace RatingsIV.LookupTables
{
    /// <summary>
    /// Class stores the Value implicator values 
    /// defined by today location and the location of the reference run.
    /// This is a 3x3 match table loaded from a csv file.
    /// </summary>
    class CPMTable
    {
        double[,] mMap;

        public CPMTable()
        {
            mMap = new double[3, 3];
        }

        public void Load()
        {
            var filename = RatingsIV.Properties.Settings.Default.CpmDB;

            string line = string.Empty;
            try
            {
                var csv = new CsvTable();
                csv.Load(filename);

                // Only rows 0 to 2 and columns 1 to 3 are used, and extra rows or columns are
                // ignored. Fewer rows or values throw an out-of-range error, which is rethrown as
                // FileLoadException. The grid is not cleared first, so cells filled before the
                // error keep their new values.
                for (int i = 0; i < mMap.GetLength(0);i++ )
                {
                    var values = csv.GetLine(i);
                    // Column 0 is kept only so an error message can name the row.
                    line = values[0];
                    for (int j = 0; j < mMap.GetLength(1); j++ )
                    {
                        var strValue = values[j + 1];
                        var value = double.Parse(strValue, CultureInfo.InvariantCulture);
                        mMap[i, j] = value;
                    }
                }                
            }
            catch (Exception ex)
            {
                var file = Path.GetFileName(filename);
                var messageText = string.Format("Problem with {0} file.\r\nDetails: {1}", file, ex.Message);
                if (!string.IsNullOrEmpty(line))
                {
                    messageText += "\r\nin line: " + line;
                }
                throw new FileLoadException(messageText, ex);
            }
        }

        public double GetValue(Location todayLocation, Location rfLocation)
        {
            // Location values outside 0 to 2 make the array access throw. For example, today 1 and
            // reference 2 read mMap[1,2], the third factor of the second data row.
            int i = (int)todayLocation;
            int j = (int)rfLocation;

            return mMap[i, j];
        }
    }
}
