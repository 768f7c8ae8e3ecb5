using System;
using System.Collections.Generic;
using System.IO;

namespace UpdaterInterfaces
{
	/// <summary>
	/// What the updater remembers between runs: the update address and the versions.
	/// </summary>
	public interface IUpdaterInfo
	{
		/// <summary>
		/// Read once from the file and kept in memory; changes reach the file only through Save.
		/// </summary>
		string UpdateURL { get; set; }
		string OldVersion { get; set; }
		string CurrentVersion { get; set; }
		void Save();
	}

	/// <summary>
	/// Kept in "updaterInfo.txt" beside the installed assemblies (the file the CopyUpdaterInfoFile
	/// action moves there), one "name=value" line per value.
	/// </summary>
	public class UpdaterInfo : IUpdaterInfo
	{
		public const string FILE_NAME = "updaterInfo.txt";

		private static UpdaterInfo instance;
		private static readonly object sync = new object();

		private readonly string m_file;
		private string m_updateURL;
		private string m_oldVersion;
		private string m_currentVersion;

		private UpdaterInfo(string file)
		{
			m_file = file;
			// With no file yet, every value stays null until it is set and saved.
			if (!File.Exists(file))
				return;
			foreach (string line in File.ReadAllLines(file))
			{
				int sep = line.IndexOf('=');
				// Skips lines without '=' and lines with an empty name (sep 0). Only the first '='
				// splits, so "OldVersion = 1.2=x" gives "1.2=x". Unknown names are ignored.
				if (sep <= 0)
					continue;
				string value = line.Substring(sep + 1).Trim();
				switch (line.Substring(0, sep).Trim())
				{
					case "UpdateURL": m_updateURL = value; break;
					case "OldVersion": m_oldVersion = value; break;
					case "CurrentVersion": m_currentVersion = value; break;
				}
			}
		}

		public static IUpdaterInfo Get()
		{
			// The lock makes concurrent first calls build one instance, so the file is read only
			// once per process.
			lock (sync)
			{
				if (instance == null)
					instance = new UpdaterInfo(Path.Combine(Path.GetDirectoryName(typeof(UpdaterInfo).Assembly.Location), FILE_NAME));
				return instance;
			}
		}

		public string UpdateURL
		{
			get { return m_updateURL; }
			set { m_updateURL = value; }
		}

		public string OldVersion
		{
			get { return m_oldVersion; }
			set { m_oldVersion = value; }
		}

		public string CurrentVersion
		{
			get { return m_currentVersion; }
			set { m_currentVersion = value; }
		}

		public void Save()
		{
			// A null value is written as "name=" and reads back as an empty string, not null.
			File.WriteAllLines(m_file, new string[] {
				"UpdateURL=" + m_updateURL,
				"OldVersion=" + m_oldVersion,
				"CurrentVersion=" + m_currentVersion });
		}
	}
}
