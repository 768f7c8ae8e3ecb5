/*
 * Deletes, from the DrareNor folder in the Start menu Programs folder, the shortcut named by the
 * localized Users_Manual string plus .lnk. It logs whether the file was deleted or not found, and
 * does nothing if the folder is missing.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using UpdaterInterfaces;
using Com.EltaNex.Common.Localization;
namespace UpdaterAction.Actions
{
	public class RemoveUserGuideLink: Com.EltaNex.Updater.UpdateAction
	{
		public override void Execute(UpdateContext context) {
			string programPath = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.Programs), "DrareNor" );
			if ( Directory.Exists(programPath) )
			{
				string file = Path.Combine(programPath,
											string.Format("{0}.lnk",LocalizedString.Get("Users_Manual")));
				if ( File.Exists(file) ) {
					File.Delete(file);
					Log("\"{0}\" deleted",file);
				}else
					Log("\"{0}\" not found",file);
				
			}
		}

	}
}
