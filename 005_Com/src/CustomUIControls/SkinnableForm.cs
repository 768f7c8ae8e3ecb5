using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CustomUIControls
{
    /// <summary>
    /// The product's window frame (a plain form here): a help menu ("?") the window fills, the
    /// caption buttons that may be hidden, minimizing to the tray, and the user's close reported
    /// (cancellable) through CloseClick.
    /// </summary>
    public class SkinnableForm : FlashForm, ISupportInitialize
    {
        public event EventHandler<FormClosingEventArgs> CloseClick;
        public event CancelEventHandler HelpMenuOpening;

        private readonly MenuStrip menu;
        private readonly ToolStripMenuItem helpMenu;
        private bool hideControlBoxes;
        private bool hideButtons;
        private bool systrayBox = true;
        private bool initialized;

        public SkinnableForm()
        {
            this.helpMenu = new ToolStripMenuItem("?");
            this.helpMenu.DropDownOpening += helpMenu_DropDownOpening;
            this.menu = new MenuStrip();
            this.menu.Dock = DockStyle.Top;
            this.menu.Visible = false;
            this.menu.Items.Add(this.helpMenu);
            this.Controls.Add(this.menu);
        }

        /// <summary>
        /// The help menu's items; the menu shows once it has some.
        /// </summary>
        public ToolStripItemCollection HelpMenuItems
        {
            get
            {
                this.menu.Visible = true;
                return this.helpMenu.DropDownItems;
            }
        }

        /// <summary>
        /// True: no minimize/maximize buttons.
        /// </summary>
        public bool HideControlBoxes
        {
            get { return this.hideControlBoxes; }
            set { this.hideControlBoxes = value; this.MinimizeBox = this.MaximizeBox = !value; }
        }

        /// <summary>
        /// True: no caption buttons at all.
        /// </summary>
        public bool HideButtons
        {
            get { return this.hideButtons; }
            set { this.hideButtons = value; this.ControlBox = !value; }
        }

        /// <summary>
        /// True: minimizing hides the window (to the tray).
        /// </summary>
        public bool SystrayBox
        {
            get { return this.systrayBox; }
            set { this.systrayBox = value; }
        }

        public void SetDefaultButton(Button button)
        {
            this.AcceptButton = button;
        }

        /// <summary>
        /// Runs once, before the window first shows (after the designer's initialization).
        /// </summary>
        protected virtual void CustomEndInit()
        { }

        public void BeginInit()
        { }

        /// <summary>
        /// The designer's initialization is over: the window's own part runs (once).
        /// </summary>
        public void EndInit()
        {
            if (!this.initialized)
            {
                this.initialized = true;
                this.CustomEndInit();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            this.EndInit();
            base.OnLoad(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (this.systrayBox && this.WindowState == FormWindowState.Minimized && this.Visible)
                this.Hide();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && this.CloseClick != null)
                this.CloseClick(this, e);
            base.OnFormClosing(e);
        }

        private void helpMenu_DropDownOpening(object sender, EventArgs e)
        {
            if (this.HelpMenuOpening != null)
                this.HelpMenuOpening(this, new CancelEventArgs());
        }
    }
}
