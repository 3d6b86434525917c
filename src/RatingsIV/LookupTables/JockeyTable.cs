/*
 * Maps normalised jockey names to factors from the JockeyDB CSV file. Load lowercases the name in
 * column 0, turns commas into spaces and reduces each run of spaces to a single space. GetFactor
 * cleans the incoming name further and tries it first in its own order, then with its last part
 * moved to the front. It falls back to 1 when neither key exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace RatingsIV.LookupTables
{
    class JockeyTable
    {
        Dictionary<string, double> mFactors;

        public JockeyTable()
        {
            mFactors = new Dictionary<string, double>();
        }

        public void Load()
        {
            var fileName = RatingsIV.Properties.Settings.Default.JockeyDB;

            string line = string.Empty;
            mFactors = new Dictionary<string, double>();
            try
            {
                var csv = new CsvTable();
                csv.Load(fileName);

                for (int i = 0; i < csv.LinesCount; i++)
                {
                    var values = csv.GetLine(i);

                    line = values[0];

                    var strjockey = values[0].Trim().ToLower();
                    // Commas become spaces and empty pieces are dropped, so "Smith, Jane" and
                    // "Smith Jane" both give the key "smith jane".
                    strjockey = strjockey.Replace(',', ' ');
                    string[] names = strjockey.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    strjockey = string.Empty;
                    for (int j = 0; j < names.Length; j++)
                    {
                        if (j != 0)
                        {
                            strjockey += ' ';
                        }
                        strjockey += names[j];
                    }
                    double factor = double.Parse(values[1], CultureInfo.InvariantCulture);
                    // A repeated normalised name makes Add throw, which fails the whole load.
                    mFactors.Add(strjockey, factor);
                }
            }
            catch (Exception ex)
            {
                var file = Path.GetFileName(fileName);
                var messageText = string.Format("Problem with {0} file.\r\nDetails: {1}", file, ex.Message);
                if (!string.IsNullOrEmpty(line))
                {
                    messageText += "\r\nin line: " + line;
                }
                throw new FileLoadException(messageText, ex);
            }
        }

        public double GetFactor(string jockey)
        {
            double factor;

            // A null name throws here.
            var strj = jockey.ToLower();

            // A leading "ms " is removed, and because of the lowercasing this also catches "Ms ".
            if (strj.StartsWith("ms "))
            {
                strj = strj.Remove(0, 3);
            }

            // Trailing asterisks and spaces are removed before the name is split into tokens.
            strj = strj.TrimEnd(new char[] { '*', ' ' });

            var strs = strj.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);

            strj = strs.Length > 0 ? strs[0] : string.Empty;

            for (int i = 1; i < strs.Length; i++)
            {
                var ss = strs[i];
                // No space is added after a token ending in an apostrophe or "mc", so "o' brien"
                // becomes "o'brien" and "mc donald" becomes "mcdonald".
                if (!strj.EndsWith("'") && !strj.EndsWith("mc") )
                {
                    strj += ' ';
                }
                if (ss[0] != '*')
                {
                    // Tokens starting with '*' are left out, as are tokens made of 'a' followed by
                    // a digit, such as "a2". A lone "a" is kept.
                    if (ss[0] != 'a' || ss.Length == 1 || !char.IsDigit(ss[1]))
                    {
                        strj += ss;
                    }
                }
            }

            strj = strj.TrimEnd(new char[] { ' ' });

            // Dots and spaces both separate parts here.
            var strParts = strj.Split(new char[] { '.', ' ' });

            string nameInOrder = strParts[0] ;

            for (int i = 1; i < strParts.Length; i++)
            {
                nameInOrder += " " + strParts[i];
            }

            // Example: "Ms Jane Smith*" gives nameInOrder "jane smith" and lastPartFirst "smith
            // jane", and the second matches a row stored from "Smith, Jane".
            var lastPartFirst = strParts[strParts.Length - 1];

            for (int i = 0; i < strParts.Length - 1; i++)
            {
                lastPartFirst += " " + strParts[i];
            }

            // The in-order key is tried first, and the reversed key is tried only when the first
            // is absent.
            if (!mFactors.TryGetValue(nameInOrder, out factor) && !mFactors.TryGetValue(lastPartFirst, out factor))
            {
                factor = 1;
            }
            return factor;
        }
    }
}
