using System;
using System.Collections.Generic;

namespace UpdaterInterfaces
{
	/// <summary>
	/// Keys of the values the updater hands to its actions. The engines and the actions spell
	/// them differently; each spelling names the same entry.
	/// </summary>
	public enum UpdateContextItem
	{
		UpdateActionsFile,
		UpdaterActionsFileName = UpdateActionsFile,
		UpdaterActionsFilePath = UpdateActionsFile,
		InstallPath,
		SoftwareInstallationRoot = InstallPath,
		ZalreTixInstallFolder = InstallPath,
		UpdaterFilesPath = InstallPath,
		ParentForm,
		UpdaterOwnerForm = ParentForm
	}

	/// <summary>
	/// Values shared by the updater and its actions; an unknown key reads as null.
	/// </summary>
	public class UpdateContext
	{
		private readonly Dictionary<UpdateContextItem, object> m_items = new Dictionary<UpdateContextItem, object>();

		public object this[UpdateContextItem item]
		{
			get
			{
				object value;
				return m_items.TryGetValue(item, out value) ? value : null;
			}
		}

		public void SetItem(UpdateContextItem item, object value)
		{
			m_items[item] = value;
		}
	}

	/// <summary>
	/// One line of the actions file: assembly name, class name, stop on error, description.
	/// </summary>
	public class UpdaterActionInfo
	{
		private readonly string m_assemblyFile;
		private readonly string m_className;
		private readonly bool m_stopOnError;
		private readonly string m_description;

		public UpdaterActionInfo(string assemblyFile, string className, bool stopOnError, string description)
		{
			m_assemblyFile = assemblyFile;
			m_className = className;
			m_stopOnError = stopOnError;
			m_description = description;
		}

		public string AssemblyFile { get { return m_assemblyFile; } }
		public string ClassName { get { return m_className; } }
		public bool StopOnError { get { return m_stopOnError; } }
		public string Description { get { return m_description; } }
	}

	public interface IUpdaterActionsParser
	{
		IList<UpdaterActionInfo> Parse();
	}
}
