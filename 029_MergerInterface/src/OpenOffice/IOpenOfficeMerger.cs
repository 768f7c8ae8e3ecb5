/*
 * Merge contract: an original document and an array of copies in, a document listener out.
 */
namespace MergerInterface.OpenOffice
{
    public interface IOpenOfficeMerger
    {
        IOfficeDocumentListener Merge(string strOrgDoc, string[] arrCopies);
    }
}
