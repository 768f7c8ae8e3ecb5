/*
 * Hosts an explorer-style screen: the constructor hands the two split-container panels and the
 * status box to an ExplorerManager, builds the menu strip through MenuBuilder and prepares help
 * items, then publishes itself as the static instance. InitSECore stores the core services, wires
 * the shell "New" menu and calls InitExplorer, which pushes those services into ExplorerManager's
 * static properties, builds the tree and fills the tool strip with static items whose clicks go to
 * StaticMenuClick. The Load handler needs Service set beforehand because it reads m_srv; it also
 * attaches to a SkinnableForm parent and runs any startup command. NewItem stores a target folder
 * in shellFodler, which the shell-item handler later reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

using Com.EltaNex.Applications.Forms;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.UI;

using CustomUIControls;

using ZalreTix1_1.ServerForms;
using ZalreTix1_1.Explorer;
using ZalreTix1_1.Explorer.Nodes;
using ZalreTix1_1.Explorer.Nodes.Grp;
using ZalreTix1_1.Explorer.UpperMenu;
using ZalreTix1_1.UI.Command;
using ZalreTix1_1.UI.TODO;
using ZalreTix1_1.UI.Views;

using SEInterfaces;
using SEInterfaces.MsgBox;

using UILogic;
using UILogic.Forms;

using Windows;
using ZalreTix1_1.Licensing;
using AppLicenseLib;


namespace ZalreTix1_1.UI
{
    /// <summary>
    /// Ce type Main pour le dernier morceau d'Interface Explorer-like qui reste
    /// 1 : la partie explorer
    /// 2 : le menu supérieur
    /// 3 : le status bar
    /// </summary>
    public partial class SEUIMain : UserControl
	{
		/// <summary>
		/// Built in the constructor and never replaced; owns the left and right panels and the
		/// status text box, and every view opened from this control goes through it.
		/// </summary>
		private readonly ExplorerManager m_explorerManager;
        /// <summary>
        /// The five service fields stay null until InitSECore assigns them, so anything that reads
        /// them, such as InitExplorer, must run after it.
        /// </summary>
        private IDocumentService m_ds;
		private IFolderService m_fs;
		private IGroupService m_gs;
		private IPeerService m_ps;
		private SESrv m_srv;
		private IVirtualSpaceService m_vss;
		/// <summary>
		/// Created in InitSECore, so NewItem and the dispose handler depend on InitSECore having
		/// run first.
		/// </summary>
		private SHContextMenu shContextMenu;
		/// <summary>
		/// Help menu items are built in the constructor but only become visible when SEUIMain_Load
		/// adds them to a SkinnableForm parent's help menu.
		/// </summary>
		private readonly ToolStripMenuItem menuShowTips;
		private readonly ToolStripMenuItem menuShowQuickStart;
        private readonly ToolStripMenuItem menuShowUserGuide;
		private readonly ToolStripMenuItem menuShowAbout;
        private readonly ToolStripMenuItem menuShowUpdates;
        private readonly ToolStripMenuItem menuShowUpgrade;
        private readonly ToolStripMenuItem menuReportBugs;
        private readonly ToolStripMenuItem menuShowLicense;
		/// <summary>
		/// Set as the last step of the constructor and cleared in the dispose handler; if several
		/// controls are built, the most recent one wins.
		/// </summary>
		private static SEUIMain instance;

        /// <summary>
        /// Read from AppConfigManager.IsFirstStart in the Load handler and passed to TipsForm to
        /// decide whether tips are shown.
        /// </summary>
        internal bool m_isFirstStart = false;
        private bool downloading = false;

        /// <summary>
        /// Target folder for the next shell-created item; set by NewItem and read by
        /// shContextMenu_ShellItemCreated, which ignores events while it is null.
        /// </summary>
        IFolder shellFodler = null;


		/// <summary>
		/// Relies on m_vss and m_ds, which are null until InitSECore has been called.
		/// </summary>
		public void ShowTranfertInProgress(){ TransfertForm.Show(m_vss, m_ds); }
		
		/// <summary>
		/// Null before the first constructor finishes and again after the control is disposed, so
		/// callers have to handle that.
		/// </summary>
		public static SEUIMain Instance
		{
			get{ return instance; }
		}
        
        public ExplorerManager Explorer
        {
            get{return m_explorerManager;}
        }
        
        #region constructor destructor

        public SEUIMain()
        {
            // Must run first: splitContainer1, txtStatus and menuStrip1 are created here and are
            // used by the very next lines.
            InitializeComponent();

            // Created before MenuBuilder.Init, which receives it through the Explorer property;
            // reversing the order would pass null.
            m_explorerManager=new ExplorerManager(splitContainer1.Panel1, splitContainer1.Panel2, txtStatus);
            
            toolBtnFind.Image = ImageHelper.GetBitmap("image.Find");
            toolBtnAdvancedSearch.Image = ImageHelper.GetBitmap("image.AdvancedSearch");
            toolLblSearch.Text = LocalizedString.Get("Menu.Find.File");

			menuShowTips = new ToolStripMenuItem(LocalizedString.Get("Form.Help"));
			menuShowTips.Image = ImageHelper.GetBitmap("image.Question");
			menuShowTips.Click += new EventHandler(menuShowTips_Click);
			
			menuShowQuickStart = new ToolStripMenuItem(LocalizedString.Get("Quick_Guide"));
			// The PDF guide items take the system icon for the ".pdf" extension, in its small
			// size, as their image.
			menuShowQuickStart.Image = ImageHelper.GetIconOfFileExt(".pdf", ImageHelper.IconSize.Small).ToBitmap();
			menuShowQuickStart.Click += new EventHandler(menuShowQuickStart_Click);

			menuShowUserGuide = new ToolStripMenuItem(LocalizedString.Get("Menu.UserGuide"));
			menuShowUserGuide.Image = ImageHelper.GetIconOfFileExt(".pdf", ImageHelper.IconSize.Small).ToBitmap();
			menuShowUserGuide.Click += new EventHandler(menuShowUserGuide_Click);

            menuShowAbout = new ToolStripMenuItem(LocalizedString.Get("Title.About"));
			menuShowAbout.Click += new EventHandler(menuShowAbout_Click);

            menuShowUpdates = new ToolStripMenuItem(LocalizedString.Get("Menu.Update"));
            menuShowUpdates.Image = ImageHelper.GetIcon("updater").ToBitmap();
			menuShowUpdates.Click += new EventHandler(menuShowUpdates_Click);

            menuShowLicense = new ToolStripMenuItem(LocalizedString.Get("Menu.License"));
            menuShowLicense.Click += new EventHandler(menuShowLicense_Click);

            menuShowUpgrade=new ToolStripMenuItem(LocalizedString.Get("Menu.Upgrade"));
            menuShowUpgrade.Image=ImageHelper.GetIcon("image.LogoSEPro").ToBitmap();
           	menuShowUpgrade.Click+=new EventHandler(menuShowUpgrade_Click);

            menuReportBugs = new ToolStripMenuItem(LocalizedString.Get("Menu.BugReport"));
            menuReportBugs.Image = ImageHelper.GetBitmap("Menu.BugReport");
            menuReportBugs.Click+=new EventHandler(menuReportBugs_Click);

            // MenuBuilder keeps this control and its explorer manager so it can build the upper
            // menu in menuStrip1 from them.
            MenuBuilder.Init(menuStrip1,this, this.Explorer);
            MenuBuilder.Instance.Build();

            // Published only after all fields are initialised, so code that reaches the control
            // through Instance sees a fully built object.
            instance = this;
		}

		void menuShowLicense_Click(object sender, EventArgs e)
		{
            try
            {
                // The license file is looked up next to the executing assembly, and its file name
                // comes from a localized string, so each language can point to its own file.
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string pathToLicenseFile = Path.Combine(assemblyPath, LocalizedString.Get("License.File"));
                // When the file is missing, nothing is shown and no error is raised.
                if(File.Exists(pathToLicenseFile))
                {
                    var rtfText = File.ReadAllText(pathToLicenseFile);
                    // The file content is handed to the form as RTF text and the form is shown
                    // non-modally, owned by this control.
                    new TODO.LicenseFileForm() { RtfText = rtfText }.Show(this);
                }
               
            }
            catch (Exception ex)
            {
                // Read errors, for example a locked or unreadable file, end up here and are
                // reported to the user.
                MessageBoxHelper.Get().ShowError(this.Handle, ex, false);
            }
        }

        /// <summary>
        /// Static handler: it uses only the command factory singleton and no instance state.
        /// </summary>
        private static void menuShowUpdates_Click(object sender, EventArgs e)
        {
			SEUICommand cmd = SEUICommandFactory.Instance.CreateUpdate();
			cmd.Execute();
		}

		private static void menuShowUpgrade_Click(object sender, EventArgs e)
		{
			TimeBombManager.UpgradePro();
		}

		private static void menuReportBugs_Click(object sender, EventArgs e){
			SESrv.Instance.ReportBug();
		}

		private void menuShowAbout_Click(object sender, EventArgs e)
		{
			// Calls the explorer manager directly rather than the LoadView wrapper, so an
			// exception here is not caught by this control.
			m_explorerManager.LoadView(new UIViewProperty(typeof(SEAboutView),
			                                              null,null,
			                                              LocalizedString.Get("Title.About"),
			                                              ImageHelper.GetIcon("image.LogoSE").ToBitmap(), ViewNames.ABOUT_VIEW));
		}

		private void menuShowUserGuide_Click(object sender, EventArgs e)
		{
			SEUICommand seabout = SEUICommandFactory.Instance.CreateUserGuide(this);
			seabout.Execute();
		}

		private void menuShowQuickStart_Click(object sender, EventArgs e)
		{
			SEUICommand seqs = SEUICommandFactory.Instance.CreateQuickStart(this);
			seqs.Execute();
		}

        #endregion

        #region properties

		/// <summary>
		/// Plain flag with no side effects; setting it only changes the value the getter returns.
		/// </summary>
		public bool Downloading
        {
            get
            {
                return downloading;
            }
            set
            {
                downloading = value;
            }
        }
        
        /// <summary>
        /// Must be assigned before the Load event, because SEUIMain_Load reads m_srv.IsStartUp, and
        /// several StaticMenuClick cases call methods on it.
        /// </summary>
        public SESrv Service
        {
            get
            {
                return m_srv;
            }
            set
            {
                m_srv = value;
            }
        }

        /// <summary>
        /// Null until InitSECore has finished, because _context is created as its last step.
        /// </summary>
        internal static UIContext UIContext{get{return _context;}}

        #endregion

        #region init & dispose // explorer, menu, statut bar

        /// <summary>
        /// Called only from InitSECore once the services are stored; the static ExplorerManager
        /// properties must be set before BuildExplorer, which builds the tree from them.
        /// </summary>
        private void InitExplorer()
        {
            ExplorerManager.PeerService = m_ps;
            ExplorerManager.GroupService = m_gs;
            ExplorerManager.FolderService = m_fs;
            ExplorerManager.DocumentService = m_ds;

            //# Il contient les méthodes d'ajout et de suppression.
            ExplorerManager.FolderUILogic = UILogicSingleton.GetFolderLogic(UISource.SendExplorer, ParentForm);

            // ParentForm may be null if the control has not been placed on a form yet; the same
            // null case is handled just below by passing IntPtr.Zero as the owner handle.
            ExplorerManager.RightUILogic = RightLogic.Get(ParentForm);
            ExplorerManager.ContainerForm = ParentForm;

            //Chargement de l'arborescence de l'explorateur
            m_explorerManager.BuildExplorer();
            
            //# Build the superior menu.
            SEToolStripManager.Init(toolStrip,ParentForm==null ? IntPtr.Zero : ParentForm.Handle);
            
            // Every static item is registered with a UIMenuItemVerb and the shared StaticMenuClick
            // handler; StaticMenuClick reads the verb from the clicked item's Tag, so a new item
            // needs a verb case there too.
            SEToolStripManager.SetStaticItem("Static.Find.User"
                                             , "Menu.Find.User", LocalizedString.Get("Menu.Find.User")
                                             ,UIMenuItemVerb.Find_User
                                             ,new EventHandler(StaticMenuClick));
			SEToolStripManager.SetStaticItem("Static.Find.Group"
			                                 , "Menu.Find.Group", LocalizedString.Get("Menu.Find.Group")
			                                 ,UIMenuItemVerb.Find_Group
			                                 ,new EventHandler(StaticMenuClick));
            SEToolStripManager.SetStaticItem("Static.New.Group"
			                                 ,"Menu.New.Group", LocalizedString.Get("Menu.New.Group")
			                                 ,UIMenuItemVerb.New_Group
                                             ,new EventHandler(StaticMenuClick));
            SEToolStripManager.SetStaticItem("Static.Conference"
			                                 ,"Menu.Conference", LocalizedString.Get("Menu.Conference")
			                                 ,UIMenuItemVerb.Create_Conference
                                             ,new EventHandler(StaticMenuClick));
            SEToolStripManager.SetStaticItem("Static.ChkOutFiles"
                                             ,"Menu.ChkOutGFiles", LocalizedString.Get("Menu.ChkOutFiles")
                                             ,UIMenuItemVerb.Show_ChkOut_GFiles
                                             ,new EventHandler(StaticMenuClick));
			
			// The two separators split the items into groups: search and group actions first, then
			// configuration, notification, monitoring and bug report items.
			SEToolStripManager.SetStaticSeparator();
			
            SEToolStripManager.SetStaticItem("Static.Configuration"
			                                 ,"Menu.Configuration", LocalizedString.Get("Menu.Configuration")
			                                 ,UIMenuItemVerb.Show_Configuration
                                             ,new EventHandler(StaticMenuClick));
            SEToolStripManager.SetStaticItem("Static.Notif.Config"
			                                 ,"Menu.Notif.Config", LocalizedString.Get("Menu.Notif.Config")
			                                 ,UIMenuItemVerb.Notification_Configuration
                                             ,new EventHandler(StaticMenuClick));
            SEToolStripManager.SetStaticItem("Static.Notif.Journal"
			                                 ,"Menu.Notif.Journal", LocalizedString.Get("Menu.Notif.Journal")
			                                 ,UIMenuItemVerb.Notification_Logs
                                             ,new EventHandler(StaticMenuClick));
            SEToolStripManager.SetStaticItem("Static.TransfertInProgress"
			                                 ,"image.sync2", LocalizedString.Get("Menu.TransfertInProgress")
			                                 ,UIMenuItemVerb.TransfertInProgress
                                             ,new EventHandler(StaticMenuClick));
            SEToolStripManager.SetStaticItem("Static.Monitoring"
			                                 ,"Menu.Monitoring", LocalizedString.Get("Menu.Monitoring")
			                                 ,UIMenuItemVerb.Monitoring
                                             ,new EventHandler(StaticMenuClick));
            SEToolStripManager.SetStaticItem("Static.BugReport"
                                             ,"Menu.BugReport", LocalizedString.Get("Menu.BugReport")
			                                 ,UIMenuItemVerb.BugReport
                                             ,new EventHandler(StaticMenuClick));
                                             
			SEToolStripManager.SetStaticSeparator();
            
        	// Tooltips are routed through SEToolStripManager; the text box and label get an empty
        	// tip, the two buttons get localized ones.
        	SEToolStripManager.SetToolTip(toolTxtSearch,string.Empty);
            SEToolStripManager.SetToolTip(toolBtnFind,LocalizedString.Get("Menu.Find.File"));
            SEToolStripManager.SetToolTip(toolLblSearch,string.Empty);
            SEToolStripManager.SetToolTip(toolBtnAdvancedSearch,LocalizedString.Get("Menu.AdvancedSearch"));
            
            // The dispose handler is attached only here, so its cleanup runs only on controls
            // where InitSECore was called.
            Disposed+=new EventHandler(SEUIMain_Disposed);
        }
		
        /// <summary>
        /// Entry point that makes the control usable; the five services are checked with
        /// Assert.IsValid, the license manager is passed to UIContext without that check.
        /// </summary>
        public void InitSECore(IVirtualSpaceService _vss, IPeerService _ps
			                   ,IGroupService _gs, IDocumentService _ds
			                   ,IFolderService _fs
			                   ,string _historyPath
			                   ,string _incomingPath
			                   ,AppLicenseLib.ILicenseManager licenseManage)
        {
            Assert.IsValid(_vss);
            Assert.IsValid(_ps);
            Assert.IsValid(_gs);
            Assert.IsValid(_ds);
            Assert.IsValid(_fs);


            m_vss = _vss;
			m_ps = _ps;
			m_gs = _gs;
			m_ds = _ds;
			m_fs = _fs;

			// The shell menu works in Data.ShellTempDirectory; items it creates are reported
			// through ShellItemCreated and then moved into shellFodler by the handler below.
			shContextMenu = new SHContextMenu(Data.ShellTempDirectory);
			shContextMenu.ShellItemCreated += new EventHandler<ShellItemCreatedArgs>(shContextMenu_ShellItemCreated);

            // Runs after the fields are set, because InitExplorer copies them into
            // ExplorerManager's static properties.
            InitExplorer();

            // Created last, so UIContext stays null while the explorer is built.
            _context= new UIContext(licenseManage);
        }

        /// <summary>
        /// The shell raises this event after the user creates a new file or folder from the menu
        /// opened by NewItem; the new item sits at e.Path.
        /// </summary>
        private void shContextMenu_ShellItemCreated(object sender, ShellItemCreatedArgs e)
		{
			if (shellFodler == null) return;

			// The event may arrive on another thread; Invoke re-enters this method on the UI
			// thread, where InvokeRequired is false and the else branch runs.
			if (InvokeRequired)
				this.Invoke(new MethodInvoker(delegate{
					                              shContextMenu_ShellItemCreated(sender, e);
				                              }));
			else
			{
				string p = e.Path;
				string parentPath = string.Empty;
				// For a folder the path is split, e.g. a path ending in "\tmp\New Folder" gives
				// parentPath ending in "\tmp" and p = "New Folder"; for a document p stays the
				// full path.
				if (!e.IsDocument)
				{
					DirectoryInfo di = new DirectoryInfo(p);
					parentPath = di.Parent.FullName;
					p = di.Name;
				}					
				try
				{
					// ResolveCollusion is given the item name and whether it is a folder, and its
					// result is the name proposed in the rename dialog.
					string colFile = shellFodler.ResolveCollusion(p, !e.IsDocument);
					RenameForm rf = new RenameForm(colFile, shellFodler, e.IsDocument);
					if (rf.ShowDialog(this) == DialogResult.OK)
					{
						string completeName = Path.Combine(rf.ParentPath, rf.FileName);
						// The item is moved only when the chosen name differs from p, compared
						// without regard to case, so a change in case alone keeps the original
						// path.
						if (!completeName.Equals(p, StringComparison.InvariantCultureIgnoreCase))
						{
							if (e.IsDocument)
							{
								// Anything already at the target is deleted first, so that CopyTo,
								// which does not overwrite here, can succeed.
								FileHelper.SecureFileDelete(completeName);
								FileInfo fi = new FileInfo(p);
								fi.CopyTo(completeName);
							}
							else
							{
                                // For folders the chosen name is combined under the original
                                // parent folder, and the old directory is moved there after the
                                // target has been cleared.
                                string targetPath = Path.Combine(parentPath, completeName);
                                
                                FileHelper.SecureDirDelete(targetPath, false);
								DirectoryInfo di = new DirectoryInfo(Path.Combine(parentPath, p));
                                //# Move files and it's sub directories to a new instance of directoryInfo.
                                di.MoveTo(targetPath);
							}
							// Removing the original after copying or moving is best effort; a
							// failure here is ignored and processing goes on with the new name.
							try
							{
								if (e.IsDocument) FileHelper.SecureFileDelete(p);
								else FileHelper.SecureDirDelete(Path.Combine(parentPath, p), false);
							}
							catch(Exception){}
							p = completeName;
						}
						// p now names the copy to import: the new path if renamed, otherwise the
						// original shell item.
						if (e.IsDocument)
						{
							shellFodler.AddDocument(p, LocalizedString.Get("Message.BaseLineComment"), "properties");

						}
						else
							shellFodler.AddFolder(p, p, "-");						
					}

				}
				catch (Exception ex)
				{
                    // A failure in resolving, renaming or importing shows only the exception
                    // message; the finally block below still removes the item.
                    MessageBoxHelper.Get().ShowError(this.Handle, ex.Message);
				}
				finally
				{
					// The item at p is always removed after the import, so AddDocument and
					// AddFolder must have finished with the path by then; documents are made
					// read-write first so the delete can succeed.
					try
					{
                        if (e.IsDocument)
                        {
                            FileHelper.SetFilesReadWrite(p);
                            FileHelper.SecureFileDelete(p);
                        }
                        else
                        {
                            FileHelper.SecureDirDelete(Path.Combine(parentPath, p), true);
                        }
					}
					catch(Exception){}
				}
				
			}
        }

        #endregion
        
        #region utils

		
        /// <summary>
        /// Shared click handler for every static tool strip item; items with no Tag, or whose Tag
        /// is not a UIMenuItemVerb, are ignored.
        /// </summary>
        private void StaticMenuClick(Object sender,EventArgs args)
        {
            //Fire StaticMenu click event
            ToolStripItem sItem=sender as ToolStripItem;
            if(sItem!=null)
            {
                //Get the UIItem attached to the menu
                if(sItem.Tag!=null   
                    && sItem.Tag is UIMenuItemVerb)
                {
                    UIMenuItemVerb verb=(UIMenuItemVerb)sItem.Tag;
                    switch(verb)
                    {
                        // Monitoring goes through the static SESrv member, while the bug report
                        // and configuration cases below use the instance held in Service.
                        case UIMenuItemVerb.Monitoring:
                            SESrv.ShowMonitoringPane();
                            break;
                        case UIMenuItemVerb.TransfertInProgress:
                            ShowTranfertInProgress();
                            break;
                        case UIMenuItemVerb.New_Group:

                            // Opens the group panel view with no node and no extra data.
                            UIViewProperty viewProp = new UIViewProperty(typeof(SEGroupPanelView),
                                                                         null, null,
                                                                         LocalizedString.Get("Title.CreateGroup"),
                                                                         ImageHelper.GetBitmap("image.Groups"), ViewNames.GROUP_VIEW);
                            LoadView(viewProp);

                            break;

                        case UIMenuItemVerb.Find_User:
                            {
                                // Find_User and Find_Group open the same SEFindView under
                                // FIND_VIEW; only the third argument differs, false here and true
                                // for groups.
                                UIViewProperty viewProperty = new UIViewProperty(
                                    typeof(SEFindView), 
                                    null,
                                    false,
                                    LocalizedString.Get("Menu.Find.User"),
                                    ImageHelper.GetBitmap("Menu.Find.User"),
                                    ViewNames.FIND_VIEW);
                                LoadView(viewProperty);
                            }
                            break;

                        case UIMenuItemVerb.Find_Group:
                            {
                                UIViewProperty viewProperty = new UIViewProperty(
                                    typeof(SEFindView), 
                                    null, 
                                    true,
                                    LocalizedString.Get("Menu.Find.Group"), 
                                    ImageHelper.GetBitmap("Menu.Find.Group"), 
                                    ViewNames.FIND_VIEW);
                                LoadView(viewProperty);
                            }
                            break;

						
                        case UIMenuItemVerb.Show_ChkOut_GFiles:
                        {
                            // The node is made a child of the WorkingGroups node before the view
                            // is opened; the cast assumes WorkingGroups is a UIItemNode.
                            NotSyncDocumentNode node = new NotSyncDocumentNode();
                            node.Parent=(UIItemNode)ExplorerManager.WorkingGroups;
                            UIViewProperty viewProperty = new UIViewProperty(
                                typeof(SENotSyncDocumentView),
                                node,
                                null,
                                LocalizedString.Get("Menu.ChkOutFiles"),
                                ImageHelper.GetBitmap("image.Box4"),
                                ViewNames.FILE_CHECKED_OUT);
                            LoadView(viewProperty);
                        }
                        break;

                        case UIMenuItemVerb.Search_File:
                        {
                            UIViewProperty viewProperty = new UIViewProperty(
                                typeof(SESearchView),
                                null,
                                null,
                                LocalizedString.Get("Menu.Find.File"),
                                ImageHelper.GetBitmap("image.Find"),
                                ViewNames.FIND_FILE_VIEW);
                            LoadView(viewProperty);
                        }
                        break;
                        
                        case UIMenuItemVerb.BugReport:
                        	{
                        		Service.ReportBug();
                        	}
                        	break;
                        case UIMenuItemVerb.Notification_Configuration:
                        	{
                        		Service.ShowNotificationConfiguration();
                        	}
                        	break;
                        case UIMenuItemVerb.Show_Configuration:
                        	{
                        		Service.ShowConfiguration();
                        	}
                        	break;
                        case UIMenuItemVerb.Notification_Logs:
                       	    {
                       	   		Service.ShowNotifLogs();
                    	    }
                    	    break;
                        case UIMenuItemVerb.Create_Conference:
                            {
                                // Uses the static PeerService set in InitExplorer; the list of
                                // known peers is passed to the conference view as its data.
                                List<IPeer> knownPeers= ExplorerManager.PeerService.GetKnownPeers();
                                UIViewProperty viewProperty = new UIViewProperty(
                                    typeof(SEConferenceView),
                                    null,
                                    knownPeers,
                                    LocalizedString.Get("Menu.Conference"),
                                    ImageHelper.GetBitmap("Menu.Conference"),
                                    ViewNames.CONFERENCE_VIEW);
                                LoadView(viewProperty);
                            }
                            break;
                        default:
                            // Any verb without its own case shows its name in a plain message box.
                            MessageBox.Show("Static menu. verb = " + verb);
                            break;
                    }
                }

            }
        }
        
        /// <summary>
        /// Wrapper that shows load errors to the user instead of passing them on; StaticMenuClick
        /// uses it, while some handlers call the manager directly.
        /// </summary>
        public void LoadView(UIViewProperty viewProp)
        {
            try
            {
                m_explorerManager.LoadView(viewProp);
            }
            catch(Exception ex)
            { 
                MessageBoxHelper.Get().ShowError(this.Handle, ex, false);               
            }
        }

        #endregion        
        
        #region events & eventhandler

        void SEUIMain_Disposed(object sender, EventArgs e)
        {
			// Removing a new delegate works because delegates compare equal when they have the
			// same target and method.
			shContextMenu.ShellItemCreated -= new EventHandler<ShellItemCreatedArgs>(shContextMenu_ShellItemCreated);
			
            SEToolStripManager.Manager.Dispose();

            if(m_explorerManager!=null)
                m_explorerManager.Dispose();

            // Clearing the static reference means Instance returns null once this control is
            // disposed.
            instance = null;

            AppConfigManager.DisableFirstStart();
		}
                
		/// <summary>
		/// Remembers the target folder before the menu opens, because the item the user creates is
		/// reported later through ShellItemCreated.
		/// </summary>
		public void NewItem(IFolder folder)
		{
			shellFodler = folder;
			// The shell menu opens at the current mouse position on screen.
			shContextMenu.ShowNewContextMenu(Cursor.Position.X, Cursor.Position.Y);			
		}

        #endregion        

        private void SEUIMain_Load(object sender, EventArgs e)
        {
            
            // Close confirmation and the help items are attached only when the parent is a
            // SkinnableForm; any other parent gets neither.
            if (this.ParentForm != null)
            {
                SkinnableForm sf = this.ParentForm as SkinnableForm;
                if (sf != null)
                {
                sf.CloseClick+=new EventHandler<FormClosingEventArgs>(sf_CloseClick);
					sf.HelpMenuOpening += new CancelEventHandler(sf_HelpMenuOpening);
					sf.HelpMenuItems.AddRange(new ToolStripItem[] {
					   menuShowTips,
					   menuShowQuickStart,
                       menuShowUserGuide,
                       menuShowUpdates,
                       menuShowUpdates,
                       menuReportBugs,
                       menuShowUpgrade,
					   new ToolStripSeparator(),
					   menuShowAbout,
                       new ToolStripSeparator(),
                       menuShowLicense
                        });
                }
            }

            // Tips are shown only when the service reports a startup run; the first-start flag is
            // passed along for TipsForm to decide.
            m_isFirstStart = AppConfigManager.IsFirstStart;
            if(m_srv.IsStartUp)
                TipsForm.ShowTipsIfNecessary(ParentForm, m_isFirstStart);
            
            //Does the app need "action to do" when we have started?
            SEUICommand startupCommand=SEUICommandFactory.Instance.CreateCommand(
                SESrv.Instance.StartUpCommand,
                this,
                ParentForm);
            
            if(startupCommand!=null)
                startupCommand.Execute();
       }

        private void sf_HelpMenuOpening(object sender, CancelEventArgs e)
		{
			ContextMenuStrip cms = sender as ContextMenuStrip;
			if (cms != null)
			{
				//No more conditional menu items
			}
		}
		
		void sf_CloseClick(object sender, FormClosingEventArgs e)
		{
			// The question is asked only when DialogBox.ShouldAsk allows it for this key;
			// otherwise closing goes ahead without a prompt.
			if (DialogBox.ShouldAsk("AskFor.Closing"))
			{
				if (DialogBox.ShowDialog(this, "AskFor.Closing", LocalizedString.Get("Message.Confirm.Close")) == DialogResult.Cancel){
					// Setting Cancel stops the form from closing when the user picks Cancel.
					e.Cancel = true;
				}
			}
		}

        private void menuShowTips_Click(object sender, EventArgs e)
		{
			SEUICommand seqs = SEUICommandFactory.Instance.CreateShowTips(ParentForm);
			seqs.Execute();
		}

        private void toolBtnFind_Click(object sender, EventArgs e)
        {
            // An empty search box shows an error instead of opening a view.
            if (string.IsNullOrEmpty(toolTxtSearch.Text))
                MessageBoxHelper.Get().ShowError("Search.FieldEmpty");
            else
            {
                // Example: typing "report" gives {"text": "report", "contentSearch": "1"}, passed
                // as the SESearchView data.
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("text", toolTxtSearch.Text);
                param.Add("contentSearch", "1");

                UIViewProperty viewProperty = new UIViewProperty(
                    typeof(SESearchView), 
                    null, 
                    param,
                    LocalizedString.Get("Menu.Find.File"),
                    ImageHelper.GetBitmap("image.Find"),
                    ViewNames.FIND_FILE_VIEW);
                m_explorerManager.LoadView(viewProperty);
            }
        }

        private void toolBtnAdvancedSearch_Click(object sender, EventArgs e)
        {
            // Unlike the plain find, this runs with an empty box too; "extraCriterias" = "1"
            // replaces "contentSearch", and the title is built as "X (Y)" from the two localized
            // strings.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("text", toolTxtSearch.Text);
            param.Add("extraCriterias", "1");

            UIViewProperty viewProperty = new UIViewProperty(
                typeof(SESearchView), 
                null, 
                param,
                string.Format("{0} ({1})"
                              , LocalizedString.Get("Menu.Find.File")
                              , LocalizedString.Get("Menu.AdvancedSearch")),
                ImageHelper.GetBitmap("image.AdvancedSearch"),
                ViewNames.FIND_FILE_VIEW);
            m_explorerManager.LoadView(viewProperty);
        }


        private void toolTxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData includes modifiers, so only a bare Enter runs the search; Shift+Enter or
            // Ctrl+Enter do not.
            if(e.KeyData == Keys.Return)
                toolBtnFind.PerformClick();
        }

        private void toolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }

        #region singleton

		/// <summary>
		/// Static, so all instances share it; InitSECore replaces it on each call and it stays set
		/// after the control is disposed.
		/// </summary>
		internal static UIContext _context = null;

	    #endregion

	}
}
