using System.Collections.Generic;

namespace CustomUIControls
{
    /// <summary>
    /// One notification the taskbar notifier pops up: its title and text, the times (ms) it takes
    /// to show, stays and hides, whether it is logged, the state its callbacks decide on, and the
    /// notifications grouped under it.
    /// </summary>
    public class TaskBarNotification
    {
        private readonly bool log;
        private readonly object state;
        private readonly string title;
        private readonly string content;
        private readonly int timeToShow;
        private readonly int timeToStay;
        private readonly int timeToHide;
        private List<TaskBarNotification> subNotifications;

        public TaskBarNotification(bool log, object state, string title, string content, int timeToShow, int timeToStay, int timeToHide)
        {
            this.log = log;
            this.state = state;
            this.title = title;
            this.content = content;
            this.timeToShow = timeToShow;
            this.timeToStay = timeToStay;
            this.timeToHide = timeToHide;
        }

        public bool Log { get { return this.log; } }
        public object State { get { return this.state; } }
        public string Title { get { return this.title; } }
        public string Content { get { return this.content; } }
        public int TimeToShow { get { return this.timeToShow; } }
        public int TimeToStay { get { return this.timeToStay; } }
        public int TimeToHide { get { return this.timeToHide; } }

        public List<TaskBarNotification> SubNotifications
        {
            get { return this.subNotifications; }
            set { this.subNotifications = value; }
        }
    }
}
