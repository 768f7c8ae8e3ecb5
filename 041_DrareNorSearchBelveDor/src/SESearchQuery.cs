using DrareNor.Search.Index;
using System;

namespace DrareNor.Search.BelveDor
{
    // Summary:
    // Basic search query management class
    //
    // Comments:
    // Instances DrareNor.Search.BelveDor.SESearchQuery search queries created by different
    // query providers. They represent queries to the index
    //
    [Serializable]
    public class SESearchQuery : ISESearchQuery
    {
        // Fields
        private readonly ISearchQuery m_query;

        // Methods
        // Summary:
        // Constructs a search query with a raw query
        public SESearchQuery(ISearchQuery query)
        {
            // Checked here so that every later member can use m_query without a null test.
            if (query == null)
            {
                throw new ArgumentNullException("query", "the parameter 'query' is null");
            }
            this.m_query = query;
        }

        // Summary:
        // Adds a criteria with a date
        //
        // Parameters:
        // fieldName:
        // The searchField of the criteria
        //
        // limit:
        // the Date for the criteria
        //
        // comparaison:
        // The direction of the criteria (before, equal or after)
        public void AddCriteria(SearchFieldEnum fieldName, DateTime limit, int comparaison)
        {
            // Only the sign counts. Any negative value means Before, zero means Equals and any
            // positive value means After. A CompareTo result can be passed as is, so -5 gives
            // Before.
            QueryComparaison queryComparaison;
            if (comparaison < 0)
            {
                queryComparaison = QueryComparaison.Before;
            }
            else if (comparaison == 0)
            {
                queryComparaison = QueryComparaison.Equals;
            }
            else
            {
                queryComparaison = QueryComparaison.After;
            }
            string name = FieldNameHelper.GetFieldName(fieldName);
            this.m_query.AddCriteria(name, limit, queryComparaison);
        }

        // Summary:
        // Adds a multi date criteria
        //
        // Parameters:
        // fieldName:
        // The name of the field the query
        //
        // begin:
        // The begin date
        //
        // end:
        // The end date
        //
        // include:
        // If the end or the begin date is included in the search
        public void AddCriteria(SearchFieldEnum fieldName, DateTime begin, DateTime end, bool include)
        {
            string name = FieldNameHelper.GetFieldName(fieldName);
            this.m_query.AddCriteria(name, begin, end, include);
        }

        //  Summary:
        // Adds a criteria with a string and a type
        //
        // Parameters:
        // fieldName:
        // The searchField of the criteria
        //
        // value:
        // The value of the criteria
        //
        // typeOfSearch:
        // The range of the criteria
        //
        // Exceptions:
        // System.ArgumentException:
        // The SearchType is not available for this criteria. Accepted are Contains, Exact, WildCard, SoundLike
        public void AddCriteria(SearchFieldEnum fieldName, string value, SearchType typeOfSearch)
        {
            // Only these four kinds are accepted. DateInterval and Since reach the exception below
            // and must go through the date overloads instead.
            switch (typeOfSearch)
            {
                case SearchType.Contains:
                    {
                        string name = FieldNameHelper.GetFieldName(fieldName);
                        this.m_query.AddCriteria(name, value, CriteriaType.Contains);
                        return;
                    }
                case SearchType.Exact:
                    {
                        string name = FieldNameHelper.GetFieldName(fieldName);
                        this.m_query.AddCriteria(name, value, CriteriaType.Exact);
                        return;
                    }
                case SearchType.SoundLike:
                    {
                        string name = FieldNameHelper.GetFieldName(fieldName);
                        this.m_query.AddCriteria(name, value, CriteriaType.SoundLike);
                        return;
                    }
                case SearchType.WildCard:
                    {
                        string name = FieldNameHelper.GetFieldName(fieldName);
                        this.m_query.AddCriteria(name, value, CriteriaType.WildCard);
                        return;
                    }
            }
            throw new ArgumentException("The type of search " + typeOfSearch + " is not supported for this criteria", "typeOfSearch");
        }

        //  Summary:
        // Adds a criteria with an integer value
        //
        // Parameters:
        // fieldName:
        // The searchField of the criteria
        //
        // value:
        // The value of the criteria
        //
        // pad:
        // Equal to the number a zeros which padd the value
        public void AddCriteria(SearchFieldEnum fieldName, int value, int pad)
        {
            // "D" with a precision pads with leading zeros to at least pad digits. For example,
            // value 42 with pad 5 gives "00042", and -42 gives "-99957" (Indexable.PadNumber, as
            // the index stores a number). Longer values are not cut, and pad 0 adds no zeros. The
            // result is matched as Exact, so the stored value must have the same width.
            string str = Indexable.PadNumber(value, pad);
            this.AddCriteria(fieldName, str, SearchType.Exact);
        }

        //  Summary:
        // Adds a multi number criteria
        //
        // Parameters:
        // fieldName:
        // The name of the field the query
        //
        // begin:
        // The begin number
        //
        // end:
        // The end number
        //
        // pad:
        // The number we must pad the int with
        //
        // include:
        // If the end or the begin date is included in the search
        public void AddCriteria(SearchFieldEnum fieldName, int begin, int end, int pad, bool include)
        {
            string name = FieldNameHelper.GetFieldName(fieldName);
            // Unlike the single-value overload, padding is left to the raw query here rather than
            // done in this class.
            this.m_query.AddCriteria(name, begin, end, pad, include);
        }

        // Summary:
        // Gets the raw query contained in the instance.
        public object RawQuery
        {
            // Exposes the wrapped query itself. Changes made through it show up in this instance's
            // criteria, clause and text.
            get
            {
                return this.m_query;
            }
        }

        // Summary:
        // The clause will put an end to the first condition and put the operator
        // for the next condition
        public string Clause
        {
            get
            {
                // Any clause value other than And or Not is reported as "OR".
                if (this.m_query.Clause == QueryClause.And)
                {
                    return "AND";
                }
                if (this.m_query.Clause == QueryClause.Not)
                {
                    return "NOT";
                }
                return "OR";
            }
            set
            {
                // Text other than "OR" or "NOT", compared without regard to case, falls back to
                // And, including unknown words. A null value throws when Equals is called on it.
                QueryClause clause = QueryClause.And;
                if (value.Equals("OR", StringComparison.InvariantCultureIgnoreCase))
                {
                    clause = QueryClause.Or;
                }
                else if (value.Equals("NOT", StringComparison.InvariantCultureIgnoreCase))
                {
                    clause = QueryClause.Not;
                }
                this.m_query.Clause = clause;
            }
        }

        // Summary:
        // Reterives the criteria count
        public int CriteriaCount
        {
            get
            {
                return this.m_query.CriteriaCount;
            }
        }

        // Methods
        // Summary:
        // Reterives a string representation of the SESearchQuery
        public override string ToString()
        {
            return this.m_query.ToString();
        }
    }
}
