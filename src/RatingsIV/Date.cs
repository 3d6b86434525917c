/*
 * Two-value choice between today and tomorrow.
 */
namespace RatingsIV
{
    public enum Date
    {
        Today,
        Tomorrow
    }
}
