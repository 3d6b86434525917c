/*
 * Loads each lookup table, either from the shipped Data folder or from small CSV files written to
 * the temp folder, and checks the factor it returns for chosen inputs, including the neutral 1
 * when no row matches. Each table is loaded before it is queried. A DistanceLSTable loaded again
 * from another file answers from the new rows. The last tests check that a malformed line raises
 * FileLoadException naming the file and the line, and how CsvTable reads quoted fields and appends
 * on save.
 */
using System.Collections.Generic;
using System.IO;
using RatingsIV.LookupTables;
using Xunit;

namespace RatingsIV.Tests
{
    public class LookupTableTests : ProgramFolderTest
    {
        /// <summary>
        /// Writes to a fixed name in the temp folder, overwriting any earlier copy, so reruns start
        /// from the same content.
        /// </summary>
        private static string WriteFile(string name, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void StartLoadsEveryShippedTable()
        {
            var tables = new LookupTableCollection();
            tables.Load();
            var excludeRaces = new ExcludeRacesList();
            excludeRaces.Load();

            Assert.Contains("(hk)", excludeRaces.ExcludeRaces);
            Assert.Contains("(nz)", excludeRaces.ExcludeRaces);
            // Randwick is looked up by name through the collection's own track table, showing that
            // Load filled it.
            Assert.Equal(Location.Metropolitan, tables.TrackTable.GetTrackLocationByTrackName("Randwick"));
        }

        [Fact]
        public void DistanceTableFindsTheBandTheRangeAndTheStart()
        {
            var table = new DistanceLSTable();
            table.Load(Properties.Settings.Default.BeatenDistanceDB);

            // The last argument picks a placing column: in the band file below, index 0 reads the
            // 1st column (1.4) and index 3 the 4th (0.9).
            Assert.Equal(1.05, table.GetFactor(0.5, 1000, 0));
            Assert.Equal(1.01, table.GetFactor(2, 1400, 3));
            Assert.Equal(0.96, table.GetFactor(10, 3000, 1));
            // A value below the lowest band, or distance 0, matches no row and gives the neutral
            // factor 1.
            Assert.Equal(1, table.GetFactor(-1, 1000, 0));
            Assert.Equal(1, table.GetFactor(2, 0, 0));

            // The new file replaces the shipped rows: value 1 falls in the band starting at 0,
            // value 6 in the band starting at 5, and only 1600 m rows exist.
            table.Load(WriteFile("band.csv", "Value,4th,3rd,2nd,1st,Distance\n0,1.1,1.2,1.3,1.4,1600\n5,0.9,0.8,0.7,0.6,1600\n"));
            Assert.Equal(1.4, table.GetFactor(1, 1600, 0));
            // Distance 1000 still matches the 1600 rows, while 1601 matches none and gives 1.
            Assert.Equal(0.9, table.GetFactor(6, 1000, 3));
            Assert.Equal(1, table.GetFactor(1, 1601, 0));
        }

        [Fact]
        public void RangeTableTakesTheLowerBound()
        {
            var table = new RangeTable();
            table.Load(Properties.Settings.Default.PlaceStrikeRateDB);

            // 0.35 is a row's starting value and gets that row's 1.04, while 0.349 just below
            // stays with the previous row's 1.00, so a bound belongs to the row it starts.
            Assert.Equal(1.04, table.GetFactor(0.35));
            Assert.Equal(1.00, table.GetFactor(0.349));
            Assert.Equal(1.08, table.GetFactor(0.9));
            // A value below the first bound gives 1.
            Assert.Equal(1, table.GetFactor(-0.1));
        }

        [Fact]
        public void JockeyTableReadsTheSiteNameForms()
        {
            var table = new JockeyTable();
            table.Load();

            // The same jockey matches whether written initial first, surname first in capitals,
            // with a trailing asterisk or with a space inside Mc; unknown names, an empty string
            // and a lone asterisk give 1.
            Assert.Equal(1.03, table.GetFactor("Ms K Jones a2"));
            Assert.Equal(1.06, table.GetFactor("H Bowman*"));
            Assert.Equal(1.06, table.GetFactor("BOWMAN H"));
            Assert.Equal(1.05, table.GetFactor("J McDonald"));
            Assert.Equal(1.05, table.GetFactor("J Mc Donald"));
            Assert.Equal(1, table.GetFactor("A Nobody"));
            Assert.Equal(1, table.GetFactor("Nobody A"));
            Assert.Equal(1, table.GetFactor(""));
            Assert.Equal(1, table.GetFactor("*"));
        }

        [Fact]
        public void TrackAndCpmTablesFollowTheLocations()
        {
            var tracks = new TrackTable();
            tracks.Load();
            var cpm = new CPMTable();
            cpm.Load();

            // Codes match regardless of case; an unknown code or track name falls back to Country.
            Assert.Equal(Location.Country, tracks.GetTrackLocationByCode("dubb"));
            Assert.Equal(Location.Province, tracks.GetTrackLocationByCode("NEWC"));
            Assert.Equal(Location.Metropolitan, tracks.GetTrackLocationByTrackName("Flemington"));
            Assert.Equal(Location.Country, tracks.GetTrackLocationByCode("XXXX"));
            Assert.Equal(Location.Country, tracks.GetTrackLocationByTrackName("Nowhere"));

            // GetValue is not symmetric: Country then Metropolitan gives 1.05, the reverse 0.94.
            Assert.Equal(1.05, cpm.GetValue(Location.Country, Location.Metropolitan));
            Assert.Equal(0.94, cpm.GetValue(Location.Metropolitan, Location.Country));
            Assert.Equal(1.03, cpm.GetValue(Location.Province, Location.Metropolitan));
        }

        [Fact]
        public void TrackDistanceBonusPutsEachRowInItsOwnProperty()
        {
            var bonus = new TrackDistanceBonus();
            bonus.Load();

            // Each row of the bonus file lands in its own property; DistanceBounus is read as
            // named.
            Assert.Equal(1.08, bonus.TrackAndDistanceBonus);
            Assert.Equal(1.03, bonus.TrackBonus);
            Assert.Equal(1.04, bonus.DistanceBounus);
            Assert.Equal(1.00, bonus.NoBonus);
        }

        [Fact]
        public void BadLineNamesTheFileAndTheLine()
        {
            var table = new RangeTable();

            // The third line, abc, does not parse as a number.
            var error = Assert.Throws<FileLoadException>(() => table.Load(WriteFile("bad.csv", "From,Factor\n0,0.95\nabc,1.0\n")));

            // The message holds the file's name rather than its temp path, plus the text of the
            // failing line.
            Assert.Contains("Problem with bad.csv file", error.Message);
            Assert.Contains("in line: abc", error.Message);
        }

        [Fact]
        public void CsvTableReadsQuotedCommasAndAppendsWithoutASecondHeader()
        {
            var read = new CsvTable();
            read.Load(WriteFile("quoted.csv", "Jockey,Factor,Other\n1,\"Smith, J\",2\n\"Jones\",3,4\n"));
            Assert.Equal(new[] { "1", "Smith, J", "2" }, read.GetLine(0));
            Assert.Equal(new[] { "Jones", "3", "4" }, read.GetLine(1));

            string path = Path.Combine(Path.GetTempPath(), "saved.csv");
            var table = new CsvTable(new[] { "Horse", "Rating" }, ',');
            table.AddLine(new List<string> { "Smith, J", "100" });
            table.Save(path);
            var more = new CsvTable(new[] { "Horse", "Rating" }, ',');
            more.AddLine(new List<string> { "Jones", "90" });
            // The first Save quotes Smith, J because it holds the separator; with Extend set, this
            // Save appends its rows to the file without writing a second header.
            more.Extend = true;
            more.Save(path);

            Assert.Equal(new[] { "Horse,Rating", "\"Smith, J\",100", "Jones,90" }, File.ReadAllLines(path));
        }
    }
}
