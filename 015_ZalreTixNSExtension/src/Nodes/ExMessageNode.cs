/*
 * Shows a fixed text message as a folder with a custom start view instead of a normal listing. It
 * stays valid only while the explorer service connection is closed.
 */
using System.IO;
using ZalreTix.NSExtension.Helper.Cache;
using ZalreTix.NSExtension.Helper.Views;
using GalleNia.EZNamespaceExtensions;

namespace ZalreTix.NSExtension.Nodes
{
    public class ExMessageNode : NSEFolder
    {
        private readonly string message;
        public ExMessageNode(string message)
        {
            this.message = message;
        }

        #region Actions
        
        /// <summary>
        /// Becomes invalid as soon as the connection opens, so the message node is dropped once
        /// connected.
        /// </summary>
        public override bool IsValid()
        {
            return !ExplorerSrv.Instance.ConnectionOpened;
        }

        #endregion
        public override string GetDisplayName()
        {
            return message;
        }

        /// <summary>
        /// Column 10 shows the message. All other columns are empty.
        /// </summary>
        public override object GetColumnValue(ShellColumn column)
        {
            object result = string.Empty;
            if (column.PropertyIdentifier == 10)
                result = message;
            return result;
        }

        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            e.IconExtractMode = IconExtractMode.RelativePath;
            e.IconFile = Path.Combine(System.Environment.SystemDirectory, "Shell32.dll");
            e.IconIndex = -5;
        }

        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            return (NSEItemAttributes.IsFolder | NSEItemAttributes.Browsable);
        }
        /// <summary>
        /// The custom view is given this node's root folder.
        /// </summary>
        public override NSEShellView GetCustomView()
        {
           return new StartZalreTixView() { RootFolder = RootFolder };
        }
        /// <summary>
        /// Writes an integer tag followed by the message text. Any reader must consume them in that
        /// order.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(8);
            writer.Write(message);
        }
    }
}
