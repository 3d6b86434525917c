/*
 * Loads the race filter file named in settings, one entry per line. Each line is trimmed,
 * lowercased and wrapped in parentheses, so " Maiden " becomes "(maiden)". A missing file gives an
 * empty array, and read errors become a FileLoadException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using RatingsIV.Properties;

namespace RatingsIV
{
    class RaceFilter
    {
        /// <summary>
        /// Empty until Load runs. A blank line becomes the entry "()".
        /// </summary>
        public string[] Filter { get; private set; }

        public RaceFilter()
        {
            Filter = new string[0];
        }

        public void Load()
        {
            try
            {
                string filename = Settings.Default.RaceFilter;
                List<string> filters = new List<string>();
                if (File.Exists(filename))
                {
                    using (StreamReader stream = File.OpenText(filename))
                    {
                        while (!stream.EndOfStream)
                        {
                            string filter = stream.ReadLine();
                            string filterToken = string.Format("({0})", filter.Trim().ToLower());
                            filters.Add(filterToken);
                        }
                    }
                }
                // Replaced in a single assignment, so a failed read keeps the previous array.
                Filter = filters.ToArray();
            }
            catch (Exception e)
            {
                throw new FileLoadException("Can't load race filter", e);
            }
        }
    }
}
