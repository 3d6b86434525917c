/*
 * Holds a three-way grid of factors indexed by a value range, a distance band and one of four
 * earlier starts. The CSV file is laid out in blocks. Each block repeats the same range bounds in
 * column 0, holds one distance in column 5 and has four factors in columns 1 to 4. Load builds the
 * range bounds, then the distance bands, then the grid, because the grid is sized from the first
 * two. GetFactor finds the band and the range for its inputs and returns 1 when either one falls
 * outside the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;

namespace RatingsIV.LookupTables
{
    class DistanceLSTable
    {
        /// <summary>
        /// Each row has four factors, one for each earlier start.
        /// </summary>
        const int LAST_START_COUNT = 4;

        List<double> mRanges;
        List<int> mDistances;
        double[,,] mFactors;

        public DistanceLSTable()
        {
            mRanges = new List<double>();
            mDistances = new List<int>();
            
            mFactors = new double[0, 0, 0];
        }

        public void Load(string filename)
        {
            var line = string.Empty;
            try
            {
                var csv = new CsvTable();
                csv.Load(filename);

                // With no data rows the lists and grid keep their previous contents, and on a new
                // instance every lookup returns 1.
                if (csv.LinesCount > 0)
                {
                    // The order matters because GetFactors sizes mFactors from the lists built by
                    // the two earlier steps.
                    line = GetRangeValues(csv);
                    line = GetDistanceValues(csv);
                    line = GetFactors(csv);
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

        string GetFactors(CsvTable csvTable)
        {
            string line = string.Empty;
            mFactors = new double[mRanges.Count, mDistances.Count, LAST_START_COUNT];

            for (int i = 0; i < csvTable.LinesCount; i++)
            {
                line = (i + 1).ToString();

                // mRanges ends with double.MaxValue, so its count minus one is the number of rows
                // per block. For example, bounds 0, 5 and 10 give 3 rows per block, and row 4
                // lands at range 1 of distance block 1.
                int rangesPerBlock = mRanges.Count - 1;
                int rangeIndex = i % rangesPerBlock;
                int distanceIndex = i / rangesPerBlock;
                for (int j = 0; j < LAST_START_COUNT; j++)
                {
                    var values = csvTable.GetLine(i);

                    var strValue = values[j + 1];

                    // The order is reversed: column 1 fills start index 3 and column 4 fills start
                    // index 0.
                    int startIndex = LAST_START_COUNT - j - 1;
                    mFactors[rangeIndex, distanceIndex, startIndex] = double.Parse(strValue, CultureInfo.InvariantCulture);
                }
            }

            return line;
        }

        string GetDistanceValues(CsvTable csvTable)
        {
            string line = string.Empty;
            mDistances = new List<int>();
            string blockDistance = string.Empty;

            // The leading 0 makes each distance read from the file the upper end of a band, so
            // band 0 covers distances above 0 up to the first block's distance.
            mDistances.Add(0);
            for (int i = 0; i < csvTable.LinesCount; i++)
            {
                var values = csvTable.GetLine(i);

                line = (i + 1).ToString();

                var value = values[5].Trim();
                // A new block is recognised only when column 5 differs from the previous row's
                // value. A 0 in that column becomes int.MaxValue, which leaves the last band
                // open-ended.
                if (blockDistance != value)
                {
                    int distance = int.Parse(value);
                    distance = distance == 0 ? int.MaxValue : distance;
                    mDistances.Add(distance);
                    blockDistance = value;
                }
            }

            return line;
        }

        string GetRangeValues(CsvTable csvTable)
        {
            mRanges = new List<double>();

            string line = string.Empty;
            var firstValues = csvTable.GetLine(0);

            var firstBound = firstValues[0].Trim();

            for (int i = 0; i < csvTable.LinesCount; i++)
            {
                var values = csvTable.GetLine(i);

                line = (i + 1).ToString();

                var strValue = values[0].Trim();

                // The first bound appearing again at a later row marks the start of the second
                // block, so only the first block's bounds are collected. With a single block,
                // every row is read.
                if (strValue == firstBound && i != 0)
                {
                    break;
                }

                var value = double.Parse(strValue, CultureInfo.InvariantCulture);
                mRanges.Add(value);
            }

            // This closing bound makes the last range open-ended.
            mRanges.Add(double.MaxValue);

            return line;
        }

        public double GetFactor(double rangeValue, int distance, int startIndex)
        {
            // Example: with mDistances 0, 1200, MaxValue and mRanges 0, 5, 10, MaxValue, distance
            // 1400 and range value 7 select band 1 and range 1, giving mFactors[1,1,startIndex]. A
            // distance of 0 or less, or a value below the first bound, gives 1. A startIndex
            // outside 0 to 3 throws.
            int distanceIndex = -1;
            for (int i = 0; i < mDistances.Count - 1; i++)
            {
                if (distance > mDistances[i] && distance <= mDistances[i + 1])
                {
                    distanceIndex = i; 
                    break;
                }
            }

            int rangeIndex = -1;
            for (int i = 0; i < mRanges.Count - 1; i++)
            {
                if (rangeValue >= mRanges[i] && rangeValue < mRanges[i + 1])
                {
                    rangeIndex = i;
                    break;
                }
            }

            double factor = 1;
            if (rangeIndex >= 0 && distanceIndex >= 0)
            {
                factor = mFactors[rangeIndex, distanceIndex, startIndex];
            }

            return factor;
        }
    }
}
