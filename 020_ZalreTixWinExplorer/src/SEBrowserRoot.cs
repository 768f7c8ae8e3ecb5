/*
 * Presents ZalreTix as a root folder of a Windows Explorer shell namespace extension and builds
 * its child folders from remote group data. Each instance saves itself under Guid.Empty and hooks
 * remote file-share events only once, guarded by a static flag. Whether ZalreTix.exe exists next
 * to this assembly, and its configuration attribute, decide both the right-pane view and whether
 * any children are listed. Children come from GroupService when the folder is enumerated, and are
 * rebuilt from persisted bytes in DeserializeChild through remoteHelper lookups. Two static
 * counters, shared by every instance, cap how often a failed deserialization forces a view refresh
 * and track whether event registration succeeded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using GalleNia.EZNamespaceExtensions;
using GalleNia.EZShellExtensions20.Win32;
using System.Collections;

using ZalreTixWinExplorer.Helper;
using ZalreTixWinExplorer.Helper.Column;
using ZalreTixWinExplorer.Helper.Forms;
using ZalreTixWinExplorer.Helper.Icon;
using ZalreTixWinExplorer.Helper.View;
using ZalreTixWinExplorer.Helper.CommonImp;

namespace ZalreTixWinExplorer
{
    /// <summary>
    /// COM class identifier under which the shell creates this folder once Register has run.
    /// </summary>
    [Guid("5280EF75-6F75-431A-8FB5-CD1CF5BC46C2")]
    public class SEBrowserRoot : SEFolderNode, SEItemInterface
    {
        #region debug

        /// <summary>
        /// Win32 import of kernel32's AllocConsole, which attaches a console window to the calling
        /// process.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern bool AllocConsole();

        /// <summary>
        /// Fixed text used for the folder's name, display name and info tip in the target info.
        /// </summary>
        private readonly String name = "ZalreTix";

        /// <summary>
        /// Counts deserialization attempts that failed without a usable connection; a refresh is
        /// requested only while it stays below 3. DeserializeChild sets it back to 0 whenever a
        /// connection is available.
        /// </summary>
        private static int forceRefresh = 0;
        /// <summary>
        /// True once remote event registration has succeeded. It is reset to false on failure or
        /// disconnection so that a later instance retries.
        /// </summary>
        private static bool init = false;

        #endregion

        /// <summary>
        /// This node is stored under Guid.Empty with the DrareNor type, the same values
        /// returned by Id and Type.
        /// </summary>
        public SEBrowserRoot()
        {
            // Debug purpose
            ShowConsole();

            // SaveRootNodeItem
            remoteHelper.SaveExplorerObject(Guid.Empty, ItemType.DrareNor, this, true);

            // Register 
            RegisterForRemoteEvents();
        }
        ~SEBrowserRoot()
        {
        }

        /// <summary>
        /// Full path of ZalreTix.exe in the same directory as the executing assembly. The file is
        /// not checked here; ZalreTixPersonnal does that.
        /// </summary>
        static public String ZalreTixPath
        {
            get
            {
                string shellPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string file = Path.Combine(shellPath, "ZalreTix.exe");
                return file;
            }
        }

        /// <summary>
        /// Edition check. Returns null when ZalreTix.exe is missing next to this assembly or cannot
        /// be loaded. Returns false only for the Professional, Beta or Private configurations. Any
        /// other configuration, or no configuration attribute at all, returns true.
        /// </summary>
        static private bool? ZalreTixPersonnal
        {
            get
            {
                string file = ZalreTixPath;

                if (File.Exists(file) == false)
                    return null;

                try
                {
                    // Reading the attribute means loading ZalreTix.exe into this process. Any
                    // failure lands in the catch below and yields null.
                    System.Reflection.Assembly obj = System.Reflection.Assembly.LoadFile(file);

                    object[] objectAttributes = obj.GetCustomAttributes(typeof(System.Reflection.AssemblyConfigurationAttribute), false);
                    if (objectAttributes == null || objectAttributes.Length == 0)
                        return true;

                    System.Reflection.AssemblyConfigurationAttribute configuration = (System.Reflection.AssemblyConfigurationAttribute)objectAttributes[0];
                    if (configuration.Configuration == "Professional" || configuration.Configuration == "Beta" || configuration.Configuration == "Private")
                        return false;
                    else
                        return true;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The root is not tied to any remote group, so it reports none.
        /// </summary>
        public override SEInterfaces.Remotable.IRemoteGroup RemoteGroup
        {
            get
            {
                return null;
            }
        }

        #region SKYINTERFACE
        //
        // Public property carrying folder name
        //
        public override String Name
        {
            get { return name; }
        }

        public override Guid Id
        {
            get { return Guid.Empty; }
        }

        public override ItemType Type
        {
            get { return ItemType.DrareNor; }
        }
        #endregion

        /// <summary>
        /// Has an empty body, so the constructor's call does nothing.
        /// </summary>
        static private void ShowConsole()
        {
        }

        //
        // This is where we return the custom viewer to display in the right pane
        //
        public override NSEShellView GetCustomView()
        {
            // Three outcomes: null gives the default view, true gives a localized message view,
            // and false with no remote connection gives a view that offers to start ZalreTix.
            bool? personnal = ZalreTixPersonnal;
            if (personnal == null)
                return base.GetCustomView();

            if (personnal == true)
                return new MessageView()
                {
                    FolderNode = this,
                    Message = Com.EltaNex.Common.Localization.LocalizedString.Get("Message.ProVersionOnlyW"),
                    MessageColor = System.Drawing.Color.FromArgb(6, 23, 250),
                    TextFont = new System.Drawing.Font("Arial", 14, System.Drawing.FontStyle.Bold)
                };

            // Reached only when the edition check returned false. Without a connection, the start
            // view is given the parent folder as RootFolder instead of this node.
            if (remoteHelper.CanRemoteConnect == false)
                return new StartZalreTixView()
                {
                    RootFolder = this.ParentFolder
                };

            return base.GetCustomView();
        }

        /// <summary>
        /// Runs when the assembly is registered for COM and registers SEBrowserRoot itself as the
        /// namespace extension, whatever type is passed in.
        /// </summary>
        [ComRegisterFunction]
        private static void Register(Type type)
        {
            NSEFolder.RegisterExtension(typeof(SEBrowserRoot));
        }

        /// <summary>
        /// Counterpart of Register, run when the assembly is unregistered for COM.
        /// </summary>
        [ComUnregisterFunction]
        private static void Unregister(Type type)
        {
            NSEFolder.UnregisterExtension(typeof(SEBrowserRoot));
        }

        public override string GetInfoTip()
        {
            // Stays empty unless remoteHelper reports a broken connection, in which case the
            // localized not-connected message is shown.
            string infoTip = string.Empty;
            if (remoteHelper.RemoteConnectionBroken)
                infoTip = Com.EltaNex.Common.Localization.LocalizedString.Get("Message.NotConnected_ZALRETIX");
            return infoTip;
        }

        public override int[] GetXPTaskPaneColumnIndices()
        {
            // A new int[1] holds a single element with the default value 0, so exactly column
            // index 0 is returned.
            int[] columns = new int[1];

            return columns;
        }

        public override void GetDataObject(GetDataObjectEventArgs e)
        {
            // File data formats are advertised only while a remote connection is possible;
            // otherwise the data object is left untouched.
            if (remoteHelper.CanRemoteConnect)
            {
                //
                // Automatically adds CF_HDROP (directories only) and CFSTR_FILECONTENTS
                // data formats to the DataObject, so we need not create file descriptors
                //
                e.DataObject.SetHasFileData();
            }
        }

        public override String GetDisplayName()
        {
            return name;
        }

        public override NSETargetInfo GetNSETargetInfo()
        {
            // BrowsableStorage and ValueAvailable are combined here; GetAttributes adds more flags
            // separately.
            NSEItemAttributes attributes = NSEItemAttributes.BrowsableStorage;
            attributes |= NSEItemAttributes.ValueAvailable;

            // Describes the root to the shell: a normally visible folder named by the name field,
            // with its icon taken from the embedded LogoSE resource.
            return new NSETargetInfo(name, NSETarget.Folder,
                                     attributes)
            {
                NSEVisibility = NSEVisibility.Normal,
                IconFile = IconHelper.GetIconPath("image.LogoSE.ico"),
                IconIndex = 0,
                InfoTip = name,
                FileSystemFolder = "C:\\"
            };
        }

        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            // The requested mask is not consulted; the same five flags are returned on every call.
            NSEItemAttributes attributes = NSEItemAttributes.Folder |
                                           NSEItemAttributes.BrowsableStorage |
                                           NSEItemAttributes.ValueAvailable |
                                           NSEItemAttributes.Expandable |
                                           NSEItemAttributes.FileSystemAncestors;
            return attributes;
        }

        public override FileDescriptor GetFileDescriptor()
        {
            // Every field is fixed, so each call yields the same directory descriptor for C:\ with
            // constant timestamps.
            FileDescriptor fd = new FileDescriptor();

            // Provide as many file parameters as you need

            fd.Attributes = FileAttributes.Directory;
            fd.FileName = "C:\\";
            fd.CreationTime = new DateTime(2006, 1, 1);
            fd.LastAccessTime = new DateTime(2006, 1, 1);
            fd.LastWriteTime = fd.LastAccessTime;

            return fd;
        }

        public override ShellColumn[] GetColumns()
        {
            // The root shows the same group columns that the shared column builder supplies.
            return SEShellColumnBuilder.Get().GroupColumns;
        }

        public override NSEItem DeserializeChild(BinaryReader reader)
        {
            NSEFolder childFolderNode = null;
            try
            {
                // The item type is always read first. Each branch below then reads the rest of the
                // record that matches that type.
                ItemType type = (ItemType)reader.ReadInt32();

                // With a connection, the counter is reset and Group, CheckOutFolder and History
                // records are each resolved by a Guid string. Any other type, or an empty local
                // peer, leaves the child null.
                if (remoteHelper.CanRemoteConnect)
                {
                    try
                    {
                        //
                        // Get Local Peer
                        //
                        forceRefresh = 0;
                        Guid localPeer = PeerService.Local;
                        if (localPeer != Guid.Empty)
                        {
                            if (type == ItemType.Group)
                            {
                                Guid groupId = new Guid(reader.ReadString());
                                // The as cast yields null if the stored object is not an SEGroup.
                                // The same holds for the other two branches with their types.
                                childFolderNode = remoteHelper.GetExplorerObject(groupId, ItemType.Group, false) as SEGroup;
                            }
                            else if (type == ItemType.CheckOutFolder)
                            {
                                Guid groupId = new Guid(reader.ReadString());
                                childFolderNode = remoteHelper.GetExplorerObject(groupId, ItemType.CheckOutFolder, false) as SECheckOutDocFolder;
                            }
                            else if (type == ItemType.History)
                            {
                                Guid nameId = new Guid(reader.ReadString());
                                childFolderNode = remoteHelper.GetExplorerObject(nameId, ItemType.History, false) as SEHistory;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // Catches every failure inside the connected branch, including a malformed
                        // Guid string, so the outer handlers never see it; the child is dropped
                        // after logging.
                        LogHelper.WriteLine(err.ToString(), true);
                        childFolderNode = null;
                    }
                }
                else if (type == ItemType.MessageNode)
                {
                    string message = reader.ReadString();
                    childFolderNode = new SEMessageFolder(message);
                }
                else
                {
                    // Example: with the counter at 0, the first failure makes it 1 and refreshes,
                    // the second makes it 2 and refreshes, and the third makes it 3 and refreshes
                    // no more.
                    forceRefresh++;
                    if (forceRefresh < 3)
                    {
                        base.RootFolder.RefreshView();
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException runex)
            {
                LogHelper.WriteLine(runex.ToString(), true);
                forceRefresh++;
                if (forceRefresh < 3)
                {
                    base.RootFolder.RefreshView();
                }
                childFolderNode = null;
            }
            catch (IOException ex)
            {
                LogHelper.WriteLine(ex.ToString(), true);
                childFolderNode = null;
            }
            catch (Exception err)
            {
                // Anything else is shown to the user in an error box rather than only logged.
                MessageBoxHelper.ShowError(err);
                childFolderNode = null;
            }
            return childFolderNode;
        }

        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            ArrayList folders = new ArrayList();

            try
            {
                bool? personnal = ZalreTixPersonnal;
                // Both null (exe missing or unreadable) and true leave the list empty; groups are
                // listed only when the check returns false.
                if (personnal != false)
                {
                    //
                    // Do not Display any in personnal
                    //
                }
                else
                {
                    // Groups are folders, so nothing is added when the shell asks only for
                    // non-folder items.
                    if ((e.ChildrenType & NSEChildrenType.Folders) == NSEChildrenType.Folders)
                    {
                        //
                        // Get Local Peer
                        //
                        Guid localPeer = PeerService.Local;
                        if (localPeer != Guid.Empty)
                        {
                            // Each known client-server or check-out group is looked up or created
                            // as an SEGroup through remoteHelper, with true passed as the third
                            // argument, unlike the false used in DeserializeChild.
                            IList<SEInterfaces.Remotable.IRemoteGroup> groups = GroupService.GetKnownGroups(SEInterfaces.Remotable.TypeOfGroup.ClientServerAndCheckOut);
                            foreach (SEInterfaces.Remotable.IRemoteGroup group in groups)
                            {
                                SEGroup childFolderNode = remoteHelper.GetExplorerObject(group.Id, ItemType.Group, true) as SEGroup;
                                folders.Add(childFolderNode);
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                // The connection is marked broken, which GetInfoTip then reflects. A placeholder
                // message folder explains the state whenever folders were requested.
                remoteHelper.SetDisconnected();

                if ((e.ChildrenType & NSEChildrenType.Folders) == NSEChildrenType.Folders)
                {
                    SEMessageFolder childFolderNode = new SEMessageFolder(Com.EltaNex.Common.Localization.LocalizedString.Get("Message.NotConnected_ZALRETIX"));
                    folders.Add(childFolderNode);
                }

                // Clearing the flag lets the next constructed instance register for remote events
                // again.
                init = false;
            }
            catch (NullReferenceException)
            {
                // A null reference returns null instead of a list, with no message shown.
                folders = null;
            }
            catch (Exception err)
            {
                folders = null;
                MessageBoxHelper.ShowError(err.ToString());
            }
            return folders;
        }

        public override bool IsValid()
        {
            return true;
        }

        #region RemoteEvent
        /// <summary>
        /// Runs from every constructor, but the static init flag makes the subscription happen only
        /// once until a failure or disconnection resets it.
        /// </summary>
        static private void RegisterForRemoteEvents()
        {
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    // Register for Remote FileShare Events
                    if (init == false)
                    {
                        // The handler is attached only after registration succeeds. If either step
                        // throws, init stays false so a later instance retries.
                        remoteHelper.RegisterForRemoteEvents();
                        remoteHelper.RemoteFSEvent += new SEInterfaces.Remotable.RemoteFSEventHandle(remoteHelper_RemoteFSEvent);
                        init = true;
                    }
                }
                catch
                {
                    init = false;
                }
            }
            else
            {
                init = false;
            }
        }

        /// <summary>
        /// Forwards every remote file-share event with its arguments to the shared folder
        /// implementation.
        /// </summary>
        static void remoteHelper_RemoteFSEvent(SEInterfaces.Remotable.RemoteFSEventType eventType, System.Collections.Generic.Dictionary<string, object> args)
        {
            SEFolderCommonImp.RemoteFSEventArrived(eventType, args);
        }
        #endregion        


        public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {
            try
            {
                // Menu commands run only while a remote connection is possible. Any exception is
                // shown in an error box instead of reaching the shell.
                if (remoteHelper.CanRemoteConnect)
                    SEFolderCommonImp.OnExecuteMenuItem(e, this);
            }
            catch (Exception err)
            {
                MessageBoxHelper.ShowError(err);
            }
        }
    }
}
