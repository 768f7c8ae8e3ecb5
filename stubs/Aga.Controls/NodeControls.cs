// Stand-in for Aga.Controls.Tree.NodeControls (see TreeViewAdv.cs).
using System.Windows.Forms;

namespace Aga.Controls.Tree.NodeControls
{
    public abstract class NodeControl
    {
        private int column;
        private IToolTipProvider toolTipProvider;

        public int Column
        {
            get { return this.column; }
            set { this.column = value; }
        }

        public IToolTipProvider ToolTipProvider
        {
            get { return this.toolTipProvider; }
            set { this.toolTipProvider = value; }
        }
    }

    /// <summary>
    /// A control showing the property DataPropertyName of the node's object.
    /// </summary>
    public abstract class BindableControl : NodeControl
    {
        private string dataPropertyName;

        public string DataPropertyName
        {
            get { return this.dataPropertyName; }
            set { this.dataPropertyName = value; }
        }

        public object GetValue(TreeNodeAdv node)
        {
            if (node.Tag == null || string.IsNullOrEmpty(this.dataPropertyName)) return null;
            System.Reflection.PropertyInfo property = node.Tag.GetType().GetProperty(this.dataPropertyName);
            return property != null ? property.GetValue(node.Tag, null) : null;
        }
    }

    /// <summary>
    /// This shows nothing in this stub, whereas the library's NodeIcon draws the image its bound
    /// property yields.
    /// </summary>
    public class NodeIcon : BindableControl
    { }

    public class NodeTextBox : BindableControl
    {
        private HorizontalAlignment textAlign;

        public HorizontalAlignment TextAlign
        {
            get { return this.textAlign; }
            set { this.textAlign = value; }
        }
    }
}
