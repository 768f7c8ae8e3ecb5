/*
 * Declares a query contract. The AddCriteria overloads add date, text, padded-number or range
 * criteria on a SearchFieldEnum field. Clause sets the logical link to the next criterion, and
 * RawQuery exposes the underlying query object.
 */
using System;

namespace DrareNor.Search.BelveDor
{
    public interface ISESearchQuery
    {
        void AddCriteria(SearchFieldEnum fieldName, DateTime limit, int comparaison);
        void AddCriteria(SearchFieldEnum fieldName, string value, SearchType typeOfSearch);
        void AddCriteria(SearchFieldEnum fieldName, int value, int pad);
        void AddCriteria(SearchFieldEnum fieldName, DateTime begin, DateTime end, bool include);
        void AddCriteria(SearchFieldEnum fieldName, int begin, int end, int pad, bool include);
        string Clause { get; set; }
        int CriteriaCount { get; }
        object RawQuery { get; }
    }
}
