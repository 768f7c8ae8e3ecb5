using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ZalreTix.Remote.Plugin
{
    using ZalreTix.Common.Plugin;
    using ZalreTix.Remote.Server;

    /// <summary>
    /// Finds the plug-ins: the assemblies of the Plugins folder beside the program, each public
    /// class of theirs that implements IPlugin (run inside the server) or IConfigurationPlugin (a
    /// settings page of the client).
    /// </summary>
    public static class PluginsManager
    {
        private static readonly List<IPlugin> plugins = new List<IPlugin>();

        /// <summary>
        /// Folder the plug-in assemblies are read from.
        /// </summary>
        public static string PluginsDirectory
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"); }
        }

        /// <summary>
        /// Creates the server plug-ins; true when there is at least one.
        /// </summary>
        public static bool InitAllPlugins()
        {
            lock (plugins)
            {
                if (plugins.Count == 0)
                    plugins.AddRange(CreateAll<IPlugin>());
                return plugins.Count > 0;
            }
        }

        /// <summary>
        /// Hands the server to each plug-in and starts it; a plug-in that fails is left out.
        /// </summary>
        public static void LoadAllPlugins(RemoteServer server)
        {
            lock (plugins)
            {
                foreach (IPlugin plugin in plugins.ToArray())
                {
                    try
                    {
                        plugin.Init(server);
                        plugin.Load();
                        Trace.WriteLine("Plugin loaded: " + plugin.Name);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Plugin " + plugin.Name + " failed to load: " + ex);
                        plugins.Remove(plugin);
                    }
                }
            }
        }

        /// <summary>
        /// Stops and releases every plug-in.
        /// </summary>
        public static void UnloadAllPlugins()
        {
            lock (plugins)
            {
                foreach (IPlugin plugin in plugins)
                {
                    try
                    {
                        plugin.Unload();
                        plugin.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Plugin " + plugin.Name + " failed to unload: " + ex);
                    }
                }
                plugins.Clear();
            }
        }

        /// <summary>
        /// The settings pages of the plug-ins, each given the server's initializer.
        /// </summary>
        public static List<IConfigurationPlugin> GetConfigurationPlugins(IXInitializer initializer)
        {
            List<IConfigurationPlugin> list = CreateAll<IConfigurationPlugin>();
            foreach (IConfigurationPlugin plugin in list)
                plugin.Initializer = initializer;
            return list;
        }

        private static List<T> CreateAll<T>() where T : class
        {
            List<T> list = new List<T>();
            if (!Directory.Exists(PluginsDirectory)) return list;

            foreach (string file in Directory.GetFiles(PluginsDirectory, "*.dll"))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                    {
                        if (!type.IsAbstract && typeof(T).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                            list.Add((T)Activator.CreateInstance(type));
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Plugin assembly " + file + " not loaded: " + ex);
                }
            }
            return list;
        }
    }
}
