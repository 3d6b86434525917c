/*
 * Creates each lookup table once and loads them all in a single call. The constructor creates
 * empty tables, so lookups made before Load return each table's fallback value: 0 for CpmTable,
 * and 1 for the barrier, jockey, range and distance tables.
 */
namespace RatingsIV.LookupTables
{
    /// <summary>
    /// Class provides access to value and implicator tables.
    /// Read only access to tables
    /// </summary>
    class LookupTableCollection
    {
     
        public CPMTable CpmTable { get; private set; }
        public TrackTable TrackTable { get; private set; }

        /// <summary>
        /// These four share the DistanceLSTable lookup by range value, distance and start index,
        /// and differ only in the file they load.
        /// </summary>
        public DistanceLSTable BeatenDistanceTable { get; private set; }
        public DistanceLSTable AllocatedWeightTable { get; private set; }
        public DistanceLSTable DistanceChangeTable { get; private set; }
        public DistanceLSTable DaysSinceStartTable { get; private set; }

        // Today Barriers
        public BarrierTable BarrierTable { get; private set; }

        /// <summary>
        /// Both use RangeTable, which picks a factor by the band a value falls into.
        /// </summary>
        public RangeTable PlaceStrikeRateTable { get; private set; }
        public RangeTable PrizeMoneyTable { get; private set; }
        public JockeyTable JockeyTable { get; private set; }
        public TrackDistanceBonus TrackDistanceBonus { get; private set; }

        

        public LookupTableCollection()
        {
            CpmTable = new CPMTable();
            TrackTable = new TrackTable();

            BeatenDistanceTable = new DistanceLSTable();
            AllocatedWeightTable = new DistanceLSTable();
            DistanceChangeTable = new DistanceLSTable();
            DaysSinceStartTable = new DistanceLSTable();

            BarrierTable = new BarrierTable();

            PlaceStrikeRateTable = new RangeTable();
            PrizeMoneyTable = new RangeTable();

            JockeyTable = new JockeyTable();

            TrackDistanceBonus = new TrackDistanceBonus();
        }

        /// <summary>
        /// Tables are loaded in the order shown. An exception from any Load propagates to the
        /// caller, leaving the earlier tables loaded and the later ones empty. The DistanceLSTable
        /// and RangeTable instances take their file setting as an argument, while the other tables
        /// read their setting inside Load.
        /// </summary>
        public void Load()
        {
            var settings = RatingsIV.Properties.Settings.Default;

            CpmTable.Load();
            TrackTable.Load();

            BeatenDistanceTable.Load(settings.BeatenDistanceDB);
            AllocatedWeightTable.Load(settings.AllocatedWeightDB);
            DistanceChangeTable.Load(settings.DistanceChangeDB);
            DaysSinceStartTable.Load(settings.DaysSinceStartDB);

            BarrierTable.Load();

            PlaceStrikeRateTable.Load(settings.PlaceStrikeRateDB);
            PrizeMoneyTable.Load(settings.PrizeMoneyDB);

            JockeyTable.Load();

            TrackDistanceBonus.Load();
        }
    }
}
