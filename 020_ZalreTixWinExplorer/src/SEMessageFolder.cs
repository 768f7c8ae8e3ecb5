/*
 * A shell folder entry that shows a fixed message as its display name, file name and one column
 * value. It counts as valid only while the remote helper reports that a remote connection cannot
 * be made. Opening it shows a StartZalreTixView rooted at its parent folder.
 */
using System;
using GalleNia.EZNamespaceExtensions;
using System.IO;
using ZalreTixWinExplorer.Helper.View;

namespace ZalreTixWinExplorer
{
    public class SEMessageFolder : NSEFolder
    {
        private readonly string m_message;
        /// <summary>
        /// Shared by every instance and read only in IsValid.
        /// </summary>
        private static readonly SERemoteHelper remoteHelper = SERemoteHelper.Get();
        internal SEMessageFolder(string message) : base()
        {
            this.m_message = message;
        }
        public override void Serialize(BinaryWriter writer)
        {
            // The integer is written before the message, so a reader must consume it first, in the
            // same order.
            writer.Write(16);
            writer.Write(m_message);
        }

        public override bool IsValid()
        {
            return !remoteHelper.CanRemoteConnect;
        }

        public override string GetDisplayName()
        {
            return m_message; 
        }

        public override FileDescriptor GetFileDescriptor()
        {
            FileDescriptor data = new FileDescriptor();
            data.Attributes = FileAttributes.Directory;
            data.FileName = m_message;
            // All three timestamps take the moment the descriptor is built, so they change on
            // every call.
            data.CreationTime = DateTime.Now;
            data.LastAccessTime = data.CreationTime;
            data.LastWriteTime = data.LastAccessTime;
            return data;
        }

        public override object GetColumnValue(ShellColumn column)
        {
            // Every column other than property identifier 10 yields an empty string.
            object obj = string.Empty;
            if (column.PropertyIdentifier == 10)
                obj = this.m_message;

            return obj;
        }

        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            e.IconExtractMode = IconExtractMode.FileOrRes;
            // The icon comes from the system directory's Shell32.dll rather than from this
            // assembly.
            e.IconFile = Path.Combine(Environment.SystemDirectory, "Shell32.dll");
            e.IconIndex = -5;
        }

        public override NSEShellView GetCustomView()
        {
            return new StartZalreTixView() { RootFolder = base.ParentFolder };
        }
    }
}
