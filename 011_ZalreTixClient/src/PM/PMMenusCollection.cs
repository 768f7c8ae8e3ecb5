/*
 * A list of menus whose ToString shows only the enabled ones, one per line, indented by two tabs.
 * Empty returns a new collection on each call.
 */
using System.Text;

namespace ZalreTix.Client.PM
{
    public class PMMenusCollection : System.Collections.ObjectModel.Collection<PMMenu>
    {
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (PMMenu m in this)
            {
                if (m.Enabled)
                    sb.AppendLine("\t\t" + m);
            }
            return sb.ToString();
        }

        public static PMMenusCollection Empty
        {
            get { return new PMMenusCollection(); }
        }
    }
}
