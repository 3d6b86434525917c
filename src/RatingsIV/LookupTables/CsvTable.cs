/*
 * Reads and writes simple delimited text. Load counts the header's fields into ValuesPerLine and
 * drops the header. It splits each non-blank row on both ',' and ';' and joins the pieces of a
 * quoted field back together. GetLine returns rows by zero-based index. Writing needs the
 * constructor that takes a header and separator, because AddLine checks counts against the header
 * and ValuesToString uses the separator. Save then overwrites the file with the header, or, when
 * Extend is true, appends the rows only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;

namespace RatingsIV.LookupTables
{
    class CsvTable
    {
        /// <summary>
        /// Counts data rows only, because the header line is never stored in mLines.
        /// </summary>
        public int LinesCount { get {return this.mLines.Count;}}

        /// <summary>
        /// Set from the number of header fields. Data rows are not checked against it and may hold
        /// more or fewer values.
        /// </summary>
        public int ValuesPerLine { get; private set; }

        List<string[]> mLines;

        /// <summary>
        /// Used by AddLine for its count check and written first by Save when not extending. It is
        /// null after the parameterless constructor, so AddLine then throws.
        /// </summary>
        string[] mHeader;

        /// <summary>
        /// Set only by the two-argument constructor, so writing a table built with the
        /// parameterless one fails in ValuesToString.
        /// </summary>
        string mSeraprator;

        /// <summary>
        ///  if true, the file where save values at will be extended, 
        /// othwerwise file will be overwritten 
        /// </summary>
        public bool Extend { get; set; }

        public CsvTable()
        {            
            mLines = new List<string[]>();
            ValuesPerLine = 0;
        }

        public CsvTable(string[] header, char separator)
            :this()
        {
            mHeader = header;
            mSeraprator = separator.ToString();
        }

        public void Load(string fileName)
        {
            string line = string.Empty;
            try
            {
                using (var stream = File.OpenText(fileName))
                {
                    char[] separators = new char[] { ',', ';' };
                    // The first line is always taken as the header. An empty file makes ReadLine
                    // return null, Split then throws, and the error surfaces as FileLoadException.
                    string headerLine = stream.ReadLine();

                    string[] header = headerLine.Split(separators);
                    ValuesPerLine = header.Length;
                    // Rows from any earlier Load are discarded.
                    mLines = new List<string[]>();
                    while (!stream.EndOfStream)
                    {
                        var strline = stream.ReadLine();
                        // Blank and whitespace-only lines are skipped, so they neither count in
                        // LinesCount nor shift row indexes.
                        if (String.IsNullOrEmpty(strline.Trim()))
                        {
                            continue;
                        }

                        // Both ',' and ';' split, even inside quotes, so the loop below rejoins
                        // the pieces of a quoted field, always with ','. For example, a,"b;c",d
                        // splits into a, "b, c", d and yields the values a, b,c and d.
                        string[] values = strline.Split(separators);
                        List<string> newValues = new List<string>();
                        string str = string.Empty;
                        for (int i = 0; i < values.Length; i++)
                        {
                            var value = values[i];

                            if (value.Length > 0)
                            {
                                if (value[0] == '\"')
                                {
                                    // A piece that is quoted at both ends, such as "x", is added
                                    // without its quotes.
                                    if (value.Length > 1 && value[value.Length - 1] == '\"')
                                    {
                                        newValues.Add(value.Trim('\"'));
                                        continue;
                                    }
                                    // Opening piece of a field that was split apart. It is held in
                                    // str until a piece ending in a quote closes it.
                                    str = value;
                                    continue;
                                }

                                // Closing piece: it is joined to the held text with ',' and the
                                // outer quotes are trimmed before the value is added.
                                if (value[value.Length - 1] == '\"')
                                {
                                    str += ',' + value;
                                    str = str.Trim('\"');
                                    newValues.Add(str);
                                    str = string.Empty;
                                    continue;
                                }

                                // Middle pieces of a quoted field are appended to str instead of
                                // being added as separate values.
                                if (!string.IsNullOrEmpty(str))
                                {
                                    str += ',' + value;
                                }
                                else
                                {
                                    newValues.Add(value);
                                }
                            }
                            else
                            {
                                // An empty piece is kept as an empty value, and it discards any
                                // quoted text still held.
                                str = string.Empty;
                                newValues.Add(value);
                            }

                        }

                        // Text still held in str when the row ends is not added to the row.
                        mLines.Add(newValues.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                var message = "Can't load csv file";
                if (!string.IsNullOrEmpty(line))
                {
                    message +=". Problem with line: " + line;
                }
                // Any failure, including a missing file, is rethrown as FileLoadException with the
                // original exception as its inner exception.
                throw new FileLoadException(message, ex);
            }
        }

        public string[] GetLine(int lineIndex)
        {
            // The index is zero-based over data rows, and an index out of range throws from the
            // list.
            return mLines[lineIndex];
        }

        public void AddLine(List<string> values)
        {
            // A row must hold exactly as many values as the header given to the constructor.
            if (values.Count != mHeader.Length)
            {
                throw new ArgumentException("Can't add new line to csv table. Line contains not correct values count");
            }

            // The values are copied to a new array, so later changes to the caller's list do not
            // affect the stored row.
            string[] strValues = values.ToArray();

            mLines.Add(strValues);
        }

        public void Save(string filename)
        {
            // Overwrite mode writes the header and then every row. Append mode writes the rows
            // only and creates the file if it does not exist.
            if (!Extend)
            {
                using (var stream = File.CreateText(filename))
                {
                    WriteLines(stream, true);
                }
            }
            else
            {
                using (var stream = File.AppendText(filename))
                {
                    WriteLines(stream, false);
                }
            }
        }

        void WriteLines(StreamWriter writer, bool writeHeader)
        {
            if (writeHeader)
            {
                string strheader = ValuesToString(mHeader);
                writer.WriteLine(strheader);
            }

            // Every stored row is written, whether it was added by AddLine or read by Load.
            for (int i = 0; i < mLines.Count; i++)
            {
                string line = ValuesToString(mLines[i]);
                writer.WriteLine(line);
            }
        }
     

        string ValuesToString(string[] values)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                string value = values[i];
                // Only a value that contains the separator is wrapped in quotes. For example, with
                // ';' the value a;b is written as "a;b".
                if (value.Contains(mSeraprator))
                {
                    value = string.Format("\"{0}\"", value);
                }

                sb.Append(value);
                // The separator goes only between values, never after the last one.
                if (i < values.Length - 1)
                {
                    sb.Append(mSeraprator);
                }
            }

            return sb.ToString();
        }
    }
}
