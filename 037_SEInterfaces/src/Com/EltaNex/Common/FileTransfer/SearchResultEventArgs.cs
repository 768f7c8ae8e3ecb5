/*
 * Event data for search results returned by one peer. Each result row is a dictionary of string
 * fields.
 */
using System;
using System.Collections.Generic;

namespace Com.EltaNex.Common.FileTransfer
{
    public class SearchResultEventArgs : EventArgs
    {
        private readonly Guid _fpid;
        private readonly List<Dictionary<string, string>> _result;

        public SearchResultEventArgs(Guid fpid, List<Dictionary<string, string>> sr)
        {
            // An empty peer Guid is rejected like a null list, both with ArgumentNullException. An
            // empty list is accepted.
            if(fpid == Guid.Empty || sr == null)
                throw new ArgumentNullException();

            _fpid = fpid;
            _result = sr;
        }

        public Guid FromPeerId
        {
            get { return _fpid; }
        }

        public List<Dictionary<string, string>> Result
        {
            get { return _result; }
        }
    }
}
