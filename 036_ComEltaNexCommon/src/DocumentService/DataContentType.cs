namespace Com.EltaNex.Common.DocumentService
{
    /// <summary>
    /// What a received content holds: a document's file, a stream document's flow, or an archive.
    /// </summary>
    public enum DataContentType
    {
        Invalid,
        FileContent,
        FlowContent,
        Archive
    }
}
