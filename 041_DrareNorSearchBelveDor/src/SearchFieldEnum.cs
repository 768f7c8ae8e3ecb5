/*
 * Lists search fields by number. The later members are alias names that share those numbers, so
 * code switching on the first names, such as FieldNameHelper or SearchField.Create, treats an
 * alias like Group_Id exactly as GroupdId.
 */
namespace DrareNor.Search.BelveDor
{
    // Summary:
    // Enumerates the different search fields
    public enum SearchFieldEnum
    {
        Id = 0,
        Content = 1,
        DocumentName = 2,
        Version = 3,
        DocumentId = 4,
        ReleaseId = 5,
        GroupdId = 6,
        Author = 7,
        CreationDate = 8,
        ObjectType = 9,
        Comment = 10,
        // names 036's search client uses
        ID = Id,
        Object_Id = Id,
        Name = DocumentName,
        Document_Id = DocumentId,
        Release_Id = ReleaseId,
        GroupId = GroupdId,
        Group_Id = GroupdId,
        Creation_Date = CreationDate,
        TYPE = ObjectType,
        Object_Type = ObjectType
    }
}
