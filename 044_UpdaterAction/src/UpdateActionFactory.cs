/*
 * A single shared factory loads update actions and runs them in order. ExecuteActions takes the
 * actions-file path from the shared Context, parses it into UpdaterActionInfo entries, and creates
 * each action by reflection. An action is created only if its assembly's public key matches the
 * embedded hex constant. Each action then runs with the shared Context, the log callback and
 * before and after events, and its StopOnError setting decides whether a failure stops the rest.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UpdaterInterfaces;
using Com.EltaNex.Updater;
namespace UpdaterAction
{
	public class UpdateActionFactory
	{
		/// <summary>
		/// Compared against ConvertStringToHex output, so it must stay lowercase hex with no
		/// separators.
		/// </summary>
		private const string ZALRETIX_PUBLIC_KEY = "002400000480000094000000060200000024000052534131000400000100010039bff8dbe18e13df6d8053915296a4855370ff098bee7bd70d1652560730a6ab302856820c3cc6f16667eb6ea1ff0298fb382eed6d26c711e2c010c2685d2ccfaa62e0fc0f15dc733a10bfa91c5751b5bb173add97f7493e20edd7c2d5b7d7ed588568b4437764c64bb288ec8096498201d2facf1276670e1ff6d4d9ed037bb7";

		private static readonly UpdateActionFactory factory = new UpdateActionFactory();
		
		/// <summary>
		/// While this is null, Log drops every message, and actions receive no callback.
		/// </summary>
		private UpdateActionLogCallBack logCallBack = null;
		private UpdateContext context = null;

		public static UpdateActionFactory Instance {
			get {
				return factory;
			}
		}

		public UpdateActionLogCallBack LogCallBack {
			set {
				logCallBack = value;
			}
		}

		private EventHandler<UpdateActionEventArgs> afterUpdateAction;
		public event EventHandler<UpdateActionEventArgs> AfterUpdateAction {
			// Synchronized accessors lock the factory instance during subscribe and unsubscribe.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { afterUpdateAction += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { afterUpdateAction -= value; }
		}

		private EventHandler<UpdateActionEventArgs> beforeUpdateAction;
		public event EventHandler<UpdateActionEventArgs> BeforeUpdateAction {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				beforeUpdateAction += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				beforeUpdateAction -= value;
			}
		}

		protected void OnBeforeOrAfterAction( UpdateActionEventArgs args, bool before ) {					
			if ( before )
			{
				if ( beforeUpdateAction != null )
					beforeUpdateAction(this,args);
			}else
			{
				if ( afterUpdateAction != null)
					afterUpdateAction(this,args);
			}
		}

		/// <summary>
		/// Formats the message with args, for example "{0} deleted" and "a.lnk" gives "a.lnk
		/// deleted". Empty messages are ignored, and errors from formatting or from the callback
		/// are swallowed.
		/// </summary>
		public void Log(string message, params object[] args)
		{
			try
			{
				if ( !string.IsNullOrEmpty(message) && logCallBack!=null )
				{
					logCallBack(string.Format(message,args));
				}
			}
			catch{}
		}	

		public UpdateContext Context
		{
			get
			{
				// Created on first access and reused afterwards, so items set before
				// ExecuteActions reach every action.
				if ( context == null )
					context = new UpdateContext();

				return context;
			}
		}

		public void ExecuteActions() {
			// If this item is null or empty, the parser constructor throws ArgumentNullException.
			string updaterActionFile = Context[UpdateContextItem.UpdateActionsFile] as string;
			IUpdaterActionsParser parser = UpdaterActionsParser.GetParser(updaterActionFile);
			IList<UpdaterActionInfo> actions = parser.Parse();
			IList<UpdateAction> updateActions = CreateActions(actions);
			ExecuteActions(updateActions);
		}

		/// <summary>
		/// Null entries are skipped. If Execute throws, the callback stays attached and the after
		/// event is not raised. The error is logged, and it is rethrown only when StopOnError is
		/// set, which ends the loop.
		/// </summary>
		internal void ExecuteActions(IList<UpdateAction> actions) {
			if ( actions != null ) {
				foreach( UpdateAction action in actions ) {
					if ( action != null ) {
						try {
							OnBeforeOrAfterAction(new UpdateActionEventArgs(action.ActionInfo),true);
							action.LogBackCallBack = logCallBack;
							action.Execute(Context);
							action.LogBackCallBack = null;
							OnBeforeOrAfterAction(new UpdateActionEventArgs(action.ActionInfo),false);
						}
						catch(Exception ex) {
							Log("Error in ExecuteActions: {0}",ex.ToString());
							if ( action.ActionInfo.StopOnError ) {
								throw;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes two lowercase hex digits per byte, for example 0x0A becomes "0a" and 0xFF becomes
		/// "ff"; null or empty input gives "".
		/// </summary>
		private static string ConvertStringToHex(byte[] bytes) {
			StringBuilder sb = new StringBuilder();

			if ( bytes !=null && bytes.Length>0 ) {
				foreach(byte b in bytes) {
					if ( b <16)
						sb.AppendFormat("0{0:x}",b);
					else
						sb.AppendFormat("{0:x}",b);
				}
			}
			
			return sb.ToString();
		}

		/// <summary>
		/// Results keep the input order. A key mismatch, an unknown class or a type that does not
		/// derive from UpdateAction is dropped without logging. A load or construction error is
		/// written to the console and the log, and it is rethrown only when that entry's
		/// StopOnError is set.
		/// </summary>
		public static IList<UpdateAction> CreateActions(IList<UpdaterActionInfo> infos) {
			List<UpdateAction> actions = new List<UpdateAction>();
			foreach(UpdaterActionInfo info in infos) {
				try {
					// Assembly.Load resolves an assembly name through normal probing, not a file
					// path.
					Assembly a = Assembly.Load(info.AssemblyFile);
					byte []key = a.GetName().GetPublicKey();
					if ( ConvertStringToHex(key)==ZALRETIX_PUBLIC_KEY) {
						Type type = a.GetType(info.ClassName,false);
						if ( type != null ) {
							object o = a.CreateInstance(type.FullName);
							UpdateAction action = o as UpdateAction;
							if ( action !=null ) {
								action.SetInfo(info);
								actions.Add(action);
							}
						}
					}
				}catch(Exception e) {
					Console.WriteLine(e.ToString());
					Instance.Log("Error in CreateActions: {0}",e.ToString());
					if ( info.StopOnError ) {
						throw;
					}
				}
			}
			
			return actions;
		}
	}
}
