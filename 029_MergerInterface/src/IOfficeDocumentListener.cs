/*
 * Declares delegates for document-close and application-quit events, and a disposable listener
 * interface that raises them and offers Open and Close.
 */
using System;

namespace MergerInterface
{
    public delegate void ApplicationQuitEventHandler(object sender, System.EventArgs arg);

    public delegate void DocumentCloseEventHandler(object sender, DocumentCloseEventArg arg);

    public interface IOfficeDocumentListener : IDisposable
    {
        event DocumentCloseEventHandler DocumentClose;

        event ApplicationQuitEventHandler ApplicationQuit;

        void Open();
        void Close();
    }
}
