using System;

namespace SEInterfaces.SearchEngine
{
    /// <summary>
    /// Search fields; the values appear as written, including GroupdId.
    /// </summary>
    public enum SearchFieldEnum
    {
        Id,
        Content,
        DocumentName,
        Version,
        DocumentId,
        ReleaseId,
        GroupdId,
        Author,
        CreationDate,
        ObjectType,
        Comment
    }

    /// <summary>
    /// Match modes for string criteria.
    /// </summary>
    public enum SearchType
    {
        SoundLike,
        DateInterval,
        WildCard,
        Contains,
        Exact,
        Since
    }

    /// <summary>
    /// Clause values; ISESearchQuery.Clause itself is typed as a string.
    /// </summary>
    public enum SearchClause
    {
        AND, OR
    }

    /// <summary>
    /// Builds a search query from criteria combined by Clause.
    /// </summary>
    public interface ISESearchQuery
    {
        /// <summary>
        /// the clause concatenating the various criterias of the query
        /// </summary>
        string Clause { get; set; }

        /// <summary>
        /// gets the number of criterias
        /// </summary>
        int CriteriaCount { get; }

        /// <summary>
        /// Adds a criteria to the query
        /// </summary>
        /// <param name="fieldName">the name of the field to search</param>
        /// <param name="limit">a date between which the document is edited</param>
        /// <param name="comparaison"></param>
        void AddCriteria(SearchFieldEnum fieldName, DateTime limit, int comparaison);

        /// <summary>
        /// Adds a criteria to the query
        /// </summary>
        /// <param name="fieldName">the name of the field ("content", "author", ...)</param>
        /// <param name="value">the value (example : "word1+word2" makes a "contains" request)</param>
        void AddCriteria(SearchFieldEnum fieldName, string value, SearchType typeOfSearch);

        /// <summary>
        /// Adds a criteria to the query
        /// </summary>
        /// <param name="fieldName">the name of the field ("author", ...)</param>
        /// <param name="value">the value</param>
        /// <param name="pad">fills with zeros "string_value" to a string of "pad" characters</param>
        void AddCriteria(SearchFieldEnum fieldName, int value, int pad);

        /// <summary>
        /// Adds a criteria to the query
        /// </summary>
        /// <param name="fieldName">the name of the field ("author", ...)</param>
        /// <param name="begin">a minimum date</param>
        /// <param name="end">a maximum date</param>
        /// <param name="include">true if the results can include the extremes</param>
        void AddCriteria(SearchFieldEnum fieldName, DateTime begin, DateTime end, bool include);

        /// <summary>
        /// Adds a criteria to the query
        /// </summary>
        /// <param name="fieldName">the name of the field ("author", ...)</param>
        /// <param name="begin">a minimum date</param>
        /// <param name="end">a maximum date</param>
        /// <param name="pad">fills with zeros "string_value" to a string of "pad" characters</param>
        /// <param name="include">true if the results can include the extremes</param>
        void AddCriteria(SearchFieldEnum fieldName, int begin, int end, int pad, bool include);

        /// <summary>
        /// The built query as an untyped object, to be cast by whoever runs it.
        /// </summary>
        object RawQuery { get; }
    }
}
