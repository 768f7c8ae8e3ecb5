/*
 * Describes one update package (version, download URL, edition strings, working folders) and links
 * packages into a tree, where each node's dependencies are applied before the node itself.
 * AddDependency sets the child's parent pointer, and that pointer is how a node finds its
 * successor. GetFirstUpdateInfo, called on the root, descends to the deepest first dependency.
 * Each GetNextUpdateInfo call then asks the parent for the next node in a post-order walk that
 * ends with the root. UpdatesCount counts the whole tree from the root. The folder properties are
 * computed lazily and cached on first read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Com.DrareNor.Updater.Utils;

namespace Com.DrareNor.Updater.Model
{
    /// <summary>
    /// Define the update information objects.
    /// It contain the new version, update file URL, and a configuration parameter.
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Children applied before this node, in insertion order; AddDependency is the only method
        /// here that adds to it.
        /// </summary>
        private readonly List<UpdateInfo> _dependsOn;
        private string _config = string.Empty;
        private bool _isFirstUpdate = false;
        /// <summary>
        /// Null for the root or an unlinked node; GetNextUpdateInfo() and UpdatesCount walk up
        /// through it.
        /// </summary>
        private UpdateInfo _parent;
        private string _newVersion;
        private string _url;
        private string _appName;
        private string _currentConfig = "beta";
        private string _baseDir;
        private string _tmpDir;
        private string _saveDir;

        public UpdateInfo()
        {
            _dependsOn = new List<UpdateInfo>();
        }

        public void AddDependency(UpdateInfo ui)
        {
            if (ui != null)
            {
                // A child keeps one parent, so adding it under a second node repoints the parent
                // while the first list still holds it.
                ui._parent = this;
                _dependsOn.Add(ui);
            }
        }

        public string NewVersion
        {
            get { return _newVersion; }
            set { _newVersion = value; }
        }

        public string URL
        {
            get { return _url; }
            set { _url = value; }
        }

        public string Configuration
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// Uses the same backing field as Configuration, so setting either changes both.
        /// </summary>
        public string ServerConfiguration
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// Edition of the installed program; "beta" until the updater reads it from the server
        /// assembly.
        /// </summary>
        public string CurrentConfiguration
        {
            get { return _currentConfig; }
            set { _currentConfig = value; }
        }

        public string ApplicationName
        {
            get { return _appName; }
            set { _appName = value; }
        }

        /// <summary>
        /// Installation folder: the folder of the updater.
        /// </summary>
        public string BaseDir
        {
            get { return _baseDir ?? (_baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)); }
            set { _baseDir = value; }
        }

        /// <summary>
        /// Folder the package is unpacked into.
        /// </summary>
        public string TmpDir
        {
            // Built from BaseDir at first read; changing BaseDir afterwards does not move it.
            get { return _tmpDir ?? (_tmpDir = Path.Combine(BaseDir, "tmpUpdate")); }
            set { _tmpDir = value; }
        }

        /// <summary>
        /// Folder the replaced files are saved into, one per update.
        /// </summary>
        public string CurrentSaveDir
        {
            // The timestamp is taken at the first read and cached, so every later read on this
            // instance names the same folder.
            get { return _saveDir ?? (_saveDir = Path.Combine(BaseDir, String.Format("Save_{0:yyyyMMddTHHmmss}", DateTime.Now))); }
            set { _saveDir = value; }
        }

        public bool IsFirstUpdate
        {
            get { return _isFirstUpdate; }
        }

        public UpdateInfo GetFirstUpdateInfo()
        {
            UpdateInfo ui = GetNextUpdateInfo(null);
            ui._isFirstUpdate = true;
            return ui;
        }

        public UpdateInfo GetNextUpdateInfo()
        {
            return _parent == null ? null : _parent.GetNextUpdateInfo(this);
        }

        public bool IsLastUpdate
        {
            // True for a node with no parent, which in a linked tree is the root, visited last.
            get { return (null == GetNextUpdateInfo()); }
        }

        /// <summary>
        /// Post-order successor lookup. With children A (which has child A1) and B under root R,
        /// the order is A1, A, B, R: null gives A1, after A1 gives A, after A gives B, after B
        /// gives R.
        /// </summary>
        private UpdateInfo GetNextUpdateInfo(UpdateInfo lastUpdateInfo)
        {
            if (lastUpdateInfo == null && _dependsOn.Count > 0) return _dependsOn[0].GetNextUpdateInfo(null);
            for (int i = 0; i < _dependsOn.Count; i++)
            {
                if (i < _dependsOn.Count - 1 && _dependsOn[i] == lastUpdateInfo) return _dependsOn[i + 1].GetNextUpdateInfo(null);
            }
            // Reached by a leaf, and when lastUpdateInfo was the last child or is not a child at
            // all.
            return this;
        }

        public int UpdatesCount
        {
            get { return _parent == null ? MyUpdatesCount : _parent.UpdatesCount; }
        }

        private int MyUpdatesCount
        {
            get
            {
                // Each node counts itself, so the tree A1, A, B, R gives 4.
                int cnt = 1;
                foreach (var ui in _dependsOn) cnt += ui.MyUpdatesCount;
                return cnt;
            }
        }

    }
}
