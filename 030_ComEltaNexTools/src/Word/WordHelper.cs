/*
 * Picks and drives a version-specific adapter over Word interop. Callers get the application from
 * CreateWorldApplication, then a helper from CreateWorldHelper, which reads the major version,
 * picks one of three subclasses and records that major. Each public Open, SaveAs, Merge and Close
 * call first checks that the application still has the same major. It then packs its ref arguments
 * into a params array for the subclass, which forwards the part its Word version accepts. Static
 * members also read the installed version from the registry and filter files by extension.
 */
using System;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;

namespace Com.EltaNex.Tools.Word
{
	public abstract class WordHelper
    {
		#region Variables

		/// <summary>
		/// Passed for optional COM arguments that should take Word's defaults.
		/// </summary>
		public static object OBJ_MISSING = System.Reflection.Missing.Value;
		public static object OBJ_FALSE = false;
		/// <summary>
		/// Compared against lowercased extensions, so entries must be lowercase and keep the
		/// leading dot.
		/// </summary>
		private static readonly string[] SUPPORTED_EXTENSIONS = new string[]{".doc",".dot", ".wri",".wps",".wpd",".docx"};
		/// <summary>
		/// Set only by the CreateWorldHelper factories, and CheckVersion compares every application
		/// against it.
		/// </summary>
		private WordVersion majorVersion;

		#endregion

		protected WordHelper()
		{
		}

		#region Properties

		public static int Version
		{
			get
			{
				RegistryKey key = Registry.LocalMachine;
				
				// The default value of CurVer is a ProgID such as Word.Application.11, and
				// Substring(17) drops the 17-character Word.Application. prefix, leaving 11 to
				// parse; a missing key throws a plain Exception.
				key = key.OpenSubKey(@"SOFTWARE\Classes\Word.Application\CurVer");
				
				if(key == null) throw new Exception("Word is not installed");

				String val = (String) key.GetValue(String.Empty);
				String curVer = val.Substring(17);

				return Int32.Parse(curVer);
			}
		}

		/// <summary>
		/// Indique si le fichier est pris en en charge par la classe
		/// </summary>
		/// <param name="fileName">Le fichier dont on souhaite connaitre l'extension.</param>
		/// <returns>True si le fichier est pris en charge, false dans le cas contraire</returns>
		public static bool IsFileSupported(string fileName)
		{
			if(fileName == null) throw new ArgumentNullException("fileName","The parameter 'fileName' is null");

			string ext = System.IO.Path.GetExtension(fileName);
			bool isSupported = false;

			foreach(string supportedExt in SUPPORTED_EXTENSIONS)
			{
				// The comparison ignores case, so Report.DOC is supported, while a name with no
				// extension yields an empty string and returns false.
				if(supportedExt == ext.ToLower())
				{
					isSupported = true;
					break;
				}
			}

			return isSupported;
		}

		public WordVersion MajorVersion
		{
			get
			{
				return this.majorVersion;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Crée un objet de l'application word
		/// </summary>
		public static Application CreateWorldApplication()
		{
			try
			{
				return new ApplicationClass();
			}
			catch(Exception e)
			{
				throw new WordCreateFailed(e);
			}
		}

		public static WordHelper CreateWorldHelper(Microsoft.Office.Interop.Word.Application wordApp)
		{
			if(wordApp == null) throw new WordHelperException("The word application is null");

			WordHelper helper;

			// wordApp.Version is a dotted string such as 11.0, which parses to major 11 and
			// selects Word2003Helper; 12 does too, 10 gives Word2002Helper, 9 gives
			// Word2000Helper, and any other major throws.
			System.Version v = new System.Version(wordApp.Version);

			switch((WordVersion) v.Major)
			{
				case WordVersion.Word2003:
				case WordVersion.Word2007:
					helper = new Word2003Helper();
					break;
				case WordVersion.WordXP:
					helper = new Word2002Helper();
					break;
				case WordVersion.Word2000:
					helper = new Word2000Helper();
					break;
				default:
					throw new WordHelperException("Unsupported word version");
			}

			// Recording the major lets CheckVersion later refuse an application of a different
			// version.
			helper.majorVersion = (WordVersion)v.Major;

			return helper;
		}

		public static WordHelper CreateWorldHelper(WordVersion wordVersion)
		{
			WordHelper helper;

			switch(wordVersion)
			{
				case WordVersion.Word2003:
				case WordVersion.Word2007:
					helper = new Word2003Helper();
					break;
				case WordVersion.WordXP:
					helper = new Word2002Helper();
					break;
				case WordVersion.Word2000:
					helper = new Word2000Helper();
					break;
				default:
					throw new WordHelperException("Unsupported word version");
			}

			helper.majorVersion = wordVersion;

			return helper;
		}

		/// <summary>
		/// Ouvre un fichier dans une application world
		/// </summary>
		/// <param name="wordApp">L'application world</param>
		public _Document Open(Application wordApp,ref object FileName,
			ref object ConfirmVersions,ref object ReadOnly,
			ref object AddToRecentFiles,ref object PasswordDocument,
			ref object PasswordTemplate,ref object Revert,
			ref object WritePasswordDocument,ref object WritePasswordTemplate,
			ref object Format, ref object Enconding,ref object Visible,
			ref object OpenAndRepair,ref object DocumentDirection,
			ref object NoEncodingDialog,ref object XMLTransform)
		{
			// Throws an Exception if wordApp's major version differs from the one this helper was
			// built for.
			this.CheckVersion(wordApp);
			// The 16 ref arguments are copied into a new params array in this order, and the
			// subclasses index it by position, so reordering here changes what Word receives.
			return this.InternalOpen(wordApp,FileName,
				ConfirmVersions,ReadOnly,
				AddToRecentFiles,PasswordDocument,
				PasswordTemplate,Revert,
				WritePasswordDocument,WritePasswordTemplate,
				Format,Enconding,Visible,
				OpenAndRepair,DocumentDirection,
				NoEncodingDialog,XMLTransform);
		}

		public void SaveAs(_Document document, ref object FileName,ref object FileFormat,ref object LockComments,
			ref object PassWord, ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended,
			ref object EmbedTrueTypeFonts,ref object SaveNativePictureFormat,ref object SaveFormsData,ref object SaveAsAOCELetter,
			ref object Encoding,ref object InsertLineBreaks,ref object AllowSubstitutions,ref object LineEnding,ref object AddBiDiMarks)
		{
			// The version is checked through the document's own application before dispatch.
			this.CheckVersion(document.Application);

			this.InternalSaveAs(document,FileName,FileFormat,LockComments ,
				PassWord,AddToRecentFiles,WritePassword,ReadOnlyRecommended,
				EmbedTrueTypeFonts ,SaveNativePictureFormat ,SaveFormsData,SaveAsAOCELetter,
				Encoding,InsertLineBreaks,AllowSubstitutions,LineEnding,AddBiDiMarks);
		}

		public void Merge(_Document document, string FileName, ref object MergeTarget,ref object DetectFormatChanges,
			ref object UseFormattingFrom, ref object AddToRecentFiles)
		{
			this.CheckVersion(document.Application);

			this.InternalMerge(document,FileName,MergeTarget,DetectFormatChanges,
				UseFormattingFrom,AddToRecentFiles);
		}

		public void Close(_Document document, ref object SaveChanges,ref object OriginalFormat,ref object RouteDocument)
		{
			this.CheckVersion(document.Application);

			this.InternalClose(document,SaveChanges,OriginalFormat,RouteDocument);
		}

		public void Quit(_Application wordApp,ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
			if(wordApp == null) throw new NullReferenceException("WordApp parameter is null");

			// Calls the application directly, with no version check and no subclass dispatch.
			wordApp.Quit(ref SaveChanges,ref OriginalFormat,ref RouteDocument);
		}

		#endregion

		#region Uility methods

		private void CheckVersion(Application wordApp)
		{
			System.Version v = new System.Version(wordApp.Version);

			// Only major numbers are compared, so 11.0 and 11.5 count as the same version.
			if(v.Major != (int) this.MajorVersion) throw new Exception("The version are not the same");
		}

		protected abstract _Document InternalOpen(Application wordApp,params object[] parameters);
		
		protected abstract void InternalSaveAs(_Document document,params object[] parameters);

		protected abstract void InternalMerge(_Document document,string fileName, params object[] parameters);

		protected abstract void InternalClose(_Document document,params object[] parameters);
		#endregion
	}
}
