using System;

using DrareNor.Search.Index;
using DrareNor.Search;
using SEInterfaces.SearchEngine;
using DrareNor.Search.BelveDor;

namespace Com.EltaNex.Common.CalneDex.SearchEngine
{
    /// <summary>
    /// The query
    /// </summary>
    internal class SESearchQuery : ISESearchQuery
    {
        readonly ISearchQuery m_query;

        /// <summary>
        /// the constructor
        /// </summary>
        /// <param name="query"> the query</param>
        public SESearchQuery(ISearchQuery query)
        {
            if (query == null)
                throw new ArgumentNullException("query", "the parameter 'query' is null");
            this.m_query = query;

        }

        #region ISESearchQuery

        /// <summary>
        /// Gets or sets the clause: AND, OR or NOT
        /// </summary>
        public string Clause
        {
            // Any clause other than AND or NOT is reported as "OR".
            get { return m_query.Clause == QueryClause.AND ? "AND" : m_query.Clause == QueryClause.NOT ? "NOT" : "OR"; }
            set
            {
                // An unrecognised string sets AND, and comparison ignores case. A null value
                // throws NullReferenceException.
                QueryClause clause = QueryClause.AND;
                if (value.Equals("OR", StringComparison.InvariantCultureIgnoreCase))
                    clause = QueryClause.OR;
                else if (value.Equals("NOT", StringComparison.InvariantCultureIgnoreCase))
                    clause = QueryClause.NOT;
                m_query.Clause = clause;
            }
        }

        public int CriteriaCount { get { return m_query.CriteriaCount; } }

        /// <summary>
        /// AddCriteria
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="limit">the value time</param>
        /// <param name="comparaison"> the compare operation</param>
        public void AddCriteria(SearchFieldEnum fieldName, DateTime limit, int comparaison)
        {
            // Maps the sign of comparaison: negative gives <, zero gives <=, positive gives >. No
            // value maps to >= or to equality.
            QueryComparaison qccomparaison;
            if (comparaison < 0)
                qccomparaison = QueryComparaison.LESSER_THAN;
            else if (comparaison == 0)
                qccomparaison = QueryComparaison.LESSER_THAN_EQUALS;
            else
                qccomparaison = QueryComparaison.GREATAR_THAN;
            this.m_query.AddCriteria(SearchClientFactory.GetFieldName(fieldName), limit, qccomparaison);
        }

        /// <summary>
        /// AddCriteria
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="value">the value to search</param>
        /// <param name="typeOfSearch">the search type</param>
        public void AddCriteria(SearchFieldEnum fieldName, string value, SearchType typeOfSearch)
        {
            switch (typeOfSearch)
            {
                case SearchType.METHOD_STARTED:
                    this.m_query.AddCriteria(SearchClientFactory.GetFieldName(fieldName), value, CriteriaType.START_WITH);
                    break;
                case SearchType.METHOD_EXACT:
                    this.m_query.AddCriteria(SearchClientFactory.GetFieldName(fieldName), value, CriteriaType.EXACT);
                    break;
                case SearchType.METHOD_WILDCARD:
                    this.m_query.AddCriteria(SearchClientFactory.GetFieldName(fieldName), value, CriteriaType.WILDCARD);
                    break;
                case SearchType.METHOD_FILTERED:
                    this.m_query.AddCriteria(SearchClientFactory.GetFieldName(fieldName), value, CriteriaType.FILTERED);
                    break;
                // Only the four listed search types are accepted; any other value throws.
                default: throw new ArgumentException("The type of search " + typeOfSearch + " is not supported for this criteria", "typeOfSearch");
            }
        }

        /// <summary>
        /// AddCriteria
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="value">the value to search</param>
        /// <param name="pad">the length for the integer converted to string</param>
        public void AddCriteria(SearchFieldEnum fieldName, int value, int pad)
        {
            // Zero-pads the number so that string matches line up with indexed padded values, for
            // example 42 with a pad of 5 gives "00042". A negative pad makes ToString throw
            // FormatException.
            this.AddCriteria(fieldName, value.ToString("D" + pad), SearchType.METHOD_EXACT);
        }

        /// <summary>
        /// AddCriteria
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="begin">the begin</param>
        /// <param name="end">the end</param>
        /// <param name="include">
        /// true if Included, false otherwise.
        ///</param>
        public void AddCriteria(SearchFieldEnum fieldName, DateTime begin, DateTime end, bool include)
        {
            this.m_query.AddCriteria(SearchClientFactory.GetFieldName(fieldName), begin, end, include);
        }

        /// <summary>
        /// AddCriteria
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="begin">the begin</param>
        /// <param name="end">the end</param>
        /// <param name="include">
        /// true if Included, false otherwise.
        ///</param>
        public void AddCriteria(SearchFieldEnum fieldName, int begin, int end, int pad, bool include)
        {
            this.m_query.AddCriteria(SearchClientFactory.GetFieldName(fieldName), begin, end, pad, include);
        }


        /// <summary>
        /// Exposes the underlying query object itself for callers that need engine-specific access.
        /// </summary>
        public object RawQuery { get { return m_query; } }

        public override string ToString()
        {
            return m_query.ToString();
        }
        #endregion
    }
}
