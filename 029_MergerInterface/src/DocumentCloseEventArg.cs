/*
 * Event data for a document close, recording whether the document was saved before it closed.
 */
namespace MergerInterface
{
    public class DocumentCloseEventArg : System.EventArgs
    {
        private readonly bool savedBeforClose;
        public bool SavedBeforClose {
            get { return savedBeforClose; }
        }
        public DocumentCloseEventArg(bool saved)
        {
            savedBeforClose = saved;
        }
    }
}
