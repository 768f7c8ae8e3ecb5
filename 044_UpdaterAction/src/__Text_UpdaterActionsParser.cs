/*
 * Reads the actions file line by line and builds one UpdaterActionInfo for each valid line. A
 * missing file yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UpdaterInterfaces;
namespace UpdaterAction
{
	internal class __Text_UpdaterActionsParser : UpdaterActionsParser {
		public __Text_UpdaterActionsParser(string updaterActionsFile) : base(updaterActionsFile) {
		}

		public override IList<UpdaterInterfaces.UpdaterActionInfo> Parse() {
			List<UpdaterInterfaces.UpdaterActionInfo> actions = new List<UpdaterInterfaces.UpdaterActionInfo>();
			if ( File.Exists(UpdaterActionsFile)) {
				using (StreamReader reader = new StreamReader(UpdaterActionsFile)) {
					string line;
					while((line = reader.ReadLine())!=null) {
						// Lines are trimmed first, so indented comments and lines holding only
						// spaces are also skipped.
						line = line.Trim();
						if ( string.IsNullOrEmpty(line) )
							continue;
						if ( line.StartsWith("#") ) {
							continue;
						}

						string[] parts = line.Split(';');
						// A line must split into exactly four semicolon-separated fields; any
						// other count drops it silently.
						if ( parts.Length !=4 ) {
							continue;
						}

						bool stopOnError = false;
						int iStopOnError;
						// int.TryParse accepts surrounding spaces: " 2 " gives true, while "0",
						// "-1" or "yes" gives false.
						if ( int.TryParse(parts[2],out iStopOnError) )
							stopOnError = iStopOnError >0;

						// The first, second and fourth fields are trimmed; the parsed third field
						// supplies the flag.
						UpdaterActionInfo info = new UpdaterActionInfo(parts[0].Trim(), parts[1].Trim(), stopOnError, parts[3].Trim());
						actions.Add(info);
					}
				}
			}

			return actions;
		}
	}
}
