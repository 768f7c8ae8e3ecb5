/*
 * Describes a field that can be used in a search request: its name string, the kind of field, the
 * search types allowed on it, a count for each search type and the .NET type of its value.
 * Instances come only from the static Create factory, which picks a fixed description for each
 * supported SearchFieldEnum value and returns null for any other value. All fields are readonly
 * after construction, though the array getters return the instance's own arrays rather than
 * copies.
 */
using System;

namespace SEInterfaces.SearchEngine
{
    [Serializable()]
    public class SearchField
    {
        #region Fields

        /// <summary>
        /// Parallel to typeOfSearch: maxValues[i] belongs to typeOfSearch[i]. Create keeps both
        /// arrays the same length in every case.
        /// </summary>
        private readonly int[] maxValues;
        private readonly string name;
        private readonly SearchFieldEnum type;
        private readonly SearchType[] typeOfSearch;
        private readonly Type dataType;
        #endregion
        public Type DataType
        {
            get
            {
                return dataType;
            }
        }

        /// <summary>
        /// Private, so Create is the only way to build an instance.
        /// </summary>
        private SearchField(string name, SearchFieldEnum type, SearchType[] typeSearch, int[] maxValues, Type dataType)
        {
            this.name = name;
            this.dataType = dataType;
            this.type = type;
            typeOfSearch = typeSearch;
            this.maxValues = maxValues;
        }

        #region Properties

        public SearchType[] TypeOfSearch
        {
            get { return typeOfSearch; }
        }

        public string Name
        {
            get { return name; }
        }

        public SearchFieldEnum Type
        {
            get { return type; }
        }

        public int[] MaxValues
        {
            get { return maxValues; }
        }

        #endregion

        /// <summary>
        /// Creates a new SearchFild used to create a search request.
        /// </summary>
        /// <param name="fieldType">Type of field.</param>
        public static SearchField Create(SearchFieldEnum fieldType)
        {
            
            // Stays null when fieldType matches no case, so callers must check the result.
            SearchField temp = null;
            switch (fieldType)
            {
                case SearchFieldEnum.Comment:
                    temp = new SearchField(
                        "Column.Comment",
                        fieldType,
                        new[] { SearchType.Contains, SearchType.WildCard },
                        new[] { 1, 1 }, typeof(string));
                    break;

                // The counts pair DateInterval with 2 and Since with 1, and the value type is
                // DateTime.
                case SearchFieldEnum.CreationDate:
                    temp = new SearchField(
                        "Column.CreationDate",
                        fieldType,
                        new[] { SearchType.DateInterval, SearchType.Since },
                        new[] { 2, 1 }, typeof(DateTime));
                    break;


                // The only field whose value type is Guid; it allows just an Exact search with a
                // count of 1.
                case SearchFieldEnum.GroupdId:
                    temp = new SearchField(
                        "groups_node",
                        fieldType,
                        new[] { SearchType.Exact },
                        new[] { 1 },typeof(Guid));
                    break;


                case SearchFieldEnum.Author:
                    temp = new SearchField(
                        "Label.Creator",
                        fieldType,
                        new[] { SearchType.Exact },
                        new[] { 1 }, typeof(string));
                    break;


                case SearchFieldEnum.Content:
                    temp = new SearchField(
                        "Lbl.FileContent",
                        fieldType,
                        new[] { SearchType.Contains, default(SearchType) },
                        new[] { 1,1 }, typeof(string));
                    break;


                case SearchFieldEnum.DocumentName:
                    temp = new SearchField(
                        "Label.DocumentName",
                        fieldType,
                        new[] { SearchType.WildCard, SearchType.Exact  },
                        new[] { 1, 1 }, typeof(string));
                    break;


                // Version values are typed as int and allow only an Exact search.
                case SearchFieldEnum.Version:
                    temp = new SearchField(
                        "Column.Version",
                        fieldType,
                        new[] { SearchType.Exact },
                        new[] { 1 }, typeof(int));
                    break;


            }
            return temp;
        }
    }
}
