using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CustomUIControls
{
    /// <summary>
    /// The notification window shown over the taskbar: notifications are shown one after another,
    /// each for its show + stay + hide times (kept while the mouse is over it), drawn on the
    /// background bitmap with the title and content in their rectangles. A notification of a
    /// group already waiting joins it (its SubNotifications). Title/content clicks are reported;
    /// the close bitmap closes it.
    /// </summary>
    public class TaskbarNotifier : Form
    {
        public event EventHandler TitleClick;
        public event EventHandler ContentClick;
        public event EventHandler CloseClick;

        /// <summary>
        /// ShowAsync may run on any thread, so every access to the queue is locked. current is only
        /// touched on the form's thread.
        /// </summary>
        private readonly Queue<TaskBarNotification> queue = new Queue<TaskBarNotification>();
        private readonly Timer timer = new Timer();
        private TaskBarNotification current;
        private Bitmap closeBitmap;
        private Point closeLocation;
        private Rectangle titleRectangle;
        private Rectangle contentRectangle;
        private bool displayNotifications = true;

        public TaskbarNotifier()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.Manual;
            this.Size = new Size(170, 120);
            this.timer.Tick += timer_Tick;
            this.CloseClickable = true;
            this.ContentClickable = true;
        }

        public CanShowNotifCallBack CanShowNotifCallBack { get; set; }
        public CanShowNotifCallBack CanGroupNotifCallBack { get; set; }
        public GetNotificationGroupCallBack GetNotificationGroupCallBack { get; set; }
        public bool CloseClickable { get; set; }
        public bool TitleClickable { get; set; }
        public bool ContentClickable { get; set; }
        public bool EnableSelectionRectangle { get; set; }
        public bool KeepVisibleOnMousOver { get; set; }
        public bool ReShowOnMouseOver { get; set; }

        public Rectangle TitleRectangle
        {
            get { return this.titleRectangle; }
            set { this.titleRectangle = value; }
        }

        public Rectangle ContentRectangle
        {
            get { return this.contentRectangle; }
            set { this.contentRectangle = value; }
        }

        /// <summary>
        /// False: notifications are dropped.
        /// </summary>
        public bool DisplayNotifications
        {
            get { return this.displayNotifications; }
            set { this.displayNotifications = value; }
        }

        /// <summary>
        /// The notification shown, null when none is.
        /// </summary>
        public TaskBarNotification CurrentNotification
        {
            get { return this.current; }
        }

        public void SetBackgroundBitmap(Bitmap bitmap, Color transparencyColor)
        {
            this.BackgroundImage = bitmap;
            this.TransparencyKey = transparencyColor;
            // The form takes the bitmap's size, so the bitmap must not be null.
            this.Size = bitmap.Size;
        }

        public void SetCloseBitmap(Bitmap bitmap, Color transparencyColor, Point location)
        {
            this.closeBitmap = bitmap;
            // This changes the caller's bitmap in place.
            this.closeBitmap.MakeTransparent(transparencyColor);
            this.closeLocation = location;
        }

        /// <summary>
        /// Queues the notification (from any thread).
        /// </summary>
        public void ShowAsync(TaskBarNotification notification)
        {
            // Dropped notifications never reach the queue, so they are not shown later either.
            if (!this.displayNotifications) return;
            if (this.CanShowNotifCallBack != null && !this.CanShowNotifCallBack(notification)) return;
            lock (this.queue)
            {
                // Grouping only looks at notifications still waiting, never at the one shown. A
                // null State never groups.
                if (this.CanGroupNotifCallBack != null && this.CanGroupNotifCallBack(notification))
                {
                    foreach (TaskBarNotification waiting in this.queue)
                    {
                        if (waiting.State != null && waiting.State.Equals(notification.State))
                        {
                            if (waiting.SubNotifications == null) waiting.SubNotifications = new List<TaskBarNotification>();
                            // The joined notification is not queued itself. It only raises the
                            // count in the grouped content.
                            waiting.SubNotifications.Add(notification);
                            return;
                        }
                    }
                }
                this.queue.Enqueue(notification);
            }
            // When no handle exists yet, or when already on the form's thread, ShowNext runs
            // directly on the caller.
            if (this.IsHandleCreated && this.InvokeRequired)
                this.BeginInvoke((MethodInvoker)this.ShowNext);
            else
                this.ShowNext();
        }

        /// <summary>
        /// Drops the waiting notifications and hides the one shown.
        /// </summary>
        public void EmptyTaskBar()
        {
            // Hide is called without marshalling, so this belongs on the form's thread.
            lock (this.queue)
                this.queue.Clear();
            this.HideCurrent();
        }

        private void ShowNext()
        {
            // Only one notification is shown at a time. HideCurrent brings up the next one.
            if (this.current != null) return;
            lock (this.queue)
            {
                if (this.queue.Count == 0) return;
                this.current = this.queue.Dequeue();
            }
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // The window sits at the bottom right of the primary screen's working area, 2 px from
            // its edges. With an area of 1920x1040 and a size of 170x120, it lands at (1748, 918).
            this.Location = new Point(area.Right - this.Width - 2, area.Bottom - this.Height - 2);
            this.Invalidate();
            this.Show();
            // The three times are only summed into one tick, in milliseconds: 500 + 3000 + 500
            // gives 3500. Timer.Interval rejects values of 0 or less, hence the minimum of 1.
            this.timer.Interval = Math.Max(1, this.current.TimeToShow + this.current.TimeToStay + this.current.TimeToHide);
            this.timer.Start();
        }

        private void HideCurrent()
        {
            this.timer.Stop();
            // current must be cleared before ShowNext, which does nothing while a notification is
            // shown.
            this.current = null;
            this.Hide();
            this.ShowNext();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // The timer keeps running, so the mouse check repeats every interval until the pointer
            // leaves.
            if (this.KeepVisibleOnMousOver && this.Bounds.Contains(Control.MousePosition)) return;
            this.HideCurrent();
        }

        private string GroupedContent()
        {
            if (this.current.SubNotifications == null || this.GetNotificationGroupCallBack == null)
                return this.current.Content;
            string format = this.GetNotificationGroupCallBack(this.current);
            // The count includes the shown notification itself. With 2 sub-notifications, {0}
            // becomes 3.
            return format == null ? this.current.Content : string.Format(format, this.current.SubNotifications.Count + 1);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.current == null) return;
            // A long title is cut with an ellipsis. The content wraps inside its rectangle
            // instead.
            using (Font bold = new Font(this.Font, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, this.current.Title, bold, this.titleRectangle, Color.Black, TextFormatFlags.WordEllipsis);
            TextRenderer.DrawText(e.Graphics, this.GroupedContent(), this.Font, this.contentRectangle, Color.Black, TextFormatFlags.WordBreak);
            if (this.closeBitmap != null && this.CloseClickable)
                e.Graphics.DrawImage(this.closeBitmap, this.closeLocation);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // The close area is tested first, so it wins where it overlaps the title or content.
            // Each click raises at most one event.
            if (this.closeBitmap != null && this.CloseClickable && new Rectangle(this.closeLocation, this.closeBitmap.Size).Contains(e.Location))
            {
                if (this.CloseClick != null) this.CloseClick(this, EventArgs.Empty);
                this.HideCurrent();
            }
            else if (this.TitleClickable && this.titleRectangle.Contains(e.Location))
            {
                if (this.TitleClick != null) this.TitleClick(this, EventArgs.Empty);
            }
            else if (this.ContentClickable && this.contentRectangle.Contains(e.Location))
            {
                if (this.ContentClick != null) this.ContentClick(this, EventArgs.Empty);
            }
        }
    }
}
