/*
 * Two values, Idle and FetchingData, describing a scrapper's state.
 */
namespace RatingsIV.Core.Scrappers
{
    public enum ScrapperStateType
    {
        Idle,
        FetchingData
    }
}
