/*
 * Checks whether a folder can be used as the SE data location: the directory must exist and
 * contain SEDB.sdf. When it cannot, an explanatory message is returned through the out parameter.
 */
using System;
using System.IO;
using Com.EltaNex.Common.Localization;
using ZalreTix.Remote.Server;
using ZalreTix.Server.State;

namespace ZalreTix.Server
{
    public class XPathSelector : XBaseService, IXPathSelector
	{
		#region .Ctor
		public XPathSelector(IServerStateContext context) : base(context)
		{ }
		#endregion

		#region IXPathSelector Members

		public bool IsSEPathValid(string sePath, out string message)
		{
			bool isValid = true;
			message = String.Empty;

			if (!Directory.Exists(sePath))
			{
				// This branch returns the raw key text, while a missing database file gets a
				// localized message.
				message = "Error.DirectoryNotExists";
				isValid = false;
			}
			else
			{
				string dbPath = Path.Combine(sePath, "SEDB.sdf");
				if (!File.Exists(dbPath))
				{
					isValid = false;
					message = LocalizedString.Get("Error.CEDatabaseNotExist", "SEDB.sdf",sePath);
				}
			}

			return isValid;
		}

		#endregion

	}
}
