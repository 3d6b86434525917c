/*
 * Four ways to export races, named by scope and file layout.
 */
namespace RatingsIV
{
    public enum ExportType
    {
        AllRaces,
        AllRaceAsSingleFile,
        AllRaceAsSingleFileExtending,
        CurrentRace
    }
}
