/*
 * Creates a Windows Forms DataObject and receives the list of dragged items through ItemDrag.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace SEInterfaces.UILogic {
    public interface IDataObjectProvider {
        DataObject CreateDataObject();

        void ItemDrag(IList drags);
        
    }
}
