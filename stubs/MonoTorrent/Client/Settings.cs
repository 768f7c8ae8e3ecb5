// Stand-in for MonoTorrent.Client settings (a private MonoTorrent fork no registry serves): the engine
// and per-torrent settings the callers read and set.
using System;
using MonoTorrent.Client.Encryption;

namespace MonoTorrent.Client
{
    public class EngineSettings
    {
        public int ListenPort { get; set; }
        public string SavePath { get; set; }
        public string TmpPath { get; set; }
        public EncryptionType MinEncryptionLevel { get; set; }
        public int GlobalMaxConnections { get; set; }
        public int GlobalMaxHalfOpenConnections { get; set; }
        /// <summary>KiB/s, 0 for no limit.</summary>
        public int GlobalMaxUploadSpeed { get; set; }
        /// <summary>KiB/s, 0 for no limit.</summary>
        public int GlobalMaxDownloadSpeed { get; set; }

        public static EngineSettings DefaultSettings()
        {
            return new EngineSettings
            {
                ListenPort = 52138,
                SavePath = Environment.CurrentDirectory,
                TmpPath = System.IO.Path.GetTempPath(),
                MinEncryptionLevel = EncryptionType.None,
                GlobalMaxConnections = 150,
                GlobalMaxHalfOpenConnections = 5,
            };
        }

        /// <summary>Takes every value of <paramref name="other"/> (the same object is left as is).</summary>
        public void UpdateWith(EngineSettings other)
        {
            if (other == null || other == this)
                return;
            ListenPort = other.ListenPort;
            SavePath = other.SavePath;
            TmpPath = other.TmpPath;
            MinEncryptionLevel = other.MinEncryptionLevel;
            GlobalMaxConnections = other.GlobalMaxConnections;
            GlobalMaxHalfOpenConnections = other.GlobalMaxHalfOpenConnections;
            GlobalMaxUploadSpeed = other.GlobalMaxUploadSpeed;
            GlobalMaxDownloadSpeed = other.GlobalMaxDownloadSpeed;
        }
    }

    public class TorrentSettings
    {
        public int MaxConnections { get; set; }
        /// <summary>KiB/s, 0 for no limit.</summary>
        public int MaxUploadSpeed { get; set; }
        /// <summary>KiB/s, 0 for no limit.</summary>
        public int MaxDownloadSpeed { get; set; }
        /// <summary>Whether pieces already on disk are trusted on start (else the file is hashed).</summary>
        public bool FastResumeEnabled { get; set; }

        public static TorrentSettings DefaultSettings()
        {
            return new TorrentSettings { MaxConnections = 60, FastResumeEnabled = true };
        }
    }
}
