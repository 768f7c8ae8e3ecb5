/*
 * Event-argument types for folder and progress UI notifications. They all derive from
 * MultiUIEventArgs, which decides which interface a notification targets from a progress-bar key:
 * a negative key selects Explorer, anything else selects SEUI. Subclasses that take a key re-run
 * that choice whenever the key is set, while those built without one keep the SEUI default.
 * Several types expose a writable Stop flag, so a handler can write back to the code that raised
 * the event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Common.FolderService
{
    /// <summary>
    /// Base for the UI events in this file. UISource can be read and also reassigned directly.
    /// </summary>
    public class MultiUIEventArgs : EventArgs
    {
        private UISource uiSource;
        public UISource UISource
        {
            get { return uiSource; }
            set { uiSource = value; }
        }
        public MultiUIEventArgs()
        {
            // Without a key, the target defaults to SEUI.
            uiSource = UISource.SEUI;
        }
        /// <summary>
        /// The sign of the key chooses the target: -1 gives Explorer, while 0 or 5 give SEUI.
        /// </summary>
        protected void SetUISource(int keyProgressBar)
        {
            if (keyProgressBar < 0)
                uiSource = UISource.Explorer;
            else
                uiSource = UISource.SEUI;
        }
        public MultiUIEventArgs(int keyProgressBar)
        {
            SetUISource(keyProgressBar);
        }
    }

    public class RefreshElementUIArgs : MultiUIEventArgs
    {
        private readonly EnumRefreshWhere wher;
        private readonly Dictionary<Guid, string> lst;
        private readonly IGroup g;
        private readonly Dictionary<Guid, IFolder> lsparent;
        private readonly bool ParentOnl;
        public EnumRefreshWhere Where
        {
            get { return wher; }
        }

        public bool ParentOnly
        {
            get { return ParentOnl; }
        }
        /// <summary>
        /// The key only sets UISource. It is not stored, so this type has no KeyProgressBar.
        /// </summary>
        public RefreshElementUIArgs(EnumRefreshWhere where, Dictionary<Guid, IFolder> lsParent,
            Dictionary<Guid, string> ls, IGroup grp, bool parentOnly, int keyProgressBar)
            : base(keyProgressBar)
        {
            wher = where;
            ParentOnl = parentOnly;
            lsparent = lsParent;
            lst = ls;
            g = grp;
        }
        public Dictionary<Guid, IFolder> Parents
        {
            get { return lsparent; }
        }
        public Dictionary<Guid, string> Objects
        {
            get { return lst; }
        }
        public IGroup Group
        {
            get { return g; }
        }
    }

    /// <summary>
    /// Built without a key, so UISource stays SEUI until KeyProgressBar is assigned.
    /// </summary>
    public class ProgressBarPopArgs : MultiUIEventArgs
    {
        private int nbFiles;
        private ProgressBarTitle title;
        private string content;
        private bool stop = false;
        private int keyProgressBar;
        public bool Stop
        {
            get { return stop; }
            set { stop = value; }
        }
        public int KeyProgressBar
        {
            get { return keyProgressBar; }
            set 
            { 
                keyProgressBar = value;
                // Keeps UISource consistent with the new key. Assigning -1 switches it to
                // Explorer.
                SetUISource(keyProgressBar);
            }
        }
        public int NbFiles
        {
            get{return nbFiles;}
        }
        public ProgressBarTitle Title
        {
            get{return title;}
        }
        public string Content
        {
            get { return content; }
        }
        public ProgressBarPopArgs(ProgressBarTitle titl,string conten,int nb)
        {
            title = titl;
            content = conten;
            nbFiles = nb;
        }
    }
    /// <summary>
    /// No constructor or member here sets a key, so UISource stays SEUI unless it is assigned
    /// directly. Stop can be set by a handler.
    /// </summary>
    public class RightsEventArgs : MultiUIEventArgs
    {
        private readonly List<ISEObject> o;
        private readonly IPeer p;
        private bool stop = false;
        private readonly bool full;
        private readonly Com.EltaNex.Common.CalneDex.Permissions.RightsEventCauses cause;
        public List<ISEObject> Objects
        {
            get { return o; }
        }
        public bool LstObjectFull
        {
            get { return full; }
        }
        public IPeer peer
        {
            get { return p; }
        }
        public Com.EltaNex.Common.CalneDex.Permissions.RightsEventCauses Cause
        {
            get { return cause; }
        }
        public RightsEventArgs(List<ISEObject> ob,
           IPeer pe, bool lstObjectFull, Com.EltaNex.Common.CalneDex.Permissions.RightsEventCauses caus)
        {
            o = ob;
            p = pe;
            full = lstObjectFull;
            cause = caus;
        }
        public bool Stop
        {
            get
            {
                return stop;
            }
            set
            {
                stop = value;
            }
        }
    }
    /// <summary>
    /// The KeyProgressBar setter only stores the key and does not call SetUISource, so UISource
    /// stays SEUI whatever key is stored.
    /// </summary>
    public class ProgressBarEndArgs : MultiUIEventArgs
    {
        private int key;
        public int KeyProgressBar
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }
        public ProgressBarEndArgs()
        {
        }
    }
    /// <summary>
    /// Carries a message plus its format arguments. With params, omitting them gives an empty
    /// array.
    /// </summary>
    public class ExceptionEventArg : MultiUIEventArgs
    {
        private string message;
        private string[] names;
        public string Message
        {
            get
            {
                return message;
            }
        }
        public string[] Args
        {
            get
            {
                return names;
            }
        }
        private int key;
        public int KeyProgressBar
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
                // As in the other key setters, a negative key redirects the event to Explorer.
                SetUISource(key);
            }
        }
        public ExceptionEventArg(string msg, params string[] args)
        {
            message = msg;
            names = args;
        }
    }
    /// <summary>
    /// Wraps the object being added to a progress display. The key and Stop are set after
    /// construction, and the key updates UISource.
    /// </summary>
    public class ProgressBarAddArgs:MultiUIEventArgs
    {
        private ISEObject obj;
        private bool stop = false;
        public bool Stop
        {
            get
            {
                return stop;
            }
            set
            {
                stop=value;
            }
        }
        private int key;
        public int KeyProgressBar
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
                SetUISource(key);
            }
        }
        public ISEObject Object
        {
            get
            {
                return obj;
            }
        }
        public ProgressBarAddArgs(ISEObject o)
        {
            obj = o;
        }
    }
}
