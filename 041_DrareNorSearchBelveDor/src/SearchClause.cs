namespace DrareNor.Search.BelveDor
{
    // Summary:
    // Used in search queries, define the logical clause between two criterias
    public enum SearchClause
    {
        // Summary:
        // Logical AND
        AND = 0,
        /// <summary>
        /// There is no NOT member, although the Clause string property accepts "NOT".
        /// </summary>
        OR=1
    }
}
