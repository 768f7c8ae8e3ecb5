using System.Collections.Generic;
using Com.DrareNor.Updater.Utils;

namespace Com.DrareNor.Updater.Model
{
    /// <summary>
    /// Define the update information objects.
    /// It contain the new version, update file URL, and a configuration parameter.
    /// </summary>
    public class UpdateInfo
    {
        private readonly List<UpdateInfo> _dependsOn;
        private string _config = string.Empty;
        private bool _isFirstUpdate = false;
        private UpdateInfo _parent;
        private string _newVersion;
        private string _url;

        public UpdateInfo()
        {
            _dependsOn = new List<UpdateInfo>();
        }

        public void AddDependency(UpdateInfo ui)
        {
            if (ui != null)
            {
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
            get { return (null == GetNextUpdateInfo()); }
        }

        private UpdateInfo GetNextUpdateInfo(UpdateInfo lastUpdateInfo)
        {
            if (lastUpdateInfo == null && _dependsOn.Count > 0) return _dependsOn[0];
            for (int i = 0; i < _dependsOn.Count; i++)
            {
                if (i < _dependsOn.Count - 1 && _dependsOn[i] == lastUpdateInfo) return _dependsOn[i + 1];
            }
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
                int cnt = 1;
                foreach (var ui in _dependsOn) cnt += ui.MyUpdatesCount;
                return cnt;
            }
        }

    }
}
