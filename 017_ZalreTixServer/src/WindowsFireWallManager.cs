/*
 * Checks whether the Windows firewall lets ZalreTix.exe through, and on request runs
 * ZalreTix.Admin.exe --openFw to open it. PassThrough resets RetryLater on every read, so
 * RetryLater is meaningful only after PassThrough. UnBlock waits for the admin tool to exit, sets
 * IsUnBlocked and raises the unblock event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using ZalreTix.Admin.Firewall;

namespace ZalreTix.Server
{
	internal class WindowsFireWallManager:FireWallManager
	{
		private bool retryLater;

		public override bool RetryLater
		{
			get
			{
				return retryLater;
			}
		}

		public override bool PassThrough
		{
			get
			{
				try
				{
					bool result = false;
					retryLater = false;
					if (FirewallManager.FirewallEnabled)
					{
						bool? entryExists = FirewallManager.EntryExists(
							Path.Combine(
							Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
							"ZalreTix.exe"));
						// Null means the entry's state is unknown, so traffic is allowed for now
						// and a recheck is requested.
						if (entryExists == null)
						{
							retryLater = true;
							result = true;
						}
						else if (entryExists.Value)
							result = true;
						else
							result = false;
					}
					else
						result = true;
					return result;
				}
				catch (Exception ex)
				{
					// Any failure is handled like an unknown entry: let traffic through and retry
					// later.
					Trace.WriteLine("Unexpected Fwl Ex: " + ex);
					retryLater = true;
					return true;
				}
			}
		}

		private bool isUnBlocked;

		public override bool IsUnBlocked
		{
			get { return isUnBlocked; }
		}

		public override void UnBlock(object state)
		{
			try
			{
				ProcessStartInfo start = new ProcessStartInfo(Path.Combine(
					Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
					"ZalreTix.Admin.exe"),
					"--openFw");
				// Versions above major 5 always request elevation; older ones request it only for
				// non-administrators.
				if (Environment.OSVersion.Version.Major > 5)
					start.Verb = "runas";
				else
				{
					WindowsIdentity identity = WindowsIdentity.GetCurrent();
					// admin rights cannot be acquired silently so pop admin logon dialog
					if (identity != null)
					{
						WindowsPrincipal principal = new WindowsPrincipal(identity);
						// check current thread identity is admin or not
						if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
						{
							start.Verb = "runas";
						}
					}
				}
				start.UseShellExecute = true;
				start.CreateNoWindow = true;
				Process process = Process.Start(start);
				if (process != null)
					process.WaitForExit();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
			finally
			{
				// Set even when the launch fails, so IsUnBlocked records an attempt, not an open
				// firewall.
				isUnBlocked = true;
			}
			OnFireWallUnBlock(EventArgs.Empty);
		}
	}
}
