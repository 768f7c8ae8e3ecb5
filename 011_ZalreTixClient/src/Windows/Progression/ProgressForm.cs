using System.Collections.Generic;
using System.Windows.Forms;
using ZalreTix.Client.PM.Task;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Client.Windows.Progression
{
	/// <summary>
	/// The progress window: one line per running task (its name and progress), refreshed twice a
	/// second; a task leaves it when the task player unregisters it.
	/// </summary>
	public class ProgressForm : Form
	{
		private readonly ListView lvTasks = new ListView();
		private readonly Timer timer = new Timer();
		private readonly Dictionary<IBaseTask, ListViewItem> tasks = new Dictionary<IBaseTask, ListViewItem>();

		public ProgressForm()
		{
			Text = LocalizedString.Get("Title.Progress");
			lvTasks.Dock = DockStyle.Fill;
			lvTasks.View = View.Details;
			lvTasks.Columns.Add(string.Empty, 280);
			lvTasks.Columns.Add(string.Empty, 80);
			Controls.Add(lvTasks);
			Size = new System.Drawing.Size(400, 200);
			timer.Interval = 500;
			timer.Tick += delegate { foreach (var pair in tasks) pair.Value.SubItems[1].Text = pair.Key.Progress + "%"; };
			timer.Start();
		}

		public bool HasRunningTasks
		{
			get { return tasks.Count > 0; }
		}

		public void AddNewTask(IBaseTask task)
		{
			if (tasks.ContainsKey(task))
				return;
			var item = new ListViewItem(new string[] { task.Name, task.Progress + "%" });
			tasks.Add(task, item);
			lvTasks.Items.Add(item);
		}

		public void RemoveTask(IBaseTask task)
		{
			ListViewItem item;
			if (tasks.TryGetValue(task, out item))
			{
				tasks.Remove(task);
				lvTasks.Items.Remove(item);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				timer.Dispose();
			base.Dispose(disposing);
		}
	}
}
