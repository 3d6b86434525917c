namespace RatingsIV
{
    /// <summary>
    /// Track location; the order is the row and column order of the CPM table.
    /// </summary>
    public enum Location
    {
        Country,
        Province,
        Metropolitan
    }
}
