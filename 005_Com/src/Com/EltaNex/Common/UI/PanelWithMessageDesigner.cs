using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Com.EltaNex.Common.UI
{
    /// <summary>
    /// Designer for PanelWithMessage control.
    /// it actually overrides the ControlDesigner code to allow design of the innerPanel part.
    /// </summary>
    public class PanelWithMessageDesigner : ParentControlDesigner
    {
        private IDesignerHost designerHost;
        private PanelWithMessage pwm;
        public override void Initialize(IComponent component)
        {
			base.Initialize (component);
            // The cast yields null for anything other than PanelWithMessage, and the calls below
            // then throw.
            pwm = component as PanelWithMessage;

            // enable designer for the InnerPanel (innervisible control)
            EnableDesignMode(pwm.ContainerControl, "Container");

            // Kept for InternalControlDesigner, which looks up the designer of Panel2 through the
            // host.
            this.designerHost =
                (System.ComponentModel.Design.IDesignerHost)component.Site.GetService(typeof(System.ComponentModel.Design.IDesignerHost));            
        }

        /// <summary>
        /// With the normal .NET designer, even if we map designer with an inner control
        /// we always get the outter control as designer root.
        /// Then by passing the inner control as the parent container for our component, we redirect paint/draw on this control.
        /// </summary>
        protected override Control GetParentForComponent(IComponent component)
        {
            // Components dropped on the control in the designer are parented to Panel2, not to the
            // outer control.
            return pwm.ContainerControl;
        }

        /// <summary>
        /// Prevents any control from being parented directly to the component.
        /// </summary>
        /// <returns>always false</returns>
        /// <seealso cref="System.Windows.Forms.Design.ControlDesigner"/>
        public override bool CanParent(Control control)
        {
            // Together with GetParentForComponent, this keeps controls from being parented to the
            // outer control.
            return false;
        }

        /// <summary>
        /// Forbids dragging of usual controls but allow dragging of components
        /// </summary>
        protected override void OnDragEnter(DragEventArgs de)
        {
            // Not calling the base method makes every drag over the outer control show the no-drop
            // effect.
            de.Effect = DragDropEffects.None;
        }        

        /// <summary>
        /// override that allows to create child designer when a child component is added to design.
        /// </summary>
        /// <returns>number of control that are internal to object designer (generaly 1)</returns>
        /// <seealso cref="System.Windows.Forms.Design.ControlDesigner.NumberOfInternalControlDesigners"/>
        public override int NumberOfInternalControlDesigners()
        {
            // Must agree with InternalControlDesigner, which serves only one internal control.
            return 1;
        }
    
        /// <summary>
        /// overrides default method to return the control designer for the inners controlls.
        /// We use our designerHost to get the designer since we could not configure the inner components as having our container as parent.
        /// This allow the desired effect that these component have no parent, and will be serialized correctly (through InnerPanel SetProperty)
        /// </summary>
        /// <param name="internalControlIndex">index of internal control wich designer is needed. Should be 0 in our custom controls.</param>
        /// <returns>dsigner of the inner control</returns>
        /// <seealso cref="System.Windows.Forms.Design.ControlDesigner.NumberOfInternalControlDesigners"/>
        public override ControlDesigner InternalControlDesigner(int internalControlIndex)
        {
            // The index is ignored, so every index returns the designer of Panel2. The result is
            // null if the host has no ControlDesigner for it.
            return designerHost.GetDesigner(pwm.ContainerControl) as ControlDesigner;
        }    
    }
}
