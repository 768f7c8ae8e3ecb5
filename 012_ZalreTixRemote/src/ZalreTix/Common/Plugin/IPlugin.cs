using System;

using ZalreTix.Remote.Server;

namespace ZalreTix.Common.Plugin
{
    /// <summary>
    /// Represents a plugin that can be loaded into the server.
    /// </summary>
    public interface IPlugin : IEventListener, IDisposable
    {
        /// <summary>
        /// Triggered when an error occured in the plugin.
        /// </summary>
        event EventHandler<ErrorMessageEventArgs> ErrorOccured;

        /// <summary>
        /// The name of the plugin.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Initializes the plugin with the provided server.
        /// </summary>
        /// <param name="srv"></param>
        void Init(RemoteServer srv);

        /// <summary>
        /// Request the plugin to load itself.
        /// </summary>
        void Load();

        /// <summary>
        /// Request the plugin to unload itself.
        /// </summary>
        void Unload();
    }
}
