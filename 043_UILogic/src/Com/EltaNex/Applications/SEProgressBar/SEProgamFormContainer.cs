using System;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.CalneDex;

namespace Com.EltaNex.Applications.SEProgressBar
{
	/// <summary>
	/// Contains a progressbar (here a SEProgramBarForm), and deals only 
	/// with UI, not with underlying components' logic 
	/// </summary>
	public sealed class SEProgamFormContainer : IDisposable, IPerformProgress
	{
		#region Private members

		bool isDisposed = false;
		readonly SEProgramBarForm barForm;
		/// <summary>
		/// Construction order matters: the Closed handler is attached before any behavior is set
		/// up, then Create is expected to attach a FormBehavior to barForm, which Init and
		/// AssertState rely on.
		/// </summary>
		private SEProgamFormContainer(ProgressBarType type)
		{
			barForm = new SEProgramBarForm();
			// Forwards the form's Closed event to this container's own Closed event, so
			// subscribers receive the container rather than the form as sender.
			barForm.Closed += new EventHandler(barForm_Closed);
			ProgressBarFormBehavior.Create(barForm, type);
			AbstractPanelBuilder builder = AbstractPanelBuilder.Create(type, barForm.CustumizableZone);
			barForm.FormBehavior.Init(builder);
		}



		#endregion

		#region IPerform Progress Implementation
		/// <summary>
		/// Add the steps count of the next task. The progress bar assert that the total won't exceed 
		/// the assumed total steps. (The task is not really performed.)
		/// </summary>
		public int ItemCount
		{
			get { return barForm.ItemCount; }
			set { barForm.ItemCount = value; }
		}

		/// <summary>
		/// Indicates if the form had been Disposed. This property is used by the showWaitFrm
		/// function to ensure that it is not called twice: Showwaitfrm continues performing
		/// the steps until the form is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return isDisposed; }
		}

		/// <summary>
		/// Executes the specified delegate synchronously on the thread that the control's underlying handle was 
		/// created on. Needed for interruption.
		/// </summary>
		/// <param name="method">A Delegate to a method that takes no parameters.</param>
		public void Invoke(Delegate method)
		{
			barForm.Invoke(method);
		}


		/// <summary>
		/// True if the form is on another thread than the current, hence it needs to call Invoke.
		/// </summary>
		public bool InvokeRequired
		{
			get { return barForm.InvokeRequired; }
		}
		#endregion

		#region Events
		private EventHandler cn;
		/// <summary>
		/// Usefull when you show a progressbar asynchronously.
		/// </summary>
		public event EventHandler Closed
		{
			// Synchronized locks the container instance, so subscriptions from several threads do
			// not lose handlers when the delegate is combined or removed.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { cn += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { cn -= value; }
		}
		private void barForm_Closed(object sender, EventArgs e)
		{
			OnClosed();
		}
		private void OnClosed()
		{
			// Runs on the form's thread, because the form raises Closed; with no subscriber
			// nothing is raised.
			if (cn != null)
				cn(this, EventArgs.Empty);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Creates a instance with the specified type.
		/// </summary>
		/// <param name="type">the structure of the progress bar form to display</param>
		/// <returns></returns>
		public static SEProgamFormContainer Create(ProgressBarType type)
		{
			
				SEProgamFormContainer progamFormContainer = new SEProgamFormContainer(type);
				
				return progamFormContainer;
			
		}

		/// <summary>
		/// Show the progress bar as a modal view.
		/// </summary>
		/// <returns></returns>
		public DialogResult ShowDialog()
		{
			return ShowDialog(null);
		}

		/// <summary>
		/// Show the progress bar as a modal view.
		/// </summary>
		/// <param name="parent">IWWin of the view</param>
		public DialogResult ShowDialog(Control parent)
		{
			AssertState();
			return barForm.ShowDialog(parent);
		}

		/// <summary>
		/// Show the progress bar as a modeless view whith the specified parent.
		/// </summary>
		/// <param name="parent">Parent Control.</param>
		public void Show(IWin32Window parent)
		{
			// Use Synchronous mode.
			if (barForm.InvokeRequired)
				barForm.Invoke((MethodInvoker)(() => { Show(parent); }));
			else
			{
				// The form's thread is reached through a synchronous Invoke that calls back into
				// Show, so the state checks and DoOnShow always run on the thread that owns the
				// form.
				AssertState();
				barForm.FormBehavior.DoOnShow(parent);
				if (parent != null)
					barForm.Show(parent);
				else
					barForm.Show();
			}
		}

		public bool TopMost
		{
			get { return barForm.TopMost; }
			set { barForm.TopMost = value; }
		}

		public void ChangeApparence(object arg)
		{
			barForm.FormBehavior.ChangeApparence(arg);
		}

		/// <summary>
		/// Show the progress bar as a modeless view.
		/// </summary>
		public void Show()
		{
			Show(null);
		}

		/// <summary>
		/// Disposes unmanaged resources 
		/// Form will be no longer usable
		/// </summary>
		public void Dispose()
		{
			// Calling Dispose more than once is allowed: the form is only disposed while it is
			// still alive, and the flag is set in every case.
			if (barForm != null && !barForm.IsDisposed)
			{
				barForm.Dispose();
			}
			isDisposed = true;
		}


		bool isClosed = false;
		/// <summary>
		/// True if the progress bar container is closed.
		/// </summary>
		public bool IsClosed
		{
			get { return isClosed; }
			set { isClosed = value; }
		}



		/// <summary>
		/// Closes the form.
		/// </summary>
		public void Close()
		{
			// Use Asynchronous mode.
			if (barForm.InvokeRequired)
				barForm.BeginInvoke((MethodInvoker)(() => { Close(); }));
			else
			{
				// Be sure that the form is not already disposed.
				if (!barForm.IsDisposed)
					barForm.Close();
				// This flag is set only after the close request has run on the form's thread. When
				// Close is called from another thread it returns before that happens, so IsClosed
				// can still read false for a while.
				isClosed = true;
			}
		}

		#endregion

		#region Form Progress

		/// <summary>
		/// <seealso cref="Com.EltaNex.Applications.SEProgressBar.IPerformProgress"/>
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="args"></param>
		public void Progress(IFSObject obj, params object[] args)
		{
			// Progress updates that arrive after the form has been disposed are silently dropped
			// instead of failing the assertions.
			if (!barForm.IsDisposed)
			{
				AssertState();
				barForm.Progress(obj, args);
			}
		}
		#endregion

		#region Misc methods

		/// <summary>
		/// Checks that the form and its behavior exist before any call that uses them.
		/// </summary>
		private void AssertState()
		{

			Assert.IsValid(barForm, "Form is not defined");
			Assert.IsValid(barForm.FormBehavior, "Form behavior is not defined");
		}

		#endregion
	}
}
