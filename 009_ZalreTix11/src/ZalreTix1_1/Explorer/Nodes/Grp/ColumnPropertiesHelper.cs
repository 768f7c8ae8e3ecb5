/*
 * Holds fixed column lists and per-column layout (alignment and width) for two list kinds: user
 * lists and folder content lists. Each column list is paired with a property method that a node
 * calls once per column. A column that the property method does not match gets fallback values.
 */
using Com.EltaNex.Common.UI.NextUI;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalreTix1_1.Explorer.Nodes.Grp
{
    public static class ColumnPropertiesHelper
    {
        /// <summary>
        /// The columns of the contacts and group members lists.
        /// </summary>
        public static IList<UIColumnType> GetUsersColumns()
        {
            return new List<UIColumnType> { UIColumnType.NAME, UIColumnType.DISPLAY_PATH };
        }

        /// <summary>
        /// The columns of a folder's content: the ones its documents give a value to.
        /// </summary>
        public static IList<UIColumnType> GetFolderColumns()
        {
            return new List<UIColumnType> { UIColumnType.NAME, UIColumnType.FILE_SIZE, UIColumnType.FILE_VERSION, UIColumnType.UPDATER, UIColumnType.MODIFY_DATE, UIColumnType.FULL_PATH };
        }

        public static UIColumnProperty GetUsersColumnProperty(UIColumnType colType)
        {
            // Any column other than NAME and DISPLAY_PATH gets width 0, and its TextAlign is left
            // at the UIColumnProperty default.
            UIColumnProperty result = new UIColumnProperty();

            if (colType == UIColumnType.NAME)
            {
                result.TextAlign = HorizontalAlignment.Left;
                result.Width = 200;
            }
            else if (colType == UIColumnType.DISPLAY_PATH)
            {
                result.TextAlign = HorizontalAlignment.Center;
                result.Width = 300;
            }
            else
            {
                result.Width = 0;
            }

            return result;
        }

        public static UIColumnProperty GetFolderColumnProperty(UIColumnType colType)
        {
            UIColumnProperty result = new UIColumnProperty();

            // These defaults apply to every column the switch does not match. For example,
            // FILE_SIZE from GetFolderColumns matches no case, so it ends up Center with width 60.
            result.TextAlign = HorizontalAlignment.Center;
            result.Width = 60;

            switch (colType)
            {
                case UIColumnType.NAME:
                    result.TextAlign = HorizontalAlignment.Left;
                    result.Width = 200;
                    break;
                case UIColumnType.SIZE:
                    result.Width = 100;
                    break;
                case UIColumnType.DISPLAY_PATH:
                    result.Width = 0;
                    break;
                // LAST_SYNCED changes only the alignment and keeps the default width of 60.
                case UIColumnType.LAST_SYNCED:
                    result.TextAlign = HorizontalAlignment.Left;
                    break;
            }

            return result;
        }
    }
}
