/*
 * Routes task notifications from TaskPlayer onto the UI thread of one attached control, and lists
 * the tasks in a single shared progress form. AttachTo records the control and subscribes to
 * TaskPlayer's registered and unregistered events. The handlers post AddNewTask or RemoveTask
 * through BeginInvoke when they are raised off the UI thread. AddNewTask creates the form lazily,
 * owned by the control. All state is static, so there is one attached control and one form per
 * process. The form refuses to close while tasks run, and the attached control's disposal detaches
 * the manager.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalreTix.Client.PM.Task;
using ZalreTix.Common;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Client.Windows.Progression
{
	/// <summary>
	/// 在UI线程上管理任务和进度显示
	/// </summary>
	public class UIProgressManager
	{
		/// <summary>
		/// Guards progressForm in AddNewTask, RemoveTask and the closing handler, which can run on
		/// different threads.
		/// </summary>
		static readonly object syncLock = new object();
		static ProgressForm progressForm = null;
		static Control parentControl = null;
		static readonly List<IBaseTask> tasks = new List<IBaseTask>();

		/// <summary>
		/// <para>把进度管理器关联到指定控件的消息循环。否则可能导致界面停滞不前（消息泵堵塞）。</para>
		/// <para>注意：
		///		1、该方法置缺省的关联控件，调用该方法前不能指定其它缺省关联控件（不论显式关联还是隐式关联）；
		///		2、在关联控件销毁前，必须确保调用本方法、或调用 DetachFrom() 取消关联。
		/// </para>
		/// </summary>
		/// <param name="ctrl">任意从 Control 派生的控件。</param>
		public static void AttachTo(Control ctrl)
		{
			// A null ctrl is accepted: any previous control is still detached and the events are
			// subscribed, but the handlers ignore events while parentControl is null.
			if (ctrl != null)
			{
				if (ctrl.IsDisposed)
					throw new ArgumentException();

				// Hooking Disposed lets Control_Disposed detach when the control is destroyed.
				ctrl.Disposed += new EventHandler(Control_Disposed);
			}

			//解除关联
			//目的：把传入的关联控件设置为默认的控件（如果在此之前调用过本方法）
			if (parentControl != null)
				DetachFrom(parentControl);

			parentControl = ctrl;

			TaskPlayer.TaskRegistered += new EventHandler(TaskPlayer_TaskRegistered);
			TaskPlayer.TaskUnRegistered += new EventHandler(TaskPlayer_TaskUnRegistered);
		}

		static void TaskPlayer_TaskRegistered(object sender, EventArgs e)
		{
			IBaseTask task = sender as IBaseTask;

			if (parentControl != null && task != null)
			{
				TaskRegisteredArgs args = (TaskRegisteredArgs)e;
				// Handled is set only when a control is attached and the task is about to be shown
				// here.
				args.Handled = true;

				// BeginInvoke posts the call without blocking the task's thread on the UI thread.
				if (parentControl.InvokeRequired)
				{
					parentControl.BeginInvoke((MethodInvoker)delegate { UIProgressManager.AddNewTask(task); });
				}
				else
				{
					UIProgressManager.AddNewTask(task);
				}
			}
		}

		static void TaskPlayer_TaskUnRegistered(object sender, EventArgs e)
		{
			IBaseTask task = sender as IBaseTask;
			if (parentControl != null && task != null)
			{
				if (parentControl.InvokeRequired)
				{
					// 任务完成后的控件 UI 动作必须在UI线程上执行
					parentControl.BeginInvoke((MethodInvoker)delegate { UIProgressManager.RemoveTask(task); });
				}
				else
				{
					UIProgressManager.RemoveTask(task);
				}
			}
		}

		static void RemoveTask(IBaseTask task)
		{
			lock (syncLock)
			{
				if (progressForm != null)
				{
					progressForm.RemoveTask(task);
				}
			}
		}

		/// <summary>
		/// 取消进度管理器与指定控件的消息循环的关联
		/// </summary>
		/// <param name="ctrl">任意从 Control 派生的控件。</param>
		public static void DetachFrom(Control ctrl)
		{
			if (ctrl != null)
			{
				// Passing a disposed control, or one other than the attached control, throws
				// ArgumentException.
				if (ctrl.IsDisposed || parentControl != ctrl)
					throw new ArgumentException();

				ctrl.Disposed -= new EventHandler(Control_Disposed);
				parentControl = null;
			}

			// These unsubscribes also run for a null ctrl, so DetachFrom(null) stops event
			// handling while leaving parentControl as it was.
			TaskPlayer.TaskRegistered -= new EventHandler(TaskPlayer_TaskRegistered);
			TaskPlayer.TaskUnRegistered -= new EventHandler(TaskPlayer_TaskUnRegistered);
		}


		static void Control_Disposed(object sender, EventArgs e)
		{
			DetachFrom(parentControl);
		}

		#region TaskPlayer 调用的方法
		public static void AddNewTask(IBaseTask task)
		{
			if (task == null) throw new ArgumentNullException();

			lock (syncLock)
			{
				// A new form is built when none exists yet, when FormClosing has cleared the
				// reference, or when the old form was disposed.
				if (progressForm == null || progressForm.IsDisposed)
				{
					progressForm = new ProgressForm();
					progressForm.FormClosing += new FormClosingEventHandler(ProgressForm_FormClosing);
					// The attached control becomes the form's owner window.
					progressForm.Show(parentControl);
				}

				progressForm.AddNewTask(task);
			}
		}
		#endregion

		static void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			lock (syncLock)
			{
				if (progressForm != null)
				{
					// A form that still has running tasks cannot be closed.
					if (progressForm.HasRunningTasks)
					{
						// 如果有任务尚未执行完成，则取消关闭
						e.Cancel = true;
					}
					else
					{
						// 取消事件处理
						progressForm.FormClosing -= new FormClosingEventHandler(ProgressForm_FormClosing);
						// With the reference cleared, the next AddNewTask builds a new form.
						progressForm = null;
					}
				}
			}
		}
	}
}
