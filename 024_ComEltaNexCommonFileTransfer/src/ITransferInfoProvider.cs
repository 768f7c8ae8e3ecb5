/*
 * Declares a source of transfer properties for a content in a group, returned as a name-to-value
 * map.
 */
using System;	
using System.Collections.Generic;
using Com.EltaNex.Common.FileTransfer.Message;

namespace Com.EltaNex.Common.FileTransfer
{
	public interface ITransferInfoProvider
	{
		Dictionary<string, object> GetTransferInfo(Guid gid, Guid cid, bool complete);
	}
}
