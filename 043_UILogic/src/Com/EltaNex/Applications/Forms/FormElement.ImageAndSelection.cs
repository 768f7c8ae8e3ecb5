using System.Collections;
using System.Drawing;
using Com.EltaNex.UI;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Applications.Forms
{
    /// <summary>
    /// The rest of the element a form shows (a group): its image, no parent, the object as the
    /// selection. The object is the one the element was built on.
    /// </summary>
    public partial class FormElement
    {
        ISEObject IUIElement.Object
        {
            get { return seObj; }
            set { throw new System.NotSupportedException(); }
        }

        public Image Image
        {
            get { return ImageHelper.GetBitmap("image.Groups"); }
        }

        public int ImageIndex
        {
            get { return -1; }
        }

        public IUIElement ParentElement
        {
            get { return null; }
        }

        public IList Selection
        {
            get { return new object[] { seObj }; }
        }
    }
}
