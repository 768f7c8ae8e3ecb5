/*
 * Wraps the Windows Firewall COM API to read or toggle the current profile's enabled flag, check
 * for and add authorized-application entries, and add globally open ports. Each operation first
 * creates the firewall manager object from its CLSID; when that fails, the public members throw
 * UnauthorizedAccessException instead of returning null. New entries are created from COM ProgIDs,
 * filled in and then added to the current profile's collections. Failures inside those profile
 * calls are traced and reported through the return value rather than thrown.
 */
using System;
using NetFwTypeLib;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ZalreTix.Admin.Firewall
{
    public sealed class FirewallManager
    {
        // Fields

        private const string CLSID_FIREWALL_MANAGER = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";

        /// <summary>
        /// ProgIDs of the COM classes that are instantiated as new authorized-application and
        /// open-port entries before being added to the profile.
        /// </summary>
        private const string PROGID_AUTHORIZED_APPLICATION = "HNetCfg.FwAuthorizedApplication";
        private const string PROGID_OPEN_PORT = "HNetCfg.FWOpenPort";

        // Methods

        private static INetFwMgr GetFirewallManager()
        {
            // Checks the registry for the CLSID first, so an unregistered class gives null; any
            // creation error is traced and also gives null, and each caller decides how to react.
            try
            {
                // As CoCreateInstance: no class registered under HKEY_CLASSES_ROOT\CLSID, no manager.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + CLSID_FIREWALL_MANAGER))
                    if (key == null)
                        return null;
                Type objectType = Type.GetTypeFromCLSID(new Guid(CLSID_FIREWALL_MANAGER));
                return (Activator.CreateInstance(objectType) as INetFwMgr);
            }
            catch(Exception ex)
            {
                Trace.WriteLine("fwManager Error: " + ex);
                return null;
            }
        }

        // Properties

        /// <summary>
        /// Gets or sets the firewall enabled.
        /// </summary>
        /// <value>The firewall enabled.</value>
        public static bool FirewallEnabled
        {
            get
            {
                INetFwMgr fwManager = GetFirewallManager();

                if (fwManager == null)
                    throw new UnauthorizedAccessException("fwManager");

                try
                {
                    // If reading the profile fails, the getter traces the error and reports the
                    // firewall as enabled.
                    return fwManager.LocalPolicy.CurrentProfile.FirewallEnabled;
                }
                catch(Exception e)
                {
                    Trace.WriteLine("get Fw enabled error: " + e);
                    return true;
                }
            }
            set
            {
                INetFwMgr fwManager = GetFirewallManager();

                if (fwManager == null)
                    throw new UnauthorizedAccessException("fwManager");

                try
                {
                    fwManager.LocalPolicy.CurrentProfile.FirewallEnabled = value;
                }
                catch(Exception e)
                {
                    // A failed write is only traced; the caller gets no exception and no result.
                    Trace.WriteLine("set Fw enabled error: " + e);
                }
            }
        }

        // Méthodes

        /// <summary>
        /// Entries the exists.
        /// </summary>
        /// <param name="app">The app.</param>
        /// <returns></returns>
        public static bool? EntryExists(string app)
        {
            // Three-state result keyed by image path: the entry's Enabled flag when found, false
            // when absent, null when the lookup fails for another reason.
            INetFwMgr fwManager = GetFirewallManager();

            if (fwManager == null) throw new UnauthorizedAccessException("fwManager");

            try
            {
                INetFwAuthorizedApplication authApp =
                    fwManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Item(app);

                if (authApp != null)
                    return authApp.Enabled;
            }
            catch (FileNotFoundException)
            {
                // Item reports a missing entry as FileNotFoundException, which counts as plain
                // false rather than an error.
                return false;
            }
            catch(Exception e)
            {
                Trace.WriteLine("Entry not exists!\n " + e);
                return null;
            }

            return false;
        }

        /// <summary>
        /// Authorizes the application.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="applicationPath">The application path.</param>
        /// <returns></returns>
        public static bool? AuthorizeApplication(string title, string applicationPath)
        {
            // Convenience overload: all remote scopes and any IP version.
            return
                AuthorizeApplication(title, applicationPath, NET_FW_SCOPE_.NET_FW_SCOPE_ALL, NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY);
        }

        /// <summary>
        /// Builds an entry enabled from the start, adds it and returns EntryExists for the same
        /// path. True means the entry is stored and enabled, false means it was not found or the
        /// add failed, and null means the lookup could not decide.
        /// </summary>
        public static bool? AuthorizeApplication(string title, string applicationPath, NET_FW_SCOPE_ scope, NET_FW_IP_VERSION_ ipVersion)
        {
            Type appType = Type.GetTypeFromProgID(PROGID_AUTHORIZED_APPLICATION);
            INetFwAuthorizedApplication authApp = Activator.CreateInstance(appType) as INetFwAuthorizedApplication;

            if (authApp == null)
                throw new UnauthorizedAccessException("authorized_app_module");

            authApp.Name = title;
            authApp.ProcessImageFileName = applicationPath;
            authApp.Scope = scope;
            authApp.IpVersion = ipVersion;
            authApp.Enabled = true;

            INetFwMgr fwManager = GetFirewallManager();

            if (fwManager == null) throw new UnauthorizedAccessException("fwManager");

            try
            {
                fwManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(authApp);

                // Reads the entry back by its image path, so the result reflects what the profile
                // holds after Add.
                return EntryExists(authApp.ProcessImageFileName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("authorized_app_error: " + ex);
            }

            // Reached only when Add or the lookup throws.
            return false;
        }

        /// <summary>
        /// Adds a port entry and returns true once Add succeeds; unlike AuthorizeApplication it
        /// does not read the entry back.
        /// </summary>
        public static bool GloballyOpenPort(string title, int portNo, NET_FW_SCOPE_ scope,
            NET_FW_IP_PROTOCOL_ protocol, NET_FW_IP_VERSION_ ipVersion)
        {
            Type appType = Type.GetTypeFromProgID(PROGID_OPEN_PORT);
            INetFwOpenPort openPort = Activator.CreateInstance(appType) as INetFwOpenPort;

            if (openPort == null)
                throw new UnauthorizedAccessException("open_port_module");

            openPort.Name = title;
            openPort.Port = portNo;
            openPort.Scope = scope;
            openPort.Protocol = protocol;
            openPort.IpVersion = ipVersion;

            INetFwMgr fwManager = GetFirewallManager();

            if (fwManager == null) throw new UnauthorizedAccessException("fwManager");

            try
            {
                fwManager.LocalPolicy.CurrentProfile.GloballyOpenPorts.Add(openPort);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("global_open_error: " + ex);
                return false;
            }

            return true;
        }

    } // class
} // namespace
