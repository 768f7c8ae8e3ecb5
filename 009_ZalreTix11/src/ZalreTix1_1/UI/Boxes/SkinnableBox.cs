/*
 * A skinnable form that hosts one embedded control. Setting Content places it at offset (2, 33)
 * and adds it to this form's controls. Form returns the box itself, so callers reach the window
 * through the container interface.
 */
using System.Windows.Forms;
using Com.EltaNex.UI;
using SEInterfaces.MsgBox.NewUI;

namespace ZalreTix1_1.UI.Boxes
{
    public partial class SkinnableBox : CustomUIControls.SkinnableForm, IDynamicFormContainer
    {
        #region members

        private Control content;

        public Form Form
        {
            get { return this; }
        }

        public Control Content
        {
            set
            {
                content = value;
                // A null value throws here, after the field has already been assigned.
                content.Location = new System.Drawing.Point(2, 33);
                this.Controls.Add(content);
            }
            get { return content; }
        }
        #endregion

        #region ctor

        public SkinnableBox()
        {
            InitializeComponent();
            this.Icon= ImageHelper.GetIcon("image.LogoSE");
        }
        #endregion ctor
    }
}
