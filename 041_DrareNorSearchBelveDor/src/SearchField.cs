/*
 * Describes one searchable field: a name string, its SearchFieldEnum member, the SearchType values
 * it accepts with a count for each, and the .NET type of its values. The constructor is private,
 * so instances come only from Create. Create builds a fixed description for each handled enum
 * value and returns null for the others. The Name strings here, such as "Column.Comment", differ
 * from the index names FieldNameHelper returns, such as "comment".
 */
using System;

namespace DrareNor.Search.BelveDor
{
    [Serializable]
    public class SearchField
    {
        private readonly Type dataType;
        /// <summary>
        /// Holds one entry per typeOfSearch entry, in the same order. Every Create case builds both
        /// arrays with equal length.
        /// </summary>
        private readonly int[] maxValues;
        private readonly string name;
        /// <summary>
        /// Holds the enum member passed to Create. An alias such as Group_Id is stored as the same
        /// number as GroupdId.
        /// </summary>
        private readonly SearchFieldEnum type;
        /// <summary>
        /// Lists the search kinds allowed for this field. A SearchType that is missing here is one
        /// this description does not offer.
        /// </summary>
        private readonly SearchType[] typeOfSearch;

        /// <summary>
        /// Stores the arrays as given, without copying them. The Create cases always pass newly
        /// built arrays, so no two instances share one.
        /// </summary>
        private SearchField(string name, SearchFieldEnum type, SearchType[] typeSearch, int[] maxValues, Type dataType)
        {
            this.name = name;
            this.dataType = dataType;
            this.type = type;
            this.typeOfSearch = typeSearch;
            this.maxValues = maxValues;
        }

        // Properties
        public Type DataType
        {
            get
            {
                return this.dataType;
            }
        }

        public SearchType[] TypeOfSearch
        {
            get
            {
                return this.typeOfSearch;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public SearchFieldEnum Type
        {
            get
            {
                return this.type;
            }
        }

        public int[] MaxValues
        {
            get
            {
                return this.maxValues;
            }
        }

        // Methods
        public static SearchField Create(SearchFieldEnum fieldType)
        {
            // Stays null unless a case below assigns it. This lets unhandled enum values fall
            // through to the final return.
            SearchField field = null;
            switch (fieldType)
            {
                case SearchFieldEnum.Comment:
                    {
                        string name = "Column.Comment";
                        SearchFieldEnum comment = SearchFieldEnum.Comment;
                        SearchType[] typeSearch = new SearchType[] { SearchType.Contains, SearchType.WildCard };
                        int[] maxValues = new int[] { 1, 1 };
                        field = new SearchField(name, comment, typeSearch, maxValues, typeof(string));
                        return field;
                    }
                case SearchFieldEnum.CreationDate:
                    {
                        string name = "Column.CreationDate";
                        SearchFieldEnum creationDate = SearchFieldEnum.CreationDate;
                        // Dates are the only field with two search kinds of different widths.
                        SearchType[] typeSearch = new SearchType[] { SearchType.DateInterval, SearchType.Since };
                        // DateInterval pairs with 2 and Since with 1. In every other case, each
                        // search kind pairs with 1.
                        int[] maxValues = new int[] { 2, 1 };
                        field = new SearchField(name, creationDate, typeSearch, maxValues, typeof(DateTime));
                        return field;
                    }
                case SearchFieldEnum.GroupdId:
                    {
                        string name = "groups_node";
                        SearchFieldEnum groupdId = SearchFieldEnum.GroupdId;
                        SearchType[] typeSearch = new SearchType[] { SearchType.Exact };
                        int[] maxValues = new int[] { 1 };
                        // The value type is Guid even though the only search kind is Exact on
                        // text. Callers therefore convert the Guid to a string before adding the
                        // criterion.
                        field = new SearchField(name, groupdId, typeSearch, maxValues, typeof(Guid));
                        return field;
                    }
                case SearchFieldEnum.Author:
                    {
                        string name = "Label.Creator";
                        SearchFieldEnum author = SearchFieldEnum.Author;
                        SearchType[] typeSearch = new SearchType[] { SearchType.Exact };
                        int[] maxValues = new int[] { 1 };
                        field = new SearchField(name, author, typeSearch, maxValues, typeof(string));
                        return field;
                    }
                case SearchFieldEnum.Content:
                    {
                        string name = "Lbl.FileContent";
                        SearchFieldEnum content = SearchFieldEnum.Content;
                        SearchType[] typeSearch = new SearchType[] { SearchType.Contains, SearchType.SoundLike };
                        int[] maxValues = new int[] { 1, 1 };
                        field = new SearchField(name, content, typeSearch, maxValues, typeof(string));
                        return field;
                    }
                case SearchFieldEnum.DocumentName:
                    {
                        string name = "Label.DocumentName";
                        SearchFieldEnum documentName = SearchFieldEnum.DocumentName;
                        SearchType[] typeSearch = new SearchType[] { SearchType.WildCard, SearchType.Exact };
                        int[] maxValues = new int[] { 1, 1 };
                        field = new SearchField(name, documentName, typeSearch, maxValues, typeof(string));
                        return field;
                    }
                case SearchFieldEnum.Version:
                    {
                        string name = "Column.Version";
                        SearchFieldEnum version = SearchFieldEnum.Version;
                        SearchType[] typeSearch = new SearchType[] { SearchType.Exact };
                        int[] maxValues = new int[] { 1 };
                        // Version values are int. SESearchQuery turns an int into a zero-padded
                        // string and matches it as Exact, which agrees with Exact being the only
                        // kind allowed here.
                        field = new SearchField(name, version, typeSearch, maxValues, typeof(int));
                        return field;
                    }
            }
            // Reached for Id, DocumentId, ReleaseId, ObjectType and their aliases, and for any
            // cast number with no case. In all these cases it returns null, so callers must check
            // the result before reading properties.
            return field;
        }
    }
}
