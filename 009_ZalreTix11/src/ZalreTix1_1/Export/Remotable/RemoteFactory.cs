/*
 * Remotable entry object that hands a client in another process this application's service
 * singletons and UI logic objects. The constructor fetches every reference once, from the
 * Remote*Service.Get() methods, UILogicSingleton and RightLogic.Get. The read-only properties then
 * return those captured references. Because it derives from MarshalByRefObject, a client receives
 * a proxy and its calls run in this process. Write and WriteLine relay formatted text to this
 * process's console.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Com.EltaNex.Common.CalneDex.Remotable;
using Com.EltaNex.Common.FolderService;
using SEInterfaces;
using SEInterfaces.UILogic;
using SEInterfaces.Remotable;
using UILogic;


namespace ZalreTix1_1.Export.Remotable
{
	public class RemoteFactory : MarshalByRefObject, IRemoteFactory 
	{
		readonly IRemotePeerService m_ps;
		readonly IRemoteGroupService m_gs;
		readonly IRemoteFolderService m_fs;
		readonly IRemoteDocumentService m_ds;


		readonly IDocumentLogic m_dl;
		readonly IFolderLogic m_fl;
		readonly IGroupLogic m_gl;
		readonly IRemotePermissionManager m_perms;
		readonly IRightLogic m_rl;
		private IUserLogic m_ul;
		readonly IRemoteGlobalService m_gbls;

		/// <summary>
		/// The container control is passed only to the folder logic lookup, as the Explorer source,
		/// and to the right logic lookup.
		/// </summary>
		public RemoteFactory(Control container)
		{
			m_ps = RemotePeerService.Get();
			m_gs = RemoteGroupService.Get();
			m_fs = RemoteFolderService.Get();
			m_ds = RemoteDocumentService.Get();

			m_dl = UILogicSingleton.GetDocumentLogic();
			m_fl = UILogicSingleton.GetFolderLogic(UISource.Explorer, container);
			m_gl = UILogicSingleton.GetGroupLogic();
			m_perms = RemotePermissionManager.Get();
			m_ul = UILogicSingleton.GetUserLogic(); ;
			m_rl = UILogic.RightLogic.Get(container);
			m_gbls = RemoteGlobalService.Get();
			
		}

		/// <summary>
		/// Returning null gives the marshalled object an unlimited lease, so a client's proxy stays
		/// valid however long it is idle.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Ping has no body; a client can call it to see whether the proxy still reaches this
		/// process.
		/// </summary>
		public void Ping(){}

		public IDocumentLogic DocumentUILogic { get { return m_dl; } }
		public IRightLogic RightLogic { get { return m_rl; } }
		public IFolderLogic FolderUILogic { get { return m_fl; } }
		public IGroupLogic GroupUILogic { get { return m_gl; } }
		public IRemotePeerService PeerService { get { return m_ps; } }
		public IRemoteGroupService GroupService { get { return m_gs; } }
		public IRemoteFolderService FolderService { get { return m_fs; } }
		public IRemoteDocumentService DocumentService { get { return m_ds; } }
		public IRemotePermissionManager PermissionService { get { return m_perms; } }
		public IRemoteGlobalService GlobalService { get { return m_gbls; } }

		
		/// <summary>
		/// Formatting errors, such as a format item that refers to a missing argument, are caught
		/// and written to Trace instead of going back to the remote caller.
		/// </summary>
		public void Write(string message, params object[] args)
		{
			try
			{
				Console.Write(message, args);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(String.Format("LogMessage error {0}", ex));
			}
		}

		public void WriteLine(string message, params object[] args)
		{
			try
			{
				Console.WriteLine(message, args);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(String.Format("LogMessage error {0}", ex));
			}
		}
	}
}
