using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Office.Interop.Word;
using Com.EltaNex.Tools.Word;

namespace Com.EltaNex.Tools
{
    public partial class MSOfficeDocumentListener
    {
        /// <summary>
        /// Starts Word for the document. Open() loads it there, unless shouldOpenDocument is false,
        /// in which case Open() only shows Word.
        /// </summary>
        public MSOfficeDocumentListener(string documentPath, bool shouldOpenDocument)
        {
            if (documentPath == null)
                throw new ArgumentNullException("documentPath", NULL_FILE_PATH);
            if (!File.Exists(documentPath))
                throw new FileNotFoundException(String.Format(FILE_NOT_EXISTS, documentPath), documentPath);

            _documentPath = Path.GetFullPath(documentPath);
            _shouldOpenDocument = shouldOpenDocument;
            ApplicationClass wordApp = (ApplicationClass)WordHelper.CreateWorldApplication();
            wh = WordHelper.CreateWorldHelper(wordApp);
            if (!Init(wordApp))
                throw new ApplicationException("word_is_busy");
        }

        /// <summary>
        /// Hooks Word's events and takes its active document when one is open (as after a merge).
        /// False when Word rejects the call because it is busy; nothing is hooked then.
        /// </summary>
        bool Init(ApplicationClass wordApp)
        {
            try
            {
                Document document = wordApp.Documents.Count > 0 ? wordApp.ActiveDocument : null;
                _application = wordApp;
                _application.ApplicationEvents2_Event_Quit += _application_ApplicationEvents2_Event_Quit;
                _application.ApplicationEvents2_Event_DocumentChange += _application_ApplicationEvents2_Event_DocumentChange;
                _application.ApplicationEvents2_Event_DocumentBeforeSave += _application_ApplicationEvents2_Event_DocumentBeforeSave;
                if (document != null)
                    Attach(document);
                return true;
            }
            catch (COMException)
            {
                Thread.Sleep(500);
                return false;
            }
        }

        void Attach(Document document)
        {
            _document = document;
            _documentPath = document.FullName;
            ((DocumentEvents_Event)document).Close += DocListener_Close;
            _alreadyOpen = true;
        }

        /// <summary>
        /// Loads the document in Word unless it is already there, and shows Word.
        /// </summary>
        public void Open()
        {
            if (!_alreadyOpen && _shouldOpenDocument)
            {
                object fileName = _documentPath;
                Attach((Document)wh.Open(_application, ref fileName,
                    ref objMissing, ref objMissing, ref objMissing, ref objMissing, ref objMissing,
                    ref objMissing, ref objMissing, ref objMissing, ref objMissing, ref objMissing,
                    ref objMissing, ref objMissing, ref objMissing, ref objMissing, ref objMissing));
            }
            _application.Visible = true;
        }
    }
}
