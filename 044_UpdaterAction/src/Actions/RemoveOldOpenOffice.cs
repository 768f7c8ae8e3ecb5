/*
 * Deletes four listed library files from the install folder when it exists and skips any file that
 * is absent. An error from a delete leaves Execute and goes to the caller.
 */
using System.Xml.Serialization;
using System.IO;
using UpdaterInterfaces;
namespace UpdaterAction.Actions
{
	public class RemoveOldOpenOffice: Com.EltaNex.Updater.UpdateAction
	{
		public override void Execute(UpdateContext context) {
			string path = context[UpdateContextItem.InstallPath] as string;
			if ( Directory.Exists(path) ) {
				string []filesToRemove = {
											 "cli_basetypes.dll",
											 "cli_cppuhelper.dll",
											 "cli_types.dll",
											 "cli_ure.dll",
											 };
				for( int i = 0 ; i < filesToRemove.Length ; i++ ) {
					string fileToRemove = Path.Combine(path,filesToRemove[i]);
					if ( File.Exists(fileToRemove) )
						File.Delete(fileToRemove);
				}
			}
		}
	}
}
