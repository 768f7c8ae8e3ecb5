/*
 * Rewrites the install and uninstall explorer batch scripts in the install folder so that they
 * change to that folder. If the folder or a script is missing, that step is skipped, and read or
 * write failures are ignored.
 */
using System;
using System.Xml.Serialization;
using UpdaterInterfaces;
using System.IO;

namespace UpdaterAction.Actions
{
	public class FixExplorerScript: Com.EltaNex.Updater.UpdateAction
	{
		public override void Execute( UpdateContext context)
		{
			string path = context[UpdateContextItem.InstallPath] as string;
			if ( Directory.Exists(path) )
			{
				FixExplorer ( Path.Combine(path, "install_explorer.bat"), path );
				FixExplorer ( Path.Combine(path, "uninstall_explorer.bat"), path );
			}
		}
	
		private static void FixExplorer( string file, string path )
		{
			if ( File.Exists(file) )
			{
				try
				{
					string script = File.ReadAllText(file);
					// Every marker occurrence is replaced; for example, a path of C:\App gives cd
					// "C:\App".
					script = script.Replace( "rem #CD#", string.Format("cd \"{0}\"", path ));
					File.WriteAllText(file, script );
				}catch{}
			}
		}
	}
}
