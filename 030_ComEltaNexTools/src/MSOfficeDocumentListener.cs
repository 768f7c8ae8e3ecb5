/*
 * Wraps a Word application and one of its documents, and passes Word's close and quit
 * notifications on to subscribers of DocumentClose and ApplicationQuit. The Word event handlers
 * share state. DocListener_Close sets closing and captures the document path. The before-save
 * handler sets saved when the saved document is the tracked one. The next document-change event
 * then raises DocumentClose with that saved flag and clears closing. Dispose closes the document
 * and then quits Word, ignoring each step's errors, and does this at most once under a lock,
 * whether it is called directly, through Close or from the finalizer.
 */
using System;
using MergerInterface;
using Microsoft.Office.Interop.Word;
using Com.EltaNex.Tools.Word;
using Com.EltaNex.Common.ToolBox;
namespace Com.EltaNex.Tools
{
    public partial class MSOfficeDocumentListener : IOfficeDocumentListener, IDisposable
    {
        private static readonly String NULL_FILE_PATH = "The path to the path must no be null";
        private static readonly String FILE_NOT_EXISTS = "The file {0} does not exist";
        
        private ApplicationClass _application;
        private Document _document;

        /// <summary>
        /// Backing delegate for DocumentClose; the explicit accessors below only forward
        /// subscriptions to it.
        /// </summary>
        private event DocumentCloseEventHandler _DocumentClose;
        public event DocumentCloseEventHandler DocumentClose
        {
            add
            {
                _DocumentClose += value;
            }
            remove
            {
                _DocumentClose -= value;
            }
        }
        /// <summary>
        /// Raises DocumentClose only when someone has subscribed; the argument tells whether a save
        /// of the tracked document was seen before the close.
        /// </summary>
        protected void RaiseDocumentCloseEvent(bool changedBeforeClose)
        {
            if(_DocumentClose != null)
                _DocumentClose(this, new DocumentCloseEventArg(changedBeforeClose));

        }


        private event ApplicationQuitEventHandler _Quiting;
        public event ApplicationQuitEventHandler ApplicationQuit
        {
            add
            {
                _Quiting += value;
            }
            remove
            {
                _Quiting -= value;
            }
        }
        protected void RaiseApplicationQuitEvent()
        {
            _Quiting?.Invoke(this, EventArgs.Empty);
        }

        static Object objMissing = System.Reflection.Missing.Value;
      

        /// <summary>
        /// True when the Word.Application ProgID resolves to a type, meaning Word is registered for
        /// COM automation on this machine.
        /// </summary>
        public static bool IsWordInstalled
        {
            get
            {
                return (Windows.FileAssociationHelper.GetTypeFromProgID("Word.Application") != null);
            }
        }

        bool disposed = false;
        readonly WordHelper wh = null;

        bool _shouldOpenDocument = true;
        bool _alreadyOpen = false;


        internal MSOfficeDocumentListener( ApplicationClass wordApp)
        {
            // Init is tried up to five times and the loop stops at the first success. On a
            // first-try success counter ends at 4, and on a fifth-try success it ends at 0. Five
            // failures make the final counter-- test fail and leave -1, which is the only case
            // that throws.
            int counter = 5;

            while (counter-- > 0 && !Init(wordApp)) ;

            if (counter < 0)
                throw new ApplicationException("word_is_busy");
        }
       
        /// <summary>
        /// Forwards Word's application Quit notification to ApplicationQuit subscribers.
        /// </summary>
        void _application_ApplicationEvents2_Event_Quit()
        {
		        RaiseApplicationQuitEvent();
        }



        public MSOfficeDocumentListener(string documentPath)
            : this (documentPath, true)
        {   }


        static void MSOfficeDocumentListener_New()
        {
        }

        bool closing = false;
        string _documentPath;

        void DocListener_Close()
        {
            // Marks that a close is in progress; DocumentClose is raised later, on the following
            // document-change event. The full path is read now, while the document object can
            // still be queried.
            closing = true;
            if (_document != null)
                _documentPath = _document.FullName;
        }

        private void _application_ApplicationEvents2_Event_DocumentChange()
        {
            // Only a change that follows DocListener_Close counts as the close; clearing closing
            // keeps later document changes from raising DocumentClose again.
            if (closing)
            {
                RaiseDocumentCloseEvent(saved);
                closing = false;
            }
        }

        bool saved = false;
        
        /// <summary>
        /// this method is absolutely, definetley needed, if we want to test,
        /// wether the document was saved or not. Don't remove it!!!
        /// </summary>
        private void _application_ApplicationEvents2_Event_DocumentBeforeSave(Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            try
            { 
                // Marking the Normal template as saved keeps Word from treating it as modified; a
                // failure here is only traced, so the save itself goes on.
                Doc.Application.NormalTemplate.Saved = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("BeforeSave Error: {0}", ex));
            }

            //debug section
            try
            {
                // Documents are matched by FullName, so a save of another document open in the
                // same Word instance leaves saved unchanged and is only written to debug output.
                if (Doc != null && _document != null && Doc.FullName == _document.FullName)
                    saved = true;
                else
                {
                    try
                    {
                        System.Diagnostics.Debug.WriteLine(String.Format(" ??> BeforeSave: Doc:{0} / this: {1}",
                            Doc == null ? "null" : Doc.FullName,
                            _document == null ? "null" : _document.FullName
                            ));
                    }
                    catch { }
                }
                    
            }
            catch (Exception ex)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine(String.Format("BeforeSave Error: {0}", ex));
                }
                catch { }
            }
           
        }


        ~MSOfficeDocumentListener()
        {
            Dispose(false);
        }

        
        void Dispose(bool disposing)
        {
            // Locking on the instance keeps an explicit Dispose and the finalizer from running the
            // close-and-quit steps at the same time. The disposed flag is set even when those
            // steps fail, so they are never attempted twice.
            lock (this)
            {
                if (disposing)
                {
                    //No Destructor calls
                }
                if (!disposed)
                {
                    //Closing Document
                    try
                    {
                        // The document is closed before Word is quit; errors from either step are
                        // swallowed so the quit is still attempted and neither step throws out of
                        // Dispose.
                        if (this._document != null)
                        {
                            if (wh != null)
                                wh.Close(_document,
                                    ref objMissing, ref objMissing, ref objMissing);
                            else
                                ((_Document)_document).Close(ref objMissing, ref objMissing, ref objMissing);
                        }
                    }
                    catch 
                    {}
                    //Closing Aplication
                    try
                    {
                        if (_application != null)
                        {
                            if (wh != null)
                                wh.Quit(_application, ref objMissing, ref objMissing, ref objMissing);
                            else
                                ((_Application)_application).Quit(ref objMissing, ref objMissing, ref objMissing);
                        
                        }
                    }
                    catch 
                    {}

                }
                disposed = true;
            }
        }
        public void Close()
        {
            Dispose();
        }
        public void Dispose()
        {
            // Finalization is suppressed first, so the finalizer will not call Dispose(false)
            // again for this instance.
            GC.SuppressFinalize(this);
            Dispose(true);
        }
    }
}
