// Stand-in for Microsoft.Office.Interop.Word: a plain in-process "Word" host, not Word itself.
// Only the members the product calls. A document is the text of its file, one paragraph a line;
// Merge combines the lines of the given copy into the document; Close/Quit raise Word's events
// (BeforeSave, document Close, DocumentChange, Quit) in Word's order. RunningInstances stands for
// the user's view of the running Word windows (host side: tests close documents through it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdMergeTarget { wdMergeTargetCurrent = 1 }

    public enum WdUseFormattingFrom { wdFormattingFromSelected = 1 }

    public delegate void ApplicationEvents2_QuitEventHandler();
    public delegate void ApplicationEvents2_DocumentChangeEventHandler();
    public delegate void ApplicationEvents2_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void DocumentEvents_CloseEventHandler();

    public interface _Application
    {
        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public interface Application : _Application
    {
        string Version { get; }
        bool Visible { get; set; }
        Documents Documents { get; }
        Document ActiveDocument { get; }
        Template NormalTemplate { get; }
    }

    public interface _Document
    {
        string Name { get; }
        string FullName { get; }
        Application Application { get; }
        void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended,
            ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData,
            ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks,
            ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks);
        void SaveAs2000(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended,
            ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData,
            ref object SaveAsAOCELetter);
        void Merge(string FileName, ref object MergeTarget, ref object DetectFormatChanges,
            ref object UseFormattingFrom, ref object AddToRecentFiles);
        void Compare2000(string Name);
        void Merge2000(string FileName);
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public interface DocumentEvents_Event
    {
        event DocumentEvents_CloseEventHandler Close;
    }

    public interface Document : _Document, DocumentEvents_Event
    {
    }

    public class Template
    {
        public bool Saved { get; set; }
    }

    public class ApplicationClass : Application
    {
        public static readonly List<ApplicationClass> RunningInstances = new List<ApplicationClass>();

        readonly Documents documents;
        readonly Template normalTemplate = new Template();
        bool quit;

        public event ApplicationEvents2_QuitEventHandler ApplicationEvents2_Event_Quit;
        public event ApplicationEvents2_DocumentChangeEventHandler ApplicationEvents2_Event_DocumentChange;
        public event ApplicationEvents2_DocumentBeforeSaveEventHandler ApplicationEvents2_Event_DocumentBeforeSave;

        public ApplicationClass()
        {
            documents = new Documents(this);
            lock (RunningInstances)
                RunningInstances.Add(this);
        }

        /// <summary>
        /// This value is fixed here, whereas Word reports the version that is installed.
        /// </summary>
        public string Version { get { return "12.0"; } }
        /// <summary>
        /// This is stored only and no window is shown, whereas Word shows or hides its window.
        /// </summary>
        public bool Visible { get; set; }
        public Documents Documents { get { return documents; } }
        public Template NormalTemplate { get { return normalTemplate; } }

        public Document ActiveDocument
        {
            get
            {
                if (documents.Count == 0)
                    throw new COMException("This command is not available because no document is open.");
                return documents.Items[documents.Count - 1];
            }
        }

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (quit)
                throw new COMException("The object invoked has disconnected from its clients.");
            quit = true;
            while (documents.Count > 0)
                ActiveDocument.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
            lock (RunningInstances)
                RunningInstances.Remove(this);
            ApplicationEvents2_Event_Quit?.Invoke();
        }

        internal bool BeforeSave(Document doc)
        {
            bool saveAsUI = false, cancel = false;
            ApplicationEvents2_Event_DocumentBeforeSave?.Invoke(doc, ref saveAsUI, ref cancel);
            return !cancel;
        }

        internal void DocumentChange()
        {
            ApplicationEvents2_Event_DocumentChange?.Invoke();
        }
    }

    public class Documents
    {
        readonly ApplicationClass application;
        internal readonly List<Document> Items = new List<Document>();

        internal Documents(ApplicationClass application)
        {
            this.application = application;
        }

        public int Count { get { return Items.Count; } }

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly,
            ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate,
            ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate,
            ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            // The file is read as plain text lines whatever its format. Word parses the document
            // and honours Format, ReadOnly and the passwords, all of which are ignored here.
            var doc = new DocumentClass(application, Path.GetFullPath((string)FileName));
            Items.Add(doc);
            application.DocumentChange();
            return doc;
        }

        public Document Open2000(ref object FileName, ref object ConfirmConversions, ref object ReadOnly,
            ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate,
            ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate,
            ref object Format, ref object Encoding, ref object Visible)
        {
            object missing = System.Reflection.Missing.Value;
            return Open(ref FileName, ref ConfirmConversions, ref ReadOnly, ref AddToRecentFiles, ref PasswordDocument,
                ref PasswordTemplate, ref Revert, ref WritePasswordDocument, ref WritePasswordTemplate, ref Format,
                ref Encoding, ref Visible, ref missing, ref missing, ref missing, ref missing);
        }

        public Document Open2002(ref object FileName, ref object ConfirmConversions, ref object ReadOnly,
            ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate,
            ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate,
            ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog)
        {
            object missing = System.Reflection.Missing.Value;
            return Open(ref FileName, ref ConfirmConversions, ref ReadOnly, ref AddToRecentFiles, ref PasswordDocument,
                ref PasswordTemplate, ref Revert, ref WritePasswordDocument, ref WritePasswordTemplate, ref Format,
                ref Encoding, ref Visible, ref OpenAndRepair, ref DocumentDirection, ref NoEncodingDialog, ref missing);
        }
    }

    public class DocumentClass : Document
    {
        readonly ApplicationClass application;
        readonly List<string> lines;
        string fullName;
        bool closed;

        public event DocumentEvents_CloseEventHandler Close;

        internal DocumentClass(ApplicationClass application, string fullName)
        {
            this.application = application;
            this.fullName = fullName;
            lines = new List<string>(File.ReadAllLines(fullName));
        }

        public string Name { get { return Path.GetFileName(fullName); } }
        public string FullName { get { return fullName; } }
        public Application Application { get { return application; } }

        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended,
            ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData,
            ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks,
            ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            // FileFormat and the other options are ignored and the lines are written as plain
            // text, where Word writes the format asked for.
            if (FileName is string)
                fullName = Path.GetFullPath((string)FileName);
            if (application.BeforeSave(this))
                File.WriteAllLines(fullName, lines);
        }

        public void SaveAs2000(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended,
            ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData,
            ref object SaveAsAOCELetter)
        {
            object missing = System.Reflection.Missing.Value;
            SaveAs(ref FileName, ref FileFormat, ref LockComments, ref Password, ref AddToRecentFiles, ref WritePassword,
                ref ReadOnlyRecommended, ref EmbedTrueTypeFonts, ref SaveNativePictureFormat, ref SaveFormsData,
                ref SaveAsAOCELetter, ref missing, ref missing, ref missing, ref missing, ref missing);
        }

        /// <summary>Each line of the copy missing here is inserted after the last line both share.</summary>
        public void Merge(string FileName, ref object MergeTarget, ref object DetectFormatChanges,
            ref object UseFormattingFrom, ref object AddToRecentFiles)
        {
            // Word merges the copy's differences in as tracked revisions; here the lines are
            // inserted directly and the target and formatting arguments are ignored.
            int at = 0;
            foreach (string line in File.ReadAllLines(FileName))
            {
                int found = lines.IndexOf(line, at);
                if (found >= 0)
                    at = found + 1;
                else
                    lines.Insert(at++, line);
            }
        }

        public void Compare2000(string Name)
        {
            // This only reads the file; Word marks the differences as revisions.
            File.ReadAllLines(Name);
        }

        public void Merge2000(string FileName)
        {
            object missing = System.Reflection.Missing.Value;
            Merge(FileName, ref missing, ref missing, ref missing, ref missing);
        }

        /// <summary>SaveChanges true (or wdSaveChanges, -1) saves first; anything else closes unsaved.</summary>
        void _Document.Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (closed)
                throw new COMException("The object invoked has disconnected from its clients.");
            closed = true;
            // wdPromptToSaveChanges (-2) closes the document unsaved here, where Word would ask
            // the user.
            if (Equals(SaveChanges, true) || Equals(SaveChanges, -1))
            {
                object missing = System.Reflection.Missing.Value;
                SaveAs(ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing);
            }
            Close?.Invoke();
            application.Documents.Items.Remove(this);
            application.DocumentChange();
        }
    }
}
