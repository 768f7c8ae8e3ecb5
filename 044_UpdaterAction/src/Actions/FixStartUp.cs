/*
 * Registers the installed application to start at Windows logon for every user by writing its
 * quoted executable path, followed by a --minimized flag, into the machine-wide Run key.
 */
using System;

using System.IO;

using UpdaterInterfaces;
using Com.EltaNex.Updater;
using Microsoft.Win32;


#pragma warning disable 612, 618

namespace UpdaterAction.Actions
{
	[Obsolete("Please never use this class any more")]
    public class FixStartUp : Com.EltaNex.Updater.UpdateAction
    {
        public override void Execute(UpdaterInterfaces.UpdateContext context)
        {
            string parentKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            string keyName = "ZalreTix";

            // Opening with write access under LocalMachine needs administrative rights.
            RegistryKey parentkey = Registry.LocalMachine.OpenSubKey(parentKeyPath, true);
            
            string installationPath = (string)context[UpdateContextItem.SoftwareInstallationRoot];
            string appPath = Path.Combine(installationPath, "ZalreTix.exe");

            // The quotes keep a path with spaces as one command, and an existing value with this
            // name is overwritten.
            parentkey.SetValue(keyName, "\"" + appPath + "\"" + " --minimized", RegistryValueKind.String);
        }
    }
}
#pragma warning restore 612, 618
