/*
 * Execute prepares two keys under HKEY_LOCAL_MACHINE, one after the other. For each key it opens
 * the key for writing, or creates it if it is missing, and can replace the key's access rules with
 * one rule for the Everyone group. It then starts the system reg.exe to set the DONT_VIRTUALIZE
 * flag on the key. A failure on one key is logged and swallowed, so the second key is still
 * processed.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Net;

using Com.EltaNex.Common.Db.Access;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Threading;
using UpdaterInterfaces;
namespace UpdaterAction.Actions
{
	public class ConfirmUpdate : Com.EltaNex.Updater.UpdateAction
	{
		private enum ZalreTixVersion
		{
			undefineVersion = -1,
			FreeVersion = 0,
			PrivateVersion = 1,
			ProVersion = 2	
		}

		/// <summary>
		/// Builds a new security descriptor holding a single allow rule for the well-known Everyone
		/// SID and applies it to the key. ContainerInherit makes subkeys created later inherit full
		/// control too.
		/// </summary>
		private static void GrantAllAccess(RegistryKey key)
		{
			SecurityIdentifier everyone = new SecurityIdentifier("S-1-1-0");
			RegistrySecurity security = new RegistrySecurity();
			RegistryAccessRule rule = new RegistryAccessRule(everyone,
																												RegistryRights.FullControl,
																												InheritanceFlags.ContainerInherit,
																												PropagationFlags.None,
																												AccessControlType.Allow);
			security.AddAccessRule(rule);
			key.SetAccessControl(security);
		}

		/// <summary>
		/// OpenSubKey with writable true returns null when the key is absent; CreateSubKey then
		/// creates it and returns it writable. The path is relative to HKLM.
		/// </summary>
		private static RegistryKey OpenOrCreateKey(string path)
		{
			RegistryKey machine = Registry.LocalMachine;
			RegistryKey key = machine.OpenSubKey(path, true);
			if (key == null)
				key = machine.CreateSubKey(path);
			return key;
		}

		/// <summary>
		/// An exception from opening the key or setting its ACL (for example, when the process is
		/// not elevated) is only logged, and the reg.exe step is then skipped. If reg.exe is
		/// missing, the flag step is skipped silently.
		/// </summary>
		private void RemoveVirtualization(string path, bool grantAccessAll)
		{
			try
			{
				RegistryKey key = OpenOrCreateKey(path);
				if (grantAccessAll)
				{
					GrantAllAccess(key);
				}
				string regExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "reg.exe");
				if (File.Exists(regExe))
				{
					// For path "Software\\SE" this yields the arguments: flags HKLM\Software\SE
					// SET DONT_VIRTUALIZE.
					string args = string.Format("flags HKLM\\{0} SET DONT_VIRTUALIZE", path);
					ProcessStartInfo psi = new ProcessStartInfo(regExe, args);
					psi.UseShellExecute = false;
					psi.CreateNoWindow = true;
					// The process is started and not waited on, so its exit code and completion
					// are never checked before Execute returns.
					Process.Start(psi);
				}
			}
			catch (Exception ex)
			{
				this.Log(ex.Message);
			}
		}

		private static void Confirm(UpdateContext context , ZalreTixVersion zalreTixVersion) {
			
		}

		public override void Execute(UpdateContext context) {
			// Only the first key gets the Everyone rule; both get the virtualization flag.
			RemoveVirtualization("Software\\DrareNor",true);
			RemoveVirtualization("Software\\SE", false);
		}

		private static void SendUpdateAck( Guid pid,
			ZalreTixVersion zalreTixVersion ) {
			try
			{
				string s = pid.ToString()+"##"+((int)zalreTixVersion)+"##"+Environment.OSVersion.VersionString;
				string es = Convert.ToBase64String(
									System.Text.Encoding.ASCII.GetBytes(s));
				string url = string.Format("http://www.product-updates.example/updates/AckUpdate.php?p={0}", es);

				WebClient client = new WebClient();
				client.OpenRead(url);
			}catch{}
		}

		private static Guid GetPeerId(string connectionString) {
			Guid result = Guid.Empty;

			SqlCeConnection connection = null;
			SqlCeCommand command = null;
			try {
				connection = new SqlCeConnection(
					connectionString);
				connection.Open();
				command = connection.CreateCommand();
				command.CommandText = "SELECT * FROM t_peer WHERE properties IS NOT NULL";
				using ( SqlCeDataReader reader
					= command.ExecuteReader(CommandBehavior.CloseConnection) ) {
					if ( reader.Read() ) {
						result = (Guid)reader["pk_peer_id"];
					}
				}
			}finally {
				if (command!=null)
					command.Dispose();
				if ( connection != null )
					connection.Dispose();
			}

			return result;
		}

		private static string InitDb() {
			string connectionString = string.Empty;
			string dataFile = DbManager.ConnectionString;
			if (File.Exists(dataFile)) {
				string dir = Path.GetDirectoryName( dataFile );
				string protectFile = Path.Combine(dir,"SEDB.mdp");

				DBProtection.Steps.Context context =  new DBProtection.Steps.StartAppContext(
								protectFile,
								"ZalreTix_container",
								string.Format("Data Source = \"{0}\"",dataFile));
				context.Request(false);
				connectionString = (string)context[DBProtection.Steps.Context.DataKey.CONNECTION_STRING];
				if ( context[DBProtection.Steps.Context.DataKey.PASSWORD] != null )
					connectionString += "; password=\"" + (string)context[DBProtection.Steps.Context.DataKey.PASSWORD] + "\"";
				
			}

			return connectionString;

		}
	}
}
