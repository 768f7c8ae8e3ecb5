/*
 * Rebuilds the application's shortcuts during an update. Execute empties and recreates a
 * "DrareNor" folder under the Start menu Programs folder, then creates Start menu and desktop
 * links to files under the install path taken from the update context. CreateShortcuts writes each
 * link through the Windows Script Host shell object and replaces any link file of the same name.
 * For the two batch-script links, SetRunasOnScript then reopens the saved link through COM and
 * adds the run-as flag. It does this only when GetOSName returns the Vista name, so it must run
 * after the link exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using IWshRuntimeLibrary;
using UpdaterInterfaces;
using System.IO;
using System.IO.Compression;

using Com.EltaNex.Common.Localization;

namespace UpdaterAction.Actions
{
	public class ChangeShortCuts : Com.EltaNex.Updater.UpdateAction
	{
		public static readonly string WIN_2000 = "Windows 2000";
		public static readonly string WIN_95 = "Windows 95";
		public static readonly string WIN_98 = "Windows 98";
		public static readonly string WIN_ME = "Windows Me";
		public static readonly string WIN_NT_35 = "Windows NT 3.51";
		public static readonly string WIN_NT_40 = "Windows NT 4.0";
		public static readonly string WIN_VISTA = "Windows Vista";
		public static readonly string WIN_XP = "Windows XP";

		/// <summary>
		/// Maps Environment.OSVersion to one of the name constants. The Win32Windows family is told
		/// apart by minor version and Win32NT by major version. Any other platform or version gives
		/// the empty string. Examples: NT 5.0 gives 2000, NT 5.1 or 5.2 gives XP, every NT 6.x
		/// gives Vista, and Win32Windows minor 10 gives 98.
		/// </summary>
		public static string GetOSName() {
			OperatingSystem os = Environment.OSVersion;
			string result = "";

			switch (os.Platform) {
					case PlatformID.Win32Windows: {
					switch (os.Version.Minor) {
						case 0: {
							result = WIN_95;
							break;
						}
						case 10: {
							result = WIN_98;
							break;
						}
						case 90: {
							result = WIN_ME;
							break;
						}
					}
					break;
				}
				case PlatformID.Win32NT: {
					switch (os.Version.Major) {

						case 3: {
							result = WIN_NT_35;
							break;
						}
						case 4: {
							result = WIN_NT_40;
							break;
						}
						case 5: {
							if (os.Version.Minor == 0)
								result = WIN_2000;
							else
								result = WIN_XP;
							break;
						}
						case 6: {
							result = WIN_VISTA;
							break;
						}
					}
					break;
				}

			}

			return result;
		}

		/// <summary>
		/// Recreates every shortcut from scratch, so links from earlier installs cannot survive
		/// under the Programs folder.
		/// </summary>
		public override void Execute( UpdateContext context) {
			string programPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "DrareNor");

			//Borramos la carpeta si existe para asegurarnos de que no queda ningún acceso directo obsoleto
			try {
				// A failed recursive delete is swallowed. The else branch below then deletes the
				// remaining files one at a time and ignores any that are locked, while subfolders
				// are left as they are.
				if (Directory.Exists(programPath))
					Directory.Delete(programPath, true);
				
			} catch {
			}

			if (!Directory.Exists(programPath))
				Directory.CreateDirectory(programPath);
			else {
				string []files = Directory.GetFiles(programPath);
				foreach( string file in files ) {
					try {
						File.Delete(file);
					}catch{}
				}
			}

			// If the context has no install path, or it is not a string, path is null and icon
			// stays null. The check below then skips creating any shortcut, and the Programs
			// folder is left empty.
			string path = context[UpdateContextItem.InstallPath] as string;
			string icon = path != null ? Path.Combine(path, "drarenor.ico") : null;

			if (!string.IsNullOrEmpty(path) && Directory.Exists(path) ) {
				string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
				// Here encloseArgument is true but the argument is null, so CreateShortcuts sets
				// no Arguments and no quoting happens. The same holds for every call below that
				// passes true.
				CreateShortcuts(Path.Combine(path, "Doc\\Quick_Guide.pdf"),
										   string.Format("{0}.lnk", LocalizedString.Get("Quick_Guide")),
										   programPath,
										   "",
										   path,
										   null,
										   true,
										   null);

				// The desktop link passes " --minimized" as-is, leading space included, because
				// encloseArgument is false. The Start menu link to the same executable gets no
				// arguments.
				CreateShortcuts(Path.Combine(path, "ZalreTix.exe"),
											   "ZalreTix.lnk",
											   desktopPath,
											   "ZalreTix",
											   null,
											   " --minimized",
											   false,
											   null);

				CreateShortcuts(Path.Combine(path, "ZalreTix.exe"),
											   "ZalreTix.lnk",
											   programPath,
											   "ZalreTix",
											   null,
											   null,
											   false,
											   null);

				CreateShortcuts(Path.Combine(path, "TallaVik.exe"),
											   string.Format("{0}.lnk", LocalizedString.Get("Title.Update")),
											   programPath,
											   "",
											   path,
											   null,
											   true,
											   null);

				CreateShortcuts(Path.Combine(path, "BugReport.exe"),
											   string.Format("{0}.lnk", LocalizedString.Get("Menu.BugReport")),
											   programPath,
											   "",
											   path,
											   null,
											   false,
											   null);

				// The install-path icon is used only if that file exists. Otherwise the link keeps
				// the default icon.
				CreateShortcuts(Path.Combine(path, "install_explorer.bat"),
											   string.Format("{0}.lnk", LocalizedString.Get("install_explorer")),
											   programPath,
											   "",
											   path,
											   null,
											   true,
											   icon);
				
				// The link path is rebuilt from the same localized name used above, so both must
				// stay in step or File.Exists fails and the flag is not set.
				SetRunasOnScript(Path.Combine(programPath, string.Format("{0}.lnk",LocalizedString.Get("install_explorer"))));

				CreateShortcuts(Path.Combine(path, "Doc\\Users_Manual.pdf"),
											   string.Format("{0}.lnk",LocalizedString.Get("Users_Manual")),
											   programPath,
											   "",
											   path,
											   null,
											   true,
											   null);


				CreateShortcuts(Path.Combine(path, "uninstall_explorer.bat"),
											   string.Format("{0}.lnk", LocalizedString.Get("uninstall_explorer")),
											   programPath,
											   "",
											   path,
											   null,
											   true,
											   icon);
				
				SetRunasOnScript(Path.Combine(programPath, string.Format("{0}.lnk",LocalizedString.Get("uninstall_explorer"))));

			}
		}

		/// <summary>
		/// Does nothing unless the OS name is Vista and the link file exists. Each COM step goes on
		/// only when the previous one returned 0 (S_OK), so any failure leaves the link unchanged.
		/// </summary>
		private void SetRunasOnScript(string file) {
			string osName = GetOSName();
			Log("SetRunasOnScript for OS:{0}, FE={1}", osName, File.Exists(file));
			if (osName == WIN_VISTA && File.Exists(file)) {
				System.Runtime.InteropServices.ComTypes.IPersistFile persistFile = null;
				UpdaterInterfaces.WindowsAPI.IShellLinkDataList shellLink = null;

				string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

				string shortcutPath = file;

				IntPtr pUnk;
				
				try {
					// Create an instance of IShellLinkDataList for accessing SLDF flags.
					if (UpdaterInterfaces.WindowsAPI.CoCreateInstance(ref UpdaterInterfaces.WindowsAPI.CLSID_ShellLink, IntPtr.Zero, 1, ref UpdaterInterfaces.WindowsAPI.IID_IShellLinkDataList, out pUnk) == 0) {
						persistFile = Marshal.GetTypedObjectForIUnknown(pUnk, typeof(System.Runtime.InteropServices.ComTypes.IPersistFile)) as System.Runtime.InteropServices.ComTypes.IPersistFile;

						if (persistFile != null) {
							try {
								// Opens the link read-write. If this throws FileNotFoundException,
								// it retries with the roaming application data prefix replaced by
								// the common application data prefix. A second failure propagates
								// out of the method.
								persistFile.Load(shortcutPath, 2);
							} catch (FileNotFoundException) {
								shortcutPath = shortcutPath.Replace(appDataPath,commonAppDataPath);
								persistFile.Load(shortcutPath, 2);
							}

							IntPtr pVoid;
							// Asks the same link object for its data-list interface. The flags set
							// through it are saved through the IPersistFile loaded above.
							if (Marshal.QueryInterface(pUnk, ref UpdaterInterfaces.WindowsAPI.IID_IShellLinkDataList, out pVoid) == 0) {
								shellLink = Marshal.GetTypedObjectForIUnknown(pVoid, typeof(UpdaterInterfaces.WindowsAPI.IShellLinkDataList)) as UpdaterInterfaces.WindowsAPI.IShellLinkDataList;

								if (shellLink != null) {
									uint flags;
									if (shellLink.GetFlags(out flags) == 0) {
										// OR keeps every existing flag and only adds run-as.
										flags |= (uint)UpdaterInterfaces.WindowsAPI.SLDF_FLAGS.SLDF_RUNAS_USER;

										if (shellLink.SetFlags(flags) == 0) {
											// A null file name saves back to the file that was
											// loaded.
											persistFile.Save(null, true);
										}
									}
								}
							}
						}
					}
				} finally {
					if (persistFile != null) Marshal.ReleaseComObject(persistFile);
					if (shellLink != null) Marshal.ReleaseComObject(shellLink);
				}
			}
		}

		/// <summary>
		/// Builds the link at shortCutPath\shortCutName. If an old link cannot be deleted, nothing
		/// is written and the old link stays.
		/// </summary>
		private void CreateShortcuts(string targetFile,
										   string shortCutName,
										   string shortCutPath,
										   string shortCutDescription,
										   string workingDirectory,
										   string argument,
										   bool encloseArgument,
										   string iconPath ) {

			string fullShortCutName = System.IO.Path.Combine(shortCutPath, shortCutName);

			IWshRuntimeLibrary.WshShellClass shell = new IWshRuntimeLibrary.WshShellClass();
			Log("\t> {0}", LocalizedString.Get("Message.UpdateShortcut",shortCutName));
			try {
				if (System.IO.File.Exists(fullShortCutName)) {
					System.IO.File.Delete(fullShortCutName);
				}
			} catch {
			}
			
			if (!System.IO.File.Exists(fullShortCutName)) {
			    IWshRuntimeLibrary.IWshShortcut shortcut =(IWshShortcut) shell.CreateShortcut(fullShortCutName);
				if ( workingDirectory != null )
					shortcut.WorkingDirectory = workingDirectory;
				shortcut.TargetPath = targetFile;

				if (!string.IsNullOrEmpty(argument)) {
					// Example: argument abc with encloseArgument true becomes "abc" with the
					// quotes included.
					if (encloseArgument)
						shortcut.Arguments = string.Format("\"{0}\"",argument);
					else
						shortcut.Arguments = argument;
				}
				// The description is always assigned, and most calls pass the empty string.
				shortcut.Description = shortCutDescription;
				if (!string.IsNullOrEmpty(iconPath) && System.IO.File.Exists(iconPath))
					shortcut.IconLocation = iconPath;
				shortcut.Save();
			}
		}
	}
}
