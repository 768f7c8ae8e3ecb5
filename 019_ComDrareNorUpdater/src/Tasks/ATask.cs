/*
 * Base for the updater's steps: each task gets an UpdateInfo at construction, which must not be
 * null, does its work in Perform, undoes it in Rollback and cleans up in Dispose. None of these
 * three does anything unless a subclass overrides it. Subclasses report progress through two
 * events: OnLogWrite sends text to LogWrite subscribers, or to the trace output when there are
 * none, and GoNextStep raises NextStep.
 */
using System;

using Com.DrareNor.Updater.Model;

namespace Com.DrareNor.Updater.Tasks
{
	internal abstract class ATask : IDisposable
	{
		#region Class attributes
		private EventHandler<TextEventArgs> _logWriteHandler;
		private EventHandler _nextStepHandler;
		#endregion

		#region Events
		public event EventHandler<TextEventArgs> LogWrite
		{
			add { _logWriteHandler += value; }
			remove { _logWriteHandler -= value; }
		}
		public event EventHandler NextStep
		{
			add { _nextStepHandler += value; }
			remove { _nextStepHandler -= value; }
		}
		#endregion
		
		#region Instance attributes
		protected UpdateInfo uInfos = null;

		public UpdateInfo UpdateInfos
		{
			get { return uInfos; }
			set { uInfos = value; }
		}
		#endregion

		#region Instance constructors
		public ATask(UpdateInfo ui)
		{
			if (ui == null)
				throw new ArgumentNullException();

			uInfos = ui;
		}
		#endregion

		#region Instance methods
		public virtual void Perform() 
		{}
		public virtual void Rollback()
		{}
		protected void OnLogWrite(string text, bool newLine) 
		{
			if (_logWriteHandler != null)
				_logWriteHandler(this, new TextEventArgs(text + (newLine ? "\r\n" : "")));
			else
				System.Diagnostics.Trace.Write("?> " + text + (newLine ? "\r\n" : ""));
		}
        /// <summary>
        /// Null or empty text is dropped here, so this overload cannot send a lone line break; the
        /// two-argument overload can.
        /// </summary>
        protected void OnLogWrite(string text)
        {
            if (!String.IsNullOrEmpty(text))
                OnLogWrite(text, true);
        }
		protected void GoNextStep()
		{
            if (_nextStepHandler != null)
                _nextStepHandler(this, EventArgs.Empty);
		}
		#endregion

        #region IDisposable Members
        virtual public void Dispose()
        { }
        #endregion
    }
}
