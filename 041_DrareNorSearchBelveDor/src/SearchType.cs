namespace DrareNor.Search.BelveDor
{
    // Summary:
    // Indicates a type of search
    public enum SearchType
    {
        /// <summary>
        /// SearchField serializes arrays of these values, so changing a number remaps the search
        /// kinds in stored data.
        /// </summary>
        SoundLike = 0,
        DateInterval = 1,
        WildCard = 2,
        Contains = 3,
        Exact = 4,
        Since = 5
    }
}
