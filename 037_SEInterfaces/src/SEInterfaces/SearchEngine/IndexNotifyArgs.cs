/*
 * Event data for an indexing notification: a message, the affected object, and whether an error
 * form should be shown. All three are set once by the constructor.
 */
using System;
using Com.EltaNex.Common.CalneDex;

namespace SEInterfaces.SearchEngine
{
    public class IndexNotifyArgs : EventArgs
    {
        private readonly string message;
        private readonly IFSObject seObject;
        private readonly bool showErrorForm;

        public IFSObject SeObject
        {
            get { return seObject; }
        }
        public string Message
        {
            get { return message; }
        }

        public bool ShowErrorForm
        {
            get { return showErrorForm; }
        }

        public IndexNotifyArgs(string message, IFSObject seObject, bool showErrorForm)
        {
            this.message = message;
            this.seObject = seObject;
            this.showErrorForm = showErrorForm;
        }
    }

}
