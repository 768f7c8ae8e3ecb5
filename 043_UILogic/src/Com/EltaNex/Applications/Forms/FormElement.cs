/*
 * Wraps a non-null IFSObject as an IUIElement tree node that always reports itself as a group,
 * shows the object's name as its text, and shows a description as secondary text when the object
 * is an IGroup or IPeer.
 */
using System;
using Com.EltaNex.UI;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.CalneDex;

namespace Com.EltaNex.Applications.Forms
{
    public partial class FormElement : IUIElement
    {
        private readonly IFSObject seObj;

        public FormElement(IFSObject o)
        {
            // Rejecting null here means every getter below can read seObj without a check.
            if (o == null) throw new ArgumentNullException();
            seObj = o;
        }
        #region IUIElement Members

        public NodeType Type
        {
            get { return NodeType.Group; }
        }

        public ISEObject Object
        {
            get
            {
                return seObj;
            }
        }

        public string Text
        {
            get { return seObj.Name; }
        }

        public string Text2
        {
            get
            {
                // The description is read only for groups and peers; any other object type gets an
                // empty secondary text rather than null.
                if (seObj is Com.EltaNex.Common.GroupService.IGroup)
                    return (seObj as Com.EltaNex.Common.GroupService.IGroup).Description;
                else if (seObj is Com.EltaNex.Common.PeerService.IPeer)
                    return (seObj as Com.EltaNex.Common.PeerService.IPeer).Description;
                else
                    return string.Empty;
            }
        }

        #endregion
    }
}
