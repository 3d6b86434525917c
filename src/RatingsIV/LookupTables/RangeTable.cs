/*
 * Turns a number into a factor by band. Each CSV row gives a band's lower bound and its factor,
 * and each band runs up to the next row's bound. double.MaxValue closes the last band. GetFactor
 * returns 1 for values below the first bound, for values in no band, or when nothing has been
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;


namespace RatingsIV.LookupTables
{
    class RangeTable
    {
        List<double> mFactors;
        List<double> mRanges;

        public RangeTable()
        {
            mFactors = new List<double>();
            mRanges = new List<double>();
        }

        public void Load(string filename)
        {
            string line = string.Empty;
            // Both lists are reset first, so a failed load leaves only the rows parsed before the
            // error and no closing bound.
            mFactors = new List<double>();
            mRanges = new List<double>();
            try
            {
                var csv = new CsvTable();
                csv.Load(filename);

                for (int i = 0; i < csv.LinesCount; i++)
                {
                    var values = csv.GetLine(i);
                    line = values[0];

                    double minRange = double.Parse(values[0], CultureInfo.InvariantCulture);
                    double factor = double.Parse(values[1], CultureInfo.InvariantCulture);

                    mRanges.Add(minRange);
                    mFactors.Add(factor);
                }
                // The closing bound gives the last row its band, so mRanges holds one more entry
                // than mFactors. Example: rows 0→0.8, 10→1.0 and 50→1.2 give the bands [0,10),
                // [10,50) and [50,MaxValue), so 30 yields 1.0 and −1 yields 1.
                mRanges.Add(double.MaxValue);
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

        public double GetFactor(double value)
        {
            double factor = 1.0;
            // The loop does not stop at a match, so if bands overlap, the factor of the last
            // matching row is used.
            for (int i = 0; i < mRanges.Count - 1; i++)
            {
                if (value >= mRanges[i] && value < mRanges[i + 1])
                {
                    factor = mFactors[i];
                }
            }
            return factor;
        }
    }
}
