/*
 * Adds a Windows Firewall authorized-application entry for one program, taking the entry title and
 * executable path from a string array and passing all scopes and any IP version to
 * FirewallManager.
 */
using ZalreTix.Admin.Firewall;
using System.IO;
using System;

namespace ZalreTix.Admin.Commands
{
    //--openFw: Open Firewall for ZalreTix
    internal class OpenFirewallCmd : IAdminCommand
    {
        public void Execute(object state)
            {
                if (state == null || !(state is string[]))
                    throw new ArgumentException("state");
                string[] args = state as string[];

                // Requires a non-empty title in args[0] and the path of an existing file in
                // args[1]; otherwise it throws before touching the firewall.
                if (args.Length < 2 ||
                    string.IsNullOrEmpty(args[1]) || !File.Exists(args[1]) ||
                    string.IsNullOrEmpty(args[0]))
                {
                    throw new ArgumentException("state");
                }

                FirewallManager.AuthorizeApplication(args[0],args[1],NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_ALL,NetFwTypeLib.NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY);
            }
        }
    }
