using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;

namespace RatingsIV.LookupTables
{
    class DistanceLSTable
    {
        const int LAST_START_COUNT = 4;

        List<double> mRange1;
        List<int> mDistances;
        double[,,] mFactors;

        public DistanceLSTable()
        {
            mRange1 = new List<double>();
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

                if (csv.LinesCount > 0)
                {
                    line = GetRange1Values(csv);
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
            mFactors = new double[mRange1.Count, mDistances.Count, LAST_START_COUNT];

            for (int i = 0; i < csvTable.LinesCount; i++)
            {
                line = (i + 1).ToString();

                int row = mRange1.Count - 1;
                int column = i % row;
                int half = i / row;
                for (int j = 0; j < LAST_START_COUNT; j++)
                {
                    var values = csvTable.GetLine(i);

                    var strValue = values[j + 1];

                    int last = LAST_START_COUNT - j - 1;
                    mFactors[column, half, last] = double.Parse(strValue, CultureInfo.InvariantCulture);
                }
            }

            return line;
        }

        string GetDistanceValues(CsvTable csvTable)
        {
            string line = string.Empty;
            mDistances = new List<int>();
            string half = string.Empty;

            mDistances.Add(0);
            for (int i = 0; i < csvTable.LinesCount; i++)
            {
                var values = csvTable.GetLine(i);

                line = (i + 1).ToString();

                var value = values[5].Trim();
                if (half != value)
                {
                    int distance = int.Parse(value);
                    distance = distance == 0 ? int.MaxValue : distance;
                    mDistances.Add(distance);
                    half = value;
                }
            }

            return line;
        }

        string GetRange1Values(CsvTable csvTable)
        {
            mRange1 = new List<double>();

            string line = string.Empty;
            var values2 = csvTable.GetLine(0);

            var firstLine = values2[0].Trim();

            for (int i = 0; i < csvTable.LinesCount; i++)
            {
                var values = csvTable.GetLine(i);

                line = (i + 1).ToString();

                var strValue = values[0].Trim();

                if (strValue == firstLine && i != 0)
                {
                    break;
                }

                var value = double.Parse(strValue, CultureInfo.InvariantCulture);
                mRange1.Add(value);
            }

            mRange1.Add(double.MaxValue);

            return line;
        }

        public double GetFactor(double rangeValue, int distance, int startIndex)
        {
            int rangeIndex = -1;
            for (int i = 0; i < mDistances.Count - 1; i++)
            {
                if (distance > mDistances[i] && distance <= mDistances[i + 1])
                {
                    rangeIndex = i; 
                    break;
                }
            }

            int distanceIndex = -1;
            for (int i = 0; i < mRange1.Count - 1; i++)
            {
                if (rangeValue >= mRange1[i] && rangeValue < mRange1[i + 1])
                {
                    distanceIndex = i;
                    break;
                }
            }

            double factor = 1;
            if (rangeIndex >= 0 && distanceIndex >= 0)
            {
                factor = mFactors[distanceIndex, rangeIndex, startIndex];
            }

            return factor;
        }
    }
}
