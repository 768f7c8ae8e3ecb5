/*
 * Represents a remote folder, or a recycle-bin folder, as a shell namespace item identified by a
 * Guid and an ItemType. Every read of RemoteFolder asks FolderService for the folder again, and
 * RemoteGroup resolves the group through that folder. GetChildren picks the normal-folder or
 * recycle-bin listing by Type, and both listings turn remote objects into explorer items through
 * remoteHelper.GetExplorerObject. Remoting failures are swallowed quietly, other exceptions go to
 * MessageBoxHelper, and each method falls back to a placeholder value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalleNia.EZNamespaceExtensions;
using Com.EltaNex.Common.Localization;
using SEInterfaces.Remotable;
using System.IO;
using ZalreTixWinExplorer.Helper;
using ZalreTixWinExplorer.Helper.Column;
using ZalreTixWinExplorer.Helper.CommonImp;
using ZalreTixWinExplorer.Helper.Icon;
using ZalreTixWinExplorer.Helper.Menu;
using ZalreTixWinExplorer.Helper.Forms;
using Com.EltaNex.Common.CalneDex.Permissions;

namespace ZalreTixWinExplorer
{
	/// <summary>
	/// Summary description for SEFolder.
	/// </summary>
	public class SEFolder : SEFolderNode,SEItemInterface
	{
		private readonly Guid id;
		private readonly ItemType itemType;

		public SEFolder( Guid id, ItemType itemType ) : base( true )
		{
			this.id = id;
			this.itemType = itemType;
		}
		
		public override IRemoteGroup RemoteGroup
		{
			get
			{
				// Each access makes two service lookups; when RemoteFolder is null this throws
				// NullReferenceException, which the calling methods catch.
				return GroupService.GetGroupById( RemoteFolder.GroupId );
			}
		}

		public IRemoteFolder RemoteFolder
		{
			get
			{
				// Nothing is stored, so methods that read RemoteFolder several times, such as
				// GetFileDescriptor, fetch it that many times.
				return FolderService.GetFolderById( id );
			}
		}

		public override Guid Id
		{
			get
			{
				return id;
			}
		}

		public override ItemType Type
		{
			get
			{
				return itemType;
			}
		}

		/// <summary>
		/// 取得列信息
		/// </summary>
		/// <returns></returns>
		public override ShellColumn[] GetColumns()
		{
			return SEShellColumnBuilder.Get().FolderFileColumns;
		}

		/// <summary>
		/// 取得得在“相关任务”任务框中显示的属性
		/// </summary>
		/// <returns></returns>
		public override int[] GetXPTaskPaneColumnIndices()
		{
			// A one-element array whose only entry is 0, which selects the column at index 0.
			return new int[1];
		}
		
		/// <summary>
		/// 改名称
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public override bool OnChangeName( ChangeNameEventArgs e )
		{
			try
			{
				//判断是否有重命名权限
				Permission p=PermissionService.GetPermission(this.Id);
				// Renaming goes ahead only when the permission reports RightEnum.Remove; otherwise
				// false is returned and nothing changes.
				if(p.hasPerm(RightEnum.Remove))
				{
					MenuItemActionExecutor.RemaneFolder( e, this );
					// After the rename, the folder is reloaded through remoteHelper.
					SEFolderNode.remoteHelper.ReloadFolder(Id);
					return true;
				}
				else
					return false;
				
			}
			catch ( System.Runtime.Remoting.RemotingException )
			{
				// Remoting failures give false with no message; other exceptions are shown to the
				// user before returning false.
				return false;
			}
			catch ( ExplorerException ex )
			{
				MessageBoxHelper.ShowError( ex.Message );
				return false;
			}
			catch ( Exception ex )
			{
				MessageBoxHelper.ShowError( ex );
				return false;
			}
		}

		public override void GetOverlayIcon( GetOverlayIconEventArgs e )
		{
			lock(this)
			{
				try
				{
					// Deleted remote folders, and any item created as RecycleFolder, get the
					// icon-file overlay; all other items use the base overlay.
					if ( RemoteFolder != null && ( RemoteFolder.IsDeleted || itemType == ItemType.RecycleFolder ) )
					{
						e.OverlayIconType = OverlayIconType.IconFile;
						string overlayIcon = IconHelper.GetIconPath( "bullet_delete.ico" );
						e.IconFile = IconHelper.GetIconPath( overlayIcon );
					}
					else
						base.GetOverlayIcon( e );
				}
				catch ( System.Runtime.Remoting.RemotingException )
				{
				}
				catch ( Exception ex )
				{
					MessageBoxHelper.ShowError( ex );
				}
						
			}
		}

		public override object GetColumnValue( ShellColumn column )
		{
			// Empty string is the result for a missing remote folder and for unlisted identifiers.
			object columnValue = string.Empty;
			if ( RemoteFolder == null )
				return columnValue;
			
			try
			{
				// Dates are converted to local time, 35 yields a localized string rather than
				// remote data, 39 yields the Guid itself, and 30 and default yield an empty
				// string.
				switch ( column.PropertyIdentifier )
				{				

					case 10:
						columnValue=RemoteFolder.Name;
						break;
					
					case 35:
						columnValue = LocalizedString.Get("Title.DirPane");
						break;

					case 31:
						columnValue=RemoteFolder.DateCreate.ToLocalTime();
						break;

					case 34:
						columnValue = RemoteFolder.DateUpdate.ToLocalTime();
						break;

					case 30:
						columnValue = string.Empty;
						break;

					case 37:
						columnValue = RemoteFolder.Description;
						break;

					case 39:
						columnValue = this.Id;
						break;

					default:
						columnValue = string.Empty;
						break;
				}
			}
			catch ( System.Runtime.Remoting.RemotingException )
			{
				// A remoting failure gives null rather than the empty string used for unknown
				// columns.
				columnValue = null;
			}
			catch ( Exception ex )
			{
				MessageBoxHelper.ShowError( string.Format( "Normal Error : {0}. ID : {1}",ex,this.Id ) );
				columnValue = null;
			}
			return columnValue;
		}

		public override int CompareTo( NSEItem otherItem, ShellColumn column )
		{			
			try
			{
				// This folder sorts before SEDocument and SERecycleBin items and after
				// SECheckOutDocFolder. Anything else is compared on the column values, and if
				// Comparer.Default throws, for example on mismatched types, the result is -1.
				if(otherItem is SEDocument)
					return -1;
				else if(otherItem is SERecycleBin)
					return -1;
				else if(otherItem is SECheckOutDocFolder)
				    return 1;
				else
					return Comparer.Default.Compare( GetColumnValue( column ), otherItem.GetColumnValue( column ) );
			}
			catch ( Exception )
			{
				return -1;
			}
		}

		public override void Serialize( BinaryWriter writer )
		{
			try
			{
				// The type is written as an int followed by the Guid as a string, so a reader must
				// take them in that order; write errors are ignored.
				writer.Write((int)Type);
				writer.Write( Id.ToString());
			}
			catch{}
		}

		public override string GetDisplayName()
		{
			try
			{
				// A null RemoteFolder throws here and yields an empty name.
				return RemoteFolder.Name;
			}
			catch
			{
				return String.Empty;
			}
		}

		public override void GetIconFileAndIndex( GetIconFileAndIndexEventArgs e )
		{
			try
			{
				// The icon is taken from the system image list, with the system directory as the
				// icon file.
				e.IconExtractMode = IconExtractMode.SystemImageList;
				e.IconFile=System.Environment.SystemDirectory;
			}
			catch
			{
			}
		}

		public override NSEItemAttributes GetAttributes( NSEItemAttributes requested )
		{
			//根据权限 返回属性
			NSEItemAttributes attributes = (NSEItemAttributes)0x20000000;		
			// Recycle folders get only the single flag set above, so rename, move, delete and
			// browsing are not offered.
			if ( itemType == ItemType.RecycleFolder )
			{
				return attributes;
			}

			try
			{
				// Only ItemType.Folder gains the extra flags, and only when the group exists and
				// grants access; an exception keeps whatever flags were set before it.
				if ( RemoteGroup != null && RemoteGroup.AccessGranted )
				{					
					//文件夹
					if ( itemType == ItemType.Folder )
					{
						attributes |= ( NSEItemAttributes.CanCopy | NSEItemAttributes.CanMove | NSEItemAttributes.CanRename | NSEItemAttributes.CanDelete | NSEItemAttributes.HasPropSheet | NSEItemAttributes.DropTarget | NSEItemAttributes.Browsable );
					}
				}
			}
			catch
			{
			}
			return attributes;
		}

		public override FileDescriptor GetFileDescriptor()
		{
			// Placeholder values ("error", current time) remain when the remote read fails; if the
			// name is read and a date read then fails, the real name stays with the current time.
			FileDescriptor fd = new FileDescriptor();
			fd.Attributes = FileAttributes.Directory;
			fd.FileName = "error";
			fd.CreationTime = DateTime.Now;
			fd.LastAccessTime = fd.CreationTime;
			fd.LastWriteTime = fd.LastAccessTime;

			try
			{
				fd.Attributes = FileAttributes.Directory;
				fd.FileName =  RemoteFolder.Name;
				fd.CreationTime = RemoteFolder.DateCreate.ToLocalTime();
				fd.LastAccessTime = RemoteFolder.DateUpdate.ToLocalTime();
				fd.LastWriteTime = fd.LastAccessTime;
			}
			catch ( System.Runtime.Remoting.RemotingException )
			{
			}
			catch ( Exception ex )
			{
				MessageBoxHelper.ShowError( ex );
			}

			return fd;
		}

		/// <summary>
		/// 根据设置的菜单命令 到处理相应的菜单事件
		/// </summary>
		/// <param name="e">菜单命令</param>
		public override void OnExecuteMenuItem( ExecuteMenuitemsEventArgs e )
		{
			// Menu handling is shared with the other folder types through SEFolderCommonImp.
			SEFolderCommonImp.OnExecuteMenuItem( e, this );
		}

		public override IEnumerable GetChildren( GetChildrenEventArgs e )
		{
			IEnumerable result = null;
			
			// Types other than Folder and RecycleBin get null rather than an empty list.
			if ( Type == ItemType.Folder )            
				result = GetChildrenForNormalFolder( e );   
			else if ( Type == ItemType.RecycleBin )            
				result = GetChildrenForRecyclelFolder( e );

			return result;
		}

		/// <summary>
		/// 得到回收站里的文件
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected IEnumerable GetChildrenForRecyclelFolder( GetChildrenEventArgs e )
		{
			ArrayList childrens = new ArrayList();
			// Without a remote connection the recycle listing is empty.
			if ( remoteHelper.CanRemoteConnect )
			{
				try
				{
					if ( RemoteGroup != null && RemoteGroup.AccessGranted )
					{				
						// A deleted recycle folder lists nothing.
						if (RemoteFolder.IsDeleted)
							return childrens;
				
						if ( ( e.ChildrenType & ChildrenType.Folders ) == ChildrenType.Folders )
						{
							// Only IRemoteFolder results become children, as RecycleFolder items
							// whose ParentFolder points back to this folder.
							IList<IRemoteFSObject> remoteFolders=DocumentService.FindRecycleData(Id,0);
							foreach (IRemoteFSObject remoteFolder in remoteFolders)
							{
								if(remoteFolder is IRemoteFolder)
								{
									SEFolder folder = remoteHelper.GetExplorerObject( remoteFolder.Id, ItemType.RecycleFolder, true ) as SEFolder;
									if (folder!=null)
									{
										childrens.Add(folder);
										folder.ParentFolder = this;
									}
								}
							}
						}				
			
						if ( ( e.ChildrenType & ChildrenType.Files ) == ChildrenType.Files )
						{
							IList<IRemoteFSObject> remoteDocuments=DocumentService.FindRecycleData(Id,1);		
							foreach (IRemoteFSObject remoteDocument in remoteDocuments)
							{
								SEDocument remoteDoc =remoteHelper.GetExplorerObject( remoteDocument.Id, ItemType.RecycleDocument, true ) as SEDocument;
								// ParentFolder is set only on items that came back as SEDocument.
								childrens.Add(remoteDoc);
								if (remoteDoc != null)
								{
									remoteDoc.ParentFolder=this;
								}
							}
						}	
					}
				}
				catch ( System.Runtime.Remoting.RemotingException )
				{

				}
				catch ( Exception ex )
				{
					MessageBoxHelper.ShowError( ex );
				}
			}
			return childrens;
		}		

		/// <summary>
		/// 得到普通文件夹下的文件
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected IEnumerable GetChildrenForNormalFolder( GetChildrenEventArgs e )
		{
			ArrayList childrens = new ArrayList();
			try
			{
				// A missing folder or group gives an empty list before any permission check.
				if ( RemoteFolder == null || RemoteGroup == null )
					return childrens;
				if ( RemoteGroup != null && RemoteGroup.AccessGranted )
				{		
					//检查用户是否对文件夹有浏览权限
					if(PermissionService.CheckPermission(this.Id,RightEnum.FilterQueryRead))
					{
						//	取得子文件夹
						if ( ( e.ChildrenType & ChildrenType.Folders ) == ChildrenType.Folders )
						{					
							// Subfolders that are not deleted are listed; deleted ones are removed
							// from remoteHelper as Folder items instead of being shown.
							IList<IRemoteFolder> remoteFolders=FolderService.GetSubFolders(Id);
							foreach (IRemoteFolder remoteFolder in remoteFolders)
							{
								if(!remoteFolder.IsDeleted)
								{
									SEFolder folder = remoteHelper.GetExplorerObject( remoteFolder.Id, ItemType.Folder, true ) as SEFolder;
									childrens.Add(folder);
								}
								else									
									remoteHelper.RemoveExplorerObject( remoteFolder.Id, ItemType.Folder );						
							}

						}

						//取得文件夹下的文件
						if ( ( e.ChildrenType & ChildrenType.Files )==  ChildrenType.Files )
						{
							IList<IRemoteDocument> remoteDocuments=FolderService.GetDocuments(RemoteFolder.Id);
							foreach (IRemoteDocument remoteDocument in remoteDocuments)
							{
								if(!remoteDocument.IsDeleted)
								{
									SEDocument remoteDoc =remoteHelper.GetExplorerObject( remoteDocument.Id, ItemType.Document, true ) as SEDocument;
									childrens.Add(remoteDoc);
									// The history item is looked up with false and listed right
									// after its document only when it exists.
									SEHistory history = remoteHelper.GetExplorerObject( remoteDocument.Id, ItemType.History, false) as SEHistory;	
									if(history!=null)childrens.Add(history);					
								}
								else
									remoteHelper.RemoveExplorerObject(remoteDocument.Id, ItemType.Document );								
							}
						}				
					}
				}
				
				return childrens;			
			}
			catch ( System.Runtime.Remoting.RemotingException )
			{
				// A remoting failure returns whatever children were gathered before it.
				return childrens;
			}
			catch ( Exception ex )
			{
				// After the message, control falls through to return the partly filled list.
				MessageBoxHelper.ShowError( ex );
			}

			return childrens;
		}		
	}
}
