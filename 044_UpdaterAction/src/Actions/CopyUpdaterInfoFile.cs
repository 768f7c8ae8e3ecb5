/*
 * Moves updaterInfo.txt from the DrareNor folder under common application data into the folder of
 * the running assembly, but only when the destination has no such file and the source exists.
 */
using System;
using System.IO;
using System.Reflection;
using UpdaterInterfaces;
namespace UpdaterAction.Actions
{
	public class CopyUpdaterInfoFile : Com.EltaNex.Updater.UpdateAction
	{
		public override void  Execute(UpdateContext context) {
			string installLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "updaterInfo.txt");
			string currentLocation = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DrareNor"), "updaterInfo.txt");
			if (!File.Exists(installLocation)) {
				if (File.Exists(currentLocation)) {
					// Move removes the source copy, so later runs find nothing to move.
					File.Move(currentLocation, installLocation);
				}
			}
		}
	}
}
