/*
 * Abstract base that holds the actions-file path, which the constructor checks is non-empty.
 * GetParser is the factory used by UpdateActionFactory, and it returns the text-line parser.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UpdaterInterfaces;
using Com.EltaNex.Updater;
namespace UpdaterAction {
	public abstract class UpdaterActionsParser  : IUpdaterActionsParser {
		private string m_updaterActionsFile;
		public abstract IList<UpdaterActionInfo> Parse();

		protected string UpdaterActionsFile {
			get {
				return m_updaterActionsFile;
			}
		}
		protected UpdaterActionsParser(string updaterActionsFile) {
			// An empty string is rejected too, with ArgumentNullException.
			if ( string.IsNullOrEmpty(updaterActionsFile) )
				throw new ArgumentNullException("updaterActionsFile","updaterActionsFile parameter cannot be null");

			m_updaterActionsFile = updaterActionsFile;
		}

		public static IUpdaterActionsParser GetParser(string updaterActionsFile) {
			return new __Text_UpdaterActionsParser(updaterActionsFile);
		}
	}
}
