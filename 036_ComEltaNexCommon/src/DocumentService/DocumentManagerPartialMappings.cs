namespace Com.EltaNex.Common.DocumentService
{
    /// <summary>
    /// method_id of DocumentManager's replicated methods in mapping.xml (mapping.dll); keep both equal.
    /// </summary>
    public static class DocumentManagerPartialMappings
    {
        public static class SaveDocumentPartialMapping
        {
            public const int MethodIndex_SaveDocument = 1;
        }
    }
}
