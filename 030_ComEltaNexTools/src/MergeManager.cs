/*
 * Decides which office program, Word or OpenOffice Writer, handles a file, and performs merges
 * through it. OfficeDocumentService keeps one registered service per program type, created in its
 * static constructor. Its static factory methods pick a service by asking each one whether it is
 * installed, whether it is the file's default application and whether it recommends the file for
 * merging. Text-file detection combines the built-in .txt and .rtf list with the extensions
 * configured in an IMergeConfigManager. WordDocumentService implements the Word side: it judges
 * support from file associations and extensions, and opens a visible Word instance to merge copies
 * into an original document. It returns the result as an MSOfficeDocumentListener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using MergerInterface;

using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Tools.Word;

namespace Com.EltaNex.Tools
{
    #region abstract class OfficeDocumentService
    public abstract class OfficeDocumentService
    {
        #region static registeredServices
        /// <summary>
        /// Filled once by the static constructor with a Word and a Writer service; the factory
        /// methods scan only this dictionary, so only these two services can be returned.
        /// </summary>
        private static Dictionary<OfficeProgramType, OfficeDocumentService> registeredServices = null;
        /// <summary>
        /// Built-in text extensions, always accepted by IsTextFileExtension and used as
        /// MergeConfigManager's default list.
        /// </summary>
        public static readonly string[] DEFAULT_TEXT = new string[] { ".txt", ".rtf" };

        /// <summary>
        /// An extension must be a dot followed by one or more characters from the class and nothing
        /// else: ".log" passes, while "log" and ".log.bak" fail.
        /// </summary>
        static readonly Regex RegularExtension= new Regex(@"^\.[a-zA-z0-9]+$");

        static OfficeDocumentService()
        {
            registeredServices = new Dictionary<OfficeProgramType, OfficeDocumentService>();
            registeredServices.Add(OfficeProgramType.Word,new WordDocumentService());
            registeredServices.Add(OfficeProgramType.Writer, new OpenOfficeWriterDocumentService());
        }
        #endregion

        public abstract bool IsApplicationInstalled{ get;}
        public abstract bool IsApplicationRunning { get;}
        /// <summary>
        /// The base implementation recognises no specific extension.
        /// </summary>
        public virtual bool IsSpecificExtension(string ext)
        {
            return false;
        }
        protected static string[] GetAllTextExtension()
        {
            return DEFAULT_TEXT;
        }
        public static bool IsValidExtension(string ext)
        {
            if (string.IsNullOrEmpty(ext))
                return false;
            Match match = RegularExtension.Match(ext);
            return match.Success;
        }
        public bool IsTextFileExtension(string ext, IMergeConfigManager configManager)
        {
            // Configured entries are split on ';' and kept only if they pass IsValidExtension, and
            // the comparison ignores case. For example, a config of ".log;md" adds ".log" and
            // drops "md", so ".LOG" counts as a text extension and ".md" does not.
            List<string> extensions = new List<string>();
            extensions.AddRange(DEFAULT_TEXT);

            string strExtensions = configManager.GetValue(configManager.KeyForText);
             
            if (string.IsNullOrEmpty(strExtensions) == false)
            {
                string[] texts = strExtensions.Split(';');
                for (int i = 0; i < texts.Length; ++i)
                {
                    if (IsValidExtension(texts[i]))
                        extensions.Add(texts[i]);
                }
            }
            foreach (string textExt in extensions)
            {
                if (textExt.ToLower() == ext.ToLower())
                    return true;
            }
            return false;
        }
        public virtual bool IsFileMergeRecommended(string fileName, IMergeConfigManager configManager)
        {

            // A file is recommended for merging if its extension is a text extension or, failing
            // that, if the registry reports a MIME type starting with "text/" in any case.
            if (IsTextFileExtension(Path.GetExtension(fileName).ToLower(), configManager))
                return true;
            string mimeSubType = FileHelper.GetMimeTypeFromRegistry(fileName);
            if (mimeSubType.StartsWith("text/", StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Check if the specified OfficeProgram is installed.
        /// </summary>
        /// <param name="programType"></param>
        /// <returns>
        /// returns true if the specified OfficeProgram is installed.
        /// </returns>
        public static bool IsInstalled(OfficeProgramType programType)
        {
            // A fresh service is built for each check instead of using the registered ones; any
            // other program type, such as None, reports false.
            switch (programType)
            {
                case OfficeProgramType.Word:
                    {
                        OfficeDocumentService wordService = new WordDocumentService();
                        return wordService.IsApplicationInstalled;
                    }
                case OfficeProgramType.Writer:
                    {
                        OfficeDocumentService ooWritreService = new OpenOfficeWriterDocumentService();
                        return ooWritreService.IsApplicationInstalled;
                    }
            }
            return false;
        }

        /// <summary>
        /// check if any Office Program is instaled
        /// </summary>
        /// <returns>true if any Office Program is installed</returns>
        public static bool AnyOfficeProgramInstalled()
        {
            bool isInstalled = false;
            // Stops at the first registered service whose application reports itself installed.
            foreach (KeyValuePair<OfficeProgramType, OfficeDocumentService> pair in registeredServices)
            {
                if (pair.Value.IsApplicationInstalled)
                {
                    isInstalled = true;
                    break;
                }
            }
            return isInstalled;
        }

        public abstract bool IsFileSupported(string fileName,IMergeConfigManager configMerger); 

        /// <summary>
        /// In most cases it is the data of the parameter filePath
        /// </summary>
        /// <param name="filePath">The filename of the data to merge or read</param>
        public static OfficeDocumentService CreateMergeServiceFromFileName(string filePath, IMergeConfigManager configManager)
        {
            if (configManager==null)
                throw new ArgumentNullException("configManager");
            
            // Missing files, names without an extension and .exe files get no service.
            if (string.IsNullOrEmpty(filePath) || File.Exists(filePath)==false)
                return null;
            string fileExt = Path.GetExtension(filePath).ToLower();
            if (string.IsNullOrEmpty(fileExt) || fileExt == ".exe")
                return null;

            OfficeDocumentService service = null;

            OfficeProgramType currentProgram = configManager.CurrentOfficeProgram;
            // A current program with no registered service, such as None, leaves service null, so
            // null is returned without any search.
            if (registeredServices.ContainsKey(currentProgram))
            {
                service = registeredServices[currentProgram];
                // Because && binds tighter than ||, the current program's service is replaced when
                // it is neither the default application nor recommends merging, or when its
                // program is not installed. For example, with Word current and a file that Word
                // neither opens by default nor recommends, every registered service is searched.
                if (service.IsDefaultApplication(filePath) == false &&
                   service.IsFileMergeRecommended(filePath, configManager) == false ||
                   service.IsApplicationInstalled == false)
                {
                    service = null;
                    foreach (KeyValuePair<OfficeProgramType, OfficeDocumentService> pair in registeredServices)
                    {
                        // A program that is not installed is not asked: Word reads its version from
                        // the registry and throws when it finds none.
                        bool isServiceInstalled = pair.Value.IsApplicationInstalled;
                        bool isDefault = isServiceInstalled && pair.Value.IsDefaultApplication(filePath);
                        bool recommandForMerge = isServiceInstalled && pair.Value.IsFileMergeRecommended(filePath, configManager);
                        // The first installed service that is either the default application or
                        // recommends merging wins; if none qualifies, null is returned.
                        if ((isDefault || recommandForMerge)
                            && isServiceInstalled)
                        {
                            service = pair.Value;
                            break;
                        }
                    }
                }
            }
            if (service != null)
                return service;
           return null;
        }

        public static OfficeDocumentService CreateServiceFromFileName(string filePath)
        {
            // Unlike CreateMergeServiceFromFileName, bad input here throws instead of returning
            // null.
            if (filePath==null)
                throw new ArgumentNullException ("filePath","Parameter 'filePath' is null");
            if (File.Exists(filePath) == false)
                throw new FileNotFoundException(string.Format("File {0} not found", filePath),filePath);
            OfficeDocumentService defaultService = null;
            foreach (KeyValuePair<OfficeProgramType,OfficeDocumentService> pair in registeredServices)
            {
                // Installation is checked through IsInstalled, which builds a new service per
                // call, before the registered service is asked about the default application.
                if (IsInstalled(pair.Key)==false)
                    continue;
                if (pair.Value != null)
                {
                    if (pair.Value.IsDefaultApplication(filePath))
                    {  
                        defaultService = pair.Value;
                        break;
                    }
                }
            }
            // The installed check is repeated on the registered instance; without an installed
            // default application the result is null.
            if (defaultService != null && defaultService.IsApplicationInstalled)
                return defaultService;
            return null;
        }




        public abstract bool IsDefaultApplication(string fileName);
        public abstract bool IsFileReadRecommended(string fileName, IMergeConfigManager configManager);

        public abstract MergerInterface.IOfficeDocumentListener Merge(
            string strOrgDoc, string[] arrCopies);

        public abstract IOfficeDocumentListener CreateListener(string filePath);

        
    }
    #endregion

    #region class WordDocumentService
    /// <summary>
    /// Word implementation of OfficeDocumentService. Installation is judged by the Word.Application
    /// ProgID, running state by WINWORD processes, and default-application status by the
    /// executable's file name.
    /// </summary>
    internal sealed class WordDocumentService : OfficeDocumentService
    {
        /// <param name="strOrgDoc">The Source Document</param>
        /// <param name="arrCopies">An array of files, that have to be merged into the Source Document</param>
        public override IOfficeDocumentListener Merge( string strOrgDoc, string[] arrCopies)
        {
            // Missing.Value fills every optional COM argument that the helper calls leave unset.
            Object missing = System.Reflection.Missing.Value;

            WordHelper wHelper;

            Microsoft.Office.Interop.Word.ApplicationClass wordApplication;
            // Merge target and formatting source, both passed by reference to each merge call.
            Object SecondDoc = Microsoft.Office.Interop.Word.WdMergeTarget.wdMergeTargetCurrent;
            Object FormatFormMaster = Microsoft.Office.Interop.Word.WdUseFormattingFrom.wdFormattingFromSelected;

            Console.WriteLine("Merging file " + strOrgDoc);
            wordApplication = (Microsoft.Office.Interop.Word.ApplicationClass)WordHelper.CreateWorldApplication();

            // Word stays open after Merge returns, and the application is handed to the returned
            // listener.
            wordApplication.Visible = true;
            wHelper = WordHelper.CreateWorldHelper(
                wordApplication);

            Object FileName = strOrgDoc;

            Microsoft.Office.Interop.Word.Document wordDocument =  (Microsoft.Office.Interop.Word.Document) wHelper.Open(wordApplication, ref FileName,
                    ref missing, ref missing, ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing, ref missing, ref missing);
            foreach (string strCopy in arrCopies)
            {
                Console.WriteLine( "\t with file " + strCopy);

                // Each copy gets up to four attempts. After a COMException, if fewer than three
                // retries have been used, the loop waits 2 seconds and tries again; the fourth
                // failure, with numRetry already 3, is rethrown. A successful call reaches break.
                int numRetry = 0;
                while (true)
                {
                    try
                    {
                        wHelper.Merge(
                            wordDocument,
                            strCopy,
                            ref SecondDoc,
                            ref missing,
                            ref FormatFormMaster,
                            ref missing);
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        if (numRetry >= 3)
                            throw;
                        numRetry++;
                        System.Threading.Thread.Sleep(2000);
                        continue;
                    }
                    break;
                }
            }

            // The internal constructor retries its initialisation and throws ApplicationException
            // if Word stays busy.
            return new MSOfficeDocumentListener(wordApplication);
        }

        public override IOfficeDocumentListener CreateListener(string filePath)
        {
            return new MSOfficeDocumentListener(filePath);
        }

        public override bool IsApplicationInstalled
        {
            get
            {
                return ((Windows.FileAssociationHelper.GetTypeFromProgID("Word.Application") != null));

            }
        }

        public override bool IsFileSupported(string fileName, IMergeConfigManager configMerger)
        {
            // A null or empty name throws ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName", "Parameter 'fileName' is null");
            string ext = Path.GetExtension(fileName);

            // A file is supported when an application associated with its extension has an
            // executable that IsDefaultApplication accepts; since that path ends in .exe, its own
            // file name is what gets matched. Otherwise text extensions decide, and then
            // WordHelper.
            Dictionary<string, Windows.FileAssociation.OpenWithItem> dictionary =
                Windows.FileAssociation.ApplicationInfo.GetAssociatedApplications(ext);
            if (dictionary != null && dictionary.Count > 0)
            {
                foreach (KeyValuePair<string, Windows.FileAssociation.OpenWithItem> pair in dictionary)
                {
                    if (IsDefaultApplication(pair.Value.ExecutablePath))
                        return true;

                }
            }

            if (IsTextFileExtension(ext, configMerger))
                return true;


            return WordHelper.IsFileSupported(fileName);
        }

        public override bool IsFileReadRecommended(string fileName, IMergeConfigManager configManager)
        {
            // Text files are supported but not recommended for reading through Word: a supported
            // ".txt" returns false, while a supported non-text file returns true.
            if (!IsFileSupported(fileName, configManager))
                return false;
            string ext = Path.GetExtension(fileName);
            return !IsTextFileExtension(ext.ToLower(), configManager);
        }

        public override bool IsFileMergeRecommended(string fileName, IMergeConfigManager configManager)
        {
            bool isRec = base.IsFileMergeRecommended(fileName, configManager);
            if (isRec == false)
            {
                string ext = Path.GetExtension(fileName);
                // The extension is compared without lowering its case, so ".DOC" is not accepted
                // by this branch. ".docx" counts only when WordHelper.Version is 11 or higher.
                isRec = ext == ".doc" ||
                    (WordHelper.Version >= 11 && ext == ".docx");
            }
            return isRec;
        }

        public override bool IsApplicationRunning
        {
            get
            {
                // Running means at least one process named WINWORD exists.
                System.Diagnostics.Process[] lp = System.Diagnostics.Process.GetProcessesByName("WINWORD");
                return (lp != null && lp.Length > 0);

            }
        }


        public override bool IsDefaultApplication(string fileName)
        {
            // A missing file never has Word as its default application.
            if (string.IsNullOrEmpty(fileName) || File.Exists(fileName)==false)
                return false;
            string ext = Path.GetExtension(fileName).ToLower();
            string strDefaultProgram = null;
            // For an .exe the file itself is the program to test, so a path ending in WINWORD.EXE
            // yields "WINWORD.EXE", which the case-insensitive pattern accepts.
            if (ext == ".exe")
            {
                strDefaultProgram = Path.GetFileName(fileName);
            }
            else
            {
                // Otherwise the program associated with the file is looked up, and a file with no
                // association returns false.
                string strDefaultPath = Windows.FileAssociationHelper.FindExecutable(fileName);
                if (string.IsNullOrEmpty(strDefaultPath))
                    return false;
                strDefaultProgram = strDefaultPath.ToLower();
                strDefaultProgram = Path.GetFileName(strDefaultProgram);
            }
            // Accepts winword or msword, optionally followed by digits, such as "winword.exe" or
            // "msword8.exe".
            Regex regExWord = new Regex("winword([0-9])*.exe|msword([0-9])*.exe", RegexOptions.IgnoreCase);
            if (regExWord.Match(strDefaultProgram).Success)
                return true;
            return false;
        }
    }
    #endregion

  
}
