/*
 * Contract that returns transfer details as a string-keyed dictionary for two Guids.
 */
namespace Com.DrareNor.Common.P2P
{
    using System;
    using System.Collections.Generic;

    public interface ITransferInfoProvider
    {
        Dictionary<string, object> GetTransferInfo(Guid gid, Guid cid, bool complete);
    }
}
