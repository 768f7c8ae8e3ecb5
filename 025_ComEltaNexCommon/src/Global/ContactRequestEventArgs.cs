/*
 * Carries a list of contact requests as event data; the list passed in is stored as given and
 * returned as the same instance, not a copy.
 */
using System;
using System.Collections.Generic;

namespace Com.EltaNex.Common.Global
{
    public class ContactRequestEventArgs : EventArgs
    {
        readonly List<ContactRequest> contactRequests;

        public ContactRequestEventArgs(List<ContactRequest> contactRequest)
        {
            contactRequests = contactRequest;
        }

        public List<ContactRequest> ContactRequests
        {
            get
            {
                return contactRequests;
            }
        }
    }
}
