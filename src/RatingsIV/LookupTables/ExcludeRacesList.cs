/*
 * Reads column 0 of each row in the RaceFilter CSV file, lowercases and trims it, and wraps it in
 * parentheses, so "Maiden " becomes "(maiden)". ExcludeRaces is replaced only after every row has
 * been read, so a failed Load keeps the previous array. The error message does not name the
 * failing row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

using RatingsIV.Core.Data;

namespace RatingsIV.LookupTables
{
    class ExcludeRacesList
    {
        public string[] ExcludeRaces { get; private set; }

        public ExcludeRacesList()
        {
            ExcludeRaces = new string[0];
        }

        public void Load()
        {
            var fileName = Properties.Settings.Default.RaceFilter;

            var excludeRaces = new List<string>();
            try
            {
                var csv = new CsvTable();
                csv.Load(fileName);

                for (int i = 0; i < csv.LinesCount; i++)
                {
                    var values = csv.GetLine(i);

                    var text = string.Format("({0})", values[0].ToLower().Trim());
                    excludeRaces.Add(text);
                }

                ExcludeRaces = excludeRaces.ToArray();
            }
            catch (Exception ex)
            {
                var file = Path.GetFileName(fileName);
                var messageText = string.Format("Problem with {0} file.\r\nDetails: {1}", file, ex.Message);
                throw new FileLoadException(messageText, ex);
            }
        }
    }
}
