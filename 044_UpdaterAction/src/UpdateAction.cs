using System;
using UpdaterInterfaces;

namespace Com.EltaNex.Updater
{
	public delegate void UpdateActionLogCallBack(string message);

	/// <summary>
	/// An updater engine the application can start.
	/// </summary>
	public interface IApplicationUpdater
	{
	}

	/// <summary>
	/// Base of the post-update actions named in the actions file; the factory sets the line's
	/// information and the log callback, then calls Execute.
	/// </summary>
	public abstract class UpdateAction
	{
		private UpdaterActionInfo m_actionInfo;
		private UpdateActionLogCallBack m_logBackCallBack;

		public abstract void Execute(UpdateContext context);

		public UpdaterActionInfo ActionInfo
		{
			get { return m_actionInfo; }
		}

		public void SetInfo(UpdaterActionInfo info)
		{
			m_actionInfo = info;
		}

		public UpdateActionLogCallBack LogBackCallBack
		{
			get { return m_logBackCallBack; }
			set { m_logBackCallBack = value; }
		}

		protected void Log(string message, params object[] args)
		{
			if (m_logBackCallBack != null && !string.IsNullOrEmpty(message))
				m_logBackCallBack(string.Format(message, args));
		}
	}

	public class UpdateActionEventArgs : EventArgs
	{
		private readonly UpdaterActionInfo m_actionInfo;

		public UpdateActionEventArgs(UpdaterActionInfo actionInfo)
		{
			m_actionInfo = actionInfo;
		}

		public UpdaterActionInfo ActionInfo
		{
			get { return m_actionInfo; }
		}
	}
}
