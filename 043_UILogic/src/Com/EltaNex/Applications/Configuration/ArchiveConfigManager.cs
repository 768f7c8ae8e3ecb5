/*
 * Holds the archive settings (message texts, auto-archive flags, target directory), reads and
 * writes them through the inherited GetItem/SetItem, and builds zip archives of document trees.
 * Every SetItem call goes through the override at the end, so each stored setting also raises
 * ItemSet. ArchiveAll picks the groups the local peer may read and hands them to Archive. Archive
 * walks each object with FindFilePaths into two parallel lists and passes them to
 * FileHelper.CreateZipFile. A static IsRunning flag stops a second ArchiveAll from starting while
 * one is active.
 */
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Windows.Forms;

using UILogic.ProgressBar;

using CustomUIControls;

using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.ToolBox;



using SEInterfaces.MsgBox;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Applications.Configuration
{
    /// <summary>
    /// Fixed payload for ItemSet: the name of the stored setting and its value after trimming.
    /// </summary>
    public class ItemSetEventArgs : EventArgs
    {
        private readonly string itemName;
        private readonly string itemValue;
        public string ItemName { get { return itemName; } }
        public string ItemValue { get { return itemValue; } }
        public ItemSetEventArgs(string itemName, string itemValue)
        {
            this.itemName = itemName;
            this.itemValue = itemValue;
        }
    }

    public class ArchiveConfigManager : BaseConfigManager
    {
        private static readonly ArchiveConfigManager manager = new ArchiveConfigManager();
        private static bool isRunning = false;
        /// <summary>
        /// Lock object for isRunning, so flag reads and writes from different threads are
        /// serialized.
        /// </summary>
        private static readonly object mLock = string.Empty;
        public static bool IsRunning { get { lock (mLock) { return isRunning; } } set { lock (mLock) { isRunning = value; } } }
        public static ArchiveConfigManager Instance { get { return manager; } }

        public event EventHandler<ItemSetEventArgs> ItemSet;
        protected virtual void OnItemSet(string itemName, string itemValue)
        {
            if (ItemSet != null)
                ItemSet(this, new ItemSetEventArgs(itemName, itemValue));
        }

        /// <summary>
        /// Private so the static Instance is the only object of this class.
        /// </summary>
        private ArchiveConfigManager()
        {
        }

        /// <summary>
        /// Gets or sets the last message
        /// </summary>
        /// <value>The last message</value>
        public string LastMessage
        {
            get { return GetItem("archive_message"); }
            set { SetItem("archive_message", value); }
        }

        /// <summary>
        /// Gets or sets the last error message
        /// </summary>
        /// <value>The last error message</value>
        public string LastErrorMessage
        {
            get { return GetItem("archive_error"); }
            set { SetItem("archive_error", value); }
        }

        public bool ArchiveAtStartUp
        {
            get
            {
                // if auto archiving enabled
                if (AutoArchivingEnabled)
                {
                    string value = GetItem("archive_startUp");
                    // Only "0", null or empty count as false; any other stored text, such as
                    // "yes", reads as true.
                    if ("0" == value || (String.IsNullOrEmpty(value))) return false; else return  true;
                }
                else
                {
                    // With auto archiving off, this reads false whatever value is stored.
                    return false;
                }
            }
            set
            {
                // With auto archiving off, writes are dropped silently.
                if (AutoArchivingEnabled)
                {
                    SetItem("archive_startUp", value ? "1" : "0");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [auto archiving enabled].
        /// </summary>
        /// <value><c>true</c> if [auto archiving enabled]; otherwise, <c>false</c>.</value>
        public bool AutoArchivingEnabled
        {
            get
            {
                string value = GetItem("archive_auto");
                if ("0" == value || (String.IsNullOrEmpty(value))) return false; else return true;
            }
            set { SetItem("archive_auto", value ? "1" : "0"); }
        }

        /// <summary>
        /// Collects the existing archive files before the new one is written, so the later deletion
        /// removes only older archives and not the one just made.
        /// </summary>
        private static string[] PreCleanUp(string archiveDirectory)
        {
            if (Directory.Exists(archiveDirectory))
            {
                string[] paths = Directory.GetFiles(archiveDirectory,"ZalreTixArchive_*.zip");
                return paths;
            }
            return null;
        }

        private static void PostCleanUp(string[] paths)
        {
            if (paths != null && paths.Length > 0)
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    // A failed delete is swallowed so the remaining old archives are still tried.
                    try
                    {
                        FileHelper.SecureFileDelete(paths[i]);
                    }
                    catch { }
                }
            }
        }

        public bool ArchiveAll(string archiveDirectory)
        {
            // Returns before the try block, so the finally below cannot clear the flag owned by
            // the run already in progress.
            if (IsRunning)
            {
                MessageBoxHelper.Get().ShowError("Error.ArchiveRunning");
                return false;
            }
            
            IsRunning = true;
            try
            {
                string[] prePaths = PreCleanUp(archiveDirectory);

                //create file name
                string name = Path.Combine(archiveDirectory ,string.Format("ZalreTixArchive_{0:yyyyMMddTHHmmss}.zip", DateTime.Now));
                // Removes any file with the same timestamped name (same second) before the zip is
                // created.
                FileHelper.SecureFileDelete(name);

                IGroupService gs = GroupServiceSingleton.Get();
                IList list = new ArrayList();
                gs.GetKnownGroups(list);
                IPeerService ps = PeerServiceSingleton.Get();

                List<IFSObject> fsos = new List<IFSObject>();
                foreach (IGroup g in list)
                {
                    // Null entries and groups where the local peer is not a member or has no
                    // access are left out of the archive.
                    if (g != null && g.IsMember(ps.Local) && g.AccessGranted) 
                    {
                        fsos.Add(g);
                    }
                }

                // No window is passed, so the finish message has no owner handle. Old archives are
                // deleted only if this call returns without throwing.
                Archive(name, fsos, null);
                PostCleanUp(prePaths);

                return true;
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>
        /// Gets or sets the archive directory
        /// </summary>
        /// <value>The archive directory.</value>
        public string ArchiveDirectory
        {
            get
            {
                return GetItem("archive_directory");
            }
            set
            {
                // An empty string is rejected the same way as null, and a path that does not exist
                // is rejected as well, so only an existing directory is ever stored.
                if (string.IsNullOrEmpty(value))
                    throw new NullReferenceException("Archive directory value can not be null");

                if (!Directory.Exists(value))
                    throw new DirectoryNotFoundException(string.Format("Directory '{0}' not exist", value));
                
                SetItem("archive_directory", value);                
            }
        }
        
        /// <summary>
        /// Returns the full path chosen in the folder dialog, or an empty string if the dialog is
        /// cancelled or nothing is selected.
        /// </summary>
        public string SelectNewDirectory(string defaultDir)
        {
            string retVal = string.Empty;            
            FolderSelect fs = null;
            try
            {
                fs = new FolderSelect();
                
                if (fs.ShowDialog() == DialogResult.OK)
                {                    
                    if (fs.info != null)
                        retVal = fs.info.FullName;
                }
            }
            finally
            {
                if (fs != null)
                    fs.Dispose();
            }
            return retVal;
        }


        /// <summary>
        /// Adds one "fullPath|archiveFolder" entry to paths and the matching update date to dates
        /// at the same index. For group Sales with a.txt in its root and b.txt in subfolder Q1,
        /// this gives "…a.txt|/Sales" and "…b.txt|/Sales/Q1". A document passed in directly gets an
        /// empty folder part.
        /// </summary>
        private static void FindFilePaths(List<string> paths,List<DateTime> dates, string basePath, IFSObject fso)
        {
            if (fso is IGroup)
            {
                FindFilePaths(paths, dates,"/" + ((IGroup)fso).Name, ((IGroup)fso).RootFolder);
            }
            else if (fso is IFolder)
            {
                foreach (IDocument doc in ((IFolder)fso).Documents)
                {
                    // Incomplete documents are skipped. A complete document missing on disk is
                    // written out first, so the zip step can read it.
                    if (doc != null && doc.IsComplete)
                    {
                        if (!File.Exists(doc.FullPath))
                            doc.SaveOnFS();

                        paths.Add(doc.FullPath + "|" + basePath);
                        dates.Add(doc.DateUpdate);
                    }
                }

                foreach (IFolder folder in ((IFolder)fso).Folders)
                {
                    if (folder != null)
                        FindFilePaths(paths, dates, basePath + "/" + folder.Name, folder);
                }
            }
            else if (fso is IDocument)
            {
                if (fso != null && ((IDocument)fso).IsComplete)
                {
                    if (!File.Exists(fso.FullPath))
                        ((IDocument)fso).SaveOnFS();

                    paths.Add(fso.FullPath + "|" + basePath);
                    dates.Add(fso.DateUpdate);
                }
            }
        }


        public void Archive(string name, List<IFSObject> fsos, IWin32Window w)
        {
            ITaskBar t = TaskBarManager.Get(TaskBarType.Predefined, "global.archiving");
            if (t != null)
            {
                // The window is kept in Tag so that taskBar_Closed can use it as the owner of the
                // finish message.
                t.Tag = w;
                t.Closed += new EventHandler(taskBar_Closed);
                TaskBarManager.Open(t,null); 
            }
            List<string> paths = new List<string>();
            List<DateTime> dates = new List<DateTime>();
            foreach (var fso in fsos)
            {
                FindFilePaths(paths, dates, "", fso);
            }
            // paths and dates must stay the same length and in matching order, since entries are
            // paired by index.
            FileHelper.CreateZipFile(paths, dates, name);
            if (t != null)
                t.Close();
           
        }

        private static void taskBar_Closed(object sender, EventArgs e)
        {
            ITaskBar t = sender as ITaskBar;
            if (t != null)
            {
                IWin32Window w = t.Tag as IWin32Window;
                // Uses IntPtr.Zero as the owner when no window was given, as happens with
                // ArchiveAll.
                MessageBoxHelper.Get().ShowInfo(((w == null) ? IntPtr.Zero : w.Handle)  ,"Message.ArchiveFinished");
            }
        }

        protected override void SetItem(string itemName, string value)
        {
            base.SetItem(itemName, value);
            // The base stores the raw value, but listeners receive the trimmed value.
            OnItemSet(itemName, value.Trim());                                               
        }
    }
}
