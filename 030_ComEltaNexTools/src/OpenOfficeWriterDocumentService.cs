/*
 * Decides whether OpenOffice Writer is installed, running or the right handler for a file, and
 * hands merging and change listening to the OpenOffice factory. IsFileSupported tries four tests
 * in turn and returns true at the first that passes: a default associated application, a
 * configured text extension, an "opendocument." ProgID, and a fixed extension list.
 * IsFileReadRecommended builds on IsFileSupported, and IsDefaultApplication supplies its first
 * test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Com.EltaNex.Common.Global;
using MergerInterface;
using MergerInterface.OpenOffice;
using Windows;
using Windows.FileAssociation;

namespace Com.EltaNex.Tools
{
	/// <summary>
	/// Implements the <see cref="IOfficeDocumentService"/> for OpenOffice Writer.
	/// </summary>
	internal sealed class OpenOfficeWriterDocumentService : OfficeDocumentService
	{
		public override IOfficeDocumentListener Merge(string strOrgDoc, string[] arrCopies)
		{
			IOpenOfficeMerger merger = AbstractOpenOfficeFactory.Factory.CreateMerger();
			return merger.Merge(strOrgDoc, arrCopies);
		}

		public override IOfficeDocumentListener CreateListener(string filePath)
		{
			IOfficeDocumentListener listen = AbstractOpenOfficeFactory.Factory.CreateListener(filePath);
			return listen;
		}

		public override bool IsApplicationInstalled
		{
			get
			{
				// Writer counts as installed when the "com.sun.star.ServiceManager" ProgID
				// resolves to a type.
				Type type = FileAssociationHelper.GetTypeFromProgID("com.sun.star.ServiceManager");
				return (type != null);
			}
		}

		public override bool IsSpecificExtension(string ext)
		{
			bool isSpecExt = false;
			FileAssociationInfo fi = new FileAssociationInfo(ext);
			if (fi.Exists)
			{
				// The prefix test is case-sensitive, so the ProgID must start with lowercase
				// "opendocument.".
				isSpecExt = fi.ProgID.StartsWith("opendocument.");
			}
			return isSpecExt;
		}

		private static readonly string[] SUPPORTED_EXTENSIONS = new [] { ".doc", ".xml" };

		public override bool IsFileSupported(string fileName, IMergeConfigManager configMerger)
		{
			if (fileName == null) throw new ArgumentNullException("fileName", "Parameter 'fileName' is null");
			if (!File.Exists(fileName)) throw new FileNotFoundException(string.Format("File {0} not found", fileName), fileName);

			string extension = Path.GetExtension(fileName);
			// Each associated application's executable path is checked with IsDefaultApplication,
			// so a single soffice or swriter executable is enough.
			var associatedApps = ApplicationInfo.GetAssociatedApplications(extension);
			if (associatedApps != null &&
				associatedApps.Count > 0)
			{
				foreach (var app in associatedApps)
				{
					if (IsDefaultApplication(app.Value.ExecutablePath))
					{
						return true;
					}
				}
			}

			if (IsTextFileExtension(extension, configMerger))
			{
				return true;
			}

			if (IsSpecificExtension(extension))
			{
				return true;
			}

			bool isFlg = false;
			foreach (string item in SUPPORTED_EXTENSIONS)
			{
				// The extension is lowercased first, so "REPORT.DOC" gives ".doc" and matches.
				if (item == extension.ToLower())
				{
					isFlg = true;
					break;
				}
			}
			return isFlg;
		}

		public override bool IsFileReadRecommended(string fileName, IMergeConfigManager configManager)
		{
			if (!IsFileSupported(fileName, null)) return false;
			string ext = Path.GetExtension(fileName);
			// Supported files with a configured text extension are not recommended for reading;
			// all other supported files are.
			return (!IsTextFileExtension(ext, configManager));

		}

		public override bool IsFileMergeRecommended(string fileName, IMergeConfigManager configManager)
		{
			bool result = base.IsFileMergeRecommended(fileName, configManager);
			if (!result)
			{
				string ext = Path.GetExtension(fileName).ToLower();
				// Reached only when the base check says no; ".ODT" lowercases to ".odt" and is
				// accepted.
				result = ext == ".doc" || ext == ".odt";
			}
			return result;
		}

		/// <summary>
		/// Checks if the application is running.
		/// </summary>
		/// <value>True if the application is running.</value>
		public override bool IsApplicationRunning
		{
			get
			{
				// Any process named "soffice" counts as running, whatever document it has open.
				Process[] processes = Process.GetProcessesByName("soffice");
				return (processes != null && processes.Length > 0);
			}
		}

		/// <summary>
		/// Checks if the specified filename is the default application for a file extension.
		/// </summary>
		/// <param name="fileName">The app fileName.</param>
		/// <returns>True if the app is the default application.</returns>
		public override bool IsDefaultApplication(string fileName)
		{
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return false;

			string logicalFileNameToValidate;
			string ext = Path.GetExtension(fileName).ToLower();
			// An executable is judged by its own name; any other file is judged by the executable
			// that opens it.
			if (ext == ".exe") //physical file name should be resolved by an associated application
			{
				logicalFileNameToValidate = Path.GetFileName(fileName);
			}
			else
			{
				string assocAppFileName = FileAssociationHelper.FindExecutable(fileName);
				if (string.IsNullOrEmpty(assocAppFileName)) return false;
				assocAppFileName = assocAppFileName.ToLower();
				logicalFileNameToValidate = Path.GetFileName(assocAppFileName);
			}
			// "soffice.exe", "swriter.exe" and numbered names such as "swriter4.exe" match; the
			// match may sit anywhere in the name.
			Regex regex = new Regex("swriter([0-9])*.exe|soffice([0-9])*.exe",
											RegexOptions.IgnoreCase);
			if (regex.Match(logicalFileNameToValidate).Success) return true;
			return false;
		}
	}
}
