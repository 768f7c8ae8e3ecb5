/*
 * Maps a SearchFieldEnum value to the lowercase field name the index query uses, and SESearchQuery
 * calls it before passing each criterion on. Alias members share a number with a listed case, so
 * Group_Id returns "group_id".
 */
namespace DrareNor.Search.BelveDor
{
    public static class FieldNameHelper
    {
        public static string GetFieldName(SearchFieldEnum field)
        {
            switch (field)
            {
                case SearchFieldEnum.ObjectType:
                    return "object_type";
                case SearchFieldEnum.Author:
                    return "author";
                case SearchFieldEnum.CreationDate:
                    return "creation_date";
                case SearchFieldEnum.DocumentId:
                    return "document_id";
                case SearchFieldEnum.GroupdId:
                    return "group_id";
                case SearchFieldEnum.ReleaseId:
                    return "release_id";
                case SearchFieldEnum.Version:
                    return "version";
                case SearchFieldEnum.DocumentName:
                    return "name";
                case SearchFieldEnum.Id:
                    return "id";
                case SearchFieldEnum.Comment:
                    return "comment";
                // Content (1) has no case of its own and lands here, as does any cast number
                // without a member. For example, (SearchFieldEnum)42 also returns "content".
                default:
                    return "content";
            }
        }
    }
}
