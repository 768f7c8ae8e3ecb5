/*
 * Builds the WinForms DataObject for a drag and receives the list of dragged items.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public interface IDataObjectProvider
    {
        DataObject CreateDataObject();

        void ItemDrag(System.Collections.IList drags);
    }
}
