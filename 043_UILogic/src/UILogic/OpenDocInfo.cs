using System;
using System.Collections.Generic;
using System.IO;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.DocumentService;
using SEInterfaces.UILogic;

namespace UILogic
{
    /// <summary>
    /// A document (or release) opened in an outside program: its object and file, the window that
    /// asked, whether it was opened read-only, the watcher of the program (Handler), the
    /// releases merged into it, and the file's state to tell on close whether it changed.
    /// </summary>
    public class OpenDocInfo
    {
        private readonly IFSObject obj;
        private readonly string path;
        private readonly DateTime openTime;
        private readonly List<IRelease> mergedObjects = new List<IRelease>();
        private DateTime savedWriteTime;

        internal readonly IntPtr parentHandle;
        internal bool readOnly;
        internal AfterCloseCallBack afterCloseCallBack;

        public OpenDocInfo(IFSObject obj, string path, DateTime openTime, IntPtr parentHandle)
        {
            this.obj = obj;
            this.path = path;
            this.openTime = openTime;
            this.parentHandle = parentHandle;
            this.SaveMergeState();
        }

        public IFSObject Object { get { return this.obj; } }
        public string Path { get { return this.path; } }
        public DateTime OpenTime { get { return this.openTime; } }
        public object Handler { get; set; }
        public IList<IRelease> MergedObjects { get { return this.mergedObjects; } }
        public bool IsMerge { get { return this.mergedObjects.Count > 0; } }

        public void AddMergedObjects(IEnumerable<IRelease> releases)
        {
            if (releases != null)
                this.mergedObjects.AddRange(releases);
        }

        /// <summary>
        /// Takes the file as it is now as the state compared on close.
        /// </summary>
        public void SaveMergeState()
        {
            this.savedWriteTime = File.Exists(this.path) ? File.GetLastWriteTimeUtc(this.path) : DateTime.MinValue;
        }

        /// <summary>
        /// True when the file was written since the saved state.
        /// </summary>
        public bool DocumentChanged
        {
            get { return File.Exists(this.path) && File.GetLastWriteTimeUtc(this.path) != this.savedWriteTime; }
        }
    }
}
