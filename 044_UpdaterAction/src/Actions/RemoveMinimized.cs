/*
 * Replaces the desktop shortcut to ZalreTix.exe in the install folder by using the WSH COM shell.
 * Execute passes fixed values: no working directory, no arguments and no icon. CreateShortcuts
 * deletes any existing shortcut of that name and creates a new one only if the old file is gone.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using UpdaterInterfaces;
using IWshRuntimeLibrary;
using Com.EltaNex.Common.Localization;
namespace UpdaterAction.Actions
{
	public class RemoveMinimized: Com.EltaNex.Updater.UpdateAction
	{
		public override void Execute(UpdateContext context) {
			// A null install path makes Path.Combine throw, so the action fails.
			string path = context[UpdateContextItem.InstallPath] as string;						
			string programPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

			CreateShortcuts(Path.Combine(path, "ZalreTix.exe"),
										   "ZalreTix.lnk",
										   programPath,
										   "ZalreTix",
										   null,
										   "",
										   false,
										   null);

		}

		private void CreateShortcuts(string targetFile,
										   string shortCutName,
										   string shortCutPath,
										   string shortCutDescription,
										   string workingDirectory,
										   string argument,
										   bool encloseArgument,
										   string iconPath ) {

			string fullShortCutName = Path.Combine(shortCutPath, shortCutName);

			IWshRuntimeLibrary.WshShellClass shell = new IWshRuntimeLibrary.WshShellClass();
			// The message is logged before any file work, so it appears even when the shortcut
			// cannot be written.
			Log("\t> {0}", LocalizedString.Get("Message.UpdateShortcut",shortCutName));
			try {
				if (System.IO.File.Exists(fullShortCutName)) {
					System.IO.File.Delete(fullShortCutName);
				}
			} catch {
			}
			
			// If the delete failed quietly, the file still exists, and the old shortcut is kept
			// unchanged.
			if (!System.IO.File.Exists(fullShortCutName)) {
			    IWshRuntimeLibrary.IWshShortcut shortcut =(IWshShortcut) shell.CreateShortcut(fullShortCutName);
				if ( workingDirectory != null )
					shortcut.WorkingDirectory = workingDirectory;
				shortcut.TargetPath = targetFile;

				// An empty argument leaves Arguments unset; with enclosing, data.txt becomes
				// "data.txt".
				if (!string.IsNullOrEmpty(argument)) {
					if (encloseArgument)
						shortcut.Arguments = string.Format("\"{0}\"",argument);
					else
						shortcut.Arguments = argument;
				}
				shortcut.Description = shortCutDescription;
				// The icon is set only when the path is non-empty and the file exists.
				if (!string.IsNullOrEmpty(iconPath) && System.IO.File.Exists(iconPath))
					shortcut.IconLocation = iconPath;
				shortcut.Save();
			}
		}

	}
}
