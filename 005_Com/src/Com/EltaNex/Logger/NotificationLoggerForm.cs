/*
 * Shows one day's notifications from an INotificationService in a checked list and lets the user
 * view, check and delete them. Get hands out a single shared instance, and the Disposed handler
 * clears it so the next call builds a new one. Changing the date reloads the list through
 * LoadNotifications. An empty day shows a placeholder entry with Id -1, which the check,
 * double-click and item-check handlers all guard against. Deleting asks for confirmation, calls
 * the service, then reloads through the date handler. AddNotifications may be called from other
 * threads and inserts new entries only while the picker shows today.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;
using Com.DrareNor.Common;
using Com.DrareNor.Logger;

using SEInterfaces.MsgBox;

namespace Com.EltaNex.Logger
{
    /// <summary>
    /// This form allows user to read and manage notifications. 
    /// </summary>
    public class NotificationLoggerForm : Form
    {
        private Label notifForLbl;
        private DateTimePicker notifDateTimePicker;
        private CheckedListBox notifList;
        private Button OKBtn;
        private Button deleteBtn;
        private Button checkBtn;        

        /// <summary>
        /// Source of every reload and target of every deletion.
        /// </summary>
        private INotificationService ns = null;
        
        /// <summary>
        /// The one instance handed out by Get; reset to null when that form is disposed.
        /// </summary>
        private static NotificationLoggerForm notificationLoggerForm = null;
        
        private Container components = null;
        
        // This list keeps track of Notification objects according to date of the selected day
        private IList<Notification> list = null;


        /// <summary>
        /// Constructor of NotificationLoggerForm class.
        /// </summary>
        /// <param name="ns">NotificationService instance injected to this form</param>
        public NotificationLoggerForm(INotificationService ns)
        {
            this.InitializeComponent();
            this.Icon = ImageHelper.GetIcon("image.LogoSE");

            this.ns = ns;
            LocalizedString.LocalizeComponents(this);

            // A failure to load the button images is reported in an error box instead of aborting
            // construction.
            try
            {
                ImageHelper.SetImageToButton(this.OKBtn, ZalteVanImageIndex.OK_FORM_APPLY, ContentAlignment.MiddleLeft);
                ImageHelper.SetImageToButton(this.deleteBtn, ZalteVanImageIndex.DELETE_FORM, ContentAlignment.MiddleLeft);
            }
            catch (Exception e)
            {
                MessageBoxHelper.Get().ShowError(e);
            }
        }

        /// <summary>
        /// Returns the single instance of NotificationLoggerForm, creating it if needed.
        /// </summary>
        public static NotificationLoggerForm Get(INotificationService ns)
        {      
            // ns is used only when creating the instance; while one exists, the argument of later
            // calls is ignored.
            if (notificationLoggerForm == null)
            {            
                notificationLoggerForm = new NotificationLoggerForm(ns);
                notificationLoggerForm.Disposed += new EventHandler(notificationLoggerForm_Disposed);
            }
            return notificationLoggerForm;
        }

        public static Boolean IsNotificationFormOpen()
        {
            // True from creation by Get until disposal, whether or not the form is visible.
            return (notificationLoggerForm == null) ? false : true;
        }

        private static void notificationLoggerForm_Disposed(object sender, EventArgs args)
        {
            notificationLoggerForm = null;
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.notifList = new CheckedListBox();
            this.notifForLbl = new Label();
            this.notifDateTimePicker = new DateTimePicker();
            this.OKBtn = new Button();
            this.deleteBtn = new Button();
            this.checkBtn = new Button();
            this.SuspendLayout();
            // 
            // notifList
            // 
            this.notifList.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.notifList.CheckOnClick = true;
            this.notifList.Location = new Point(8, 48);
            this.notifList.Name = "notifList";
            this.notifList.Size = new Size(369, 214);
            this.notifList.TabIndex = 0;
            this.notifList.ItemCheck += new ItemCheckEventHandler(notifList_ItemCheck);
            this.notifList.DoubleClick += new EventHandler(notifList_DoubleClick);
            // 
            // notifForLbl
            // 
            this.notifForLbl.Anchor = AnchorStyles.Top;
            this.notifForLbl.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
            this.notifForLbl.Location = new Point(12, 16);
            this.notifForLbl.Name = "notifForLbl";
            this.notifForLbl.Size = new Size(144, 20);
            this.notifForLbl.TabIndex = 1;
            this.notifForLbl.Text = "Label.notification_of";
            this.notifForLbl.TextAlign = ContentAlignment.MiddleRight;
            //
            // notifDateTimePicker
            // 
            this.notifDateTimePicker.Anchor = AnchorStyles.Top;
            this.notifDateTimePicker.Location = new Point(164, 16);
            this.notifDateTimePicker.Name = "notifDateTimePicker";
            this.notifDateTimePicker.Size = new Size(209, 20);
            this.notifDateTimePicker.TabIndex = 0;
            this.notifDateTimePicker.ValueChanged += new EventHandler(notifDateTimePicker_ValueChanged);
            // 
            // OKBtn
            // 
            this.OKBtn.Anchor = AnchorStyles.Bottom;
            this.OKBtn.Location = new Point(206, 298);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.Size = new Size(100, 25);
            this.OKBtn.TabIndex = 0;
            this.OKBtn.Text = "OK";
            this.OKBtn.Click += new EventHandler(OKBtn_Click);
            // 
            // deleteBtn
            // 
            this.deleteBtn.Anchor = AnchorStyles.Bottom;
            this.deleteBtn.Location = new Point(66, 298);
            this.deleteBtn.Name = "deleteBtn";
            this.deleteBtn.Size = new Size(100, 25);
            this.deleteBtn.TabIndex = 0;
            this.deleteBtn.Text = "Button.Delete";
            this.deleteBtn.Click += new EventHandler(deleteBtn_Click);
            // 
            // checkBtn
            // 
            this.checkBtn.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.checkBtn.Location = new Point(8, 268);
            this.checkBtn.Name = "checkBtn";
            this.checkBtn.Size = new Size(136, 21);
            this.checkBtn.TabIndex = 0;
            this.checkBtn.Text = "Label.check_uncheck";
            this.checkBtn.Click += new EventHandler(checkBtn_Click);
            // 
            // NotificationLoggerForm
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(385, 328);
            this.Controls.Add(this.notifDateTimePicker);
            this.Controls.Add(this.notifForLbl);
            this.Controls.Add(this.notifList);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.deleteBtn);
            this.Controls.Add(this.checkBtn);
            this.Location = new Point(200, 250);
            this.MinimumSize = new Size(320, 352);
            this.Name = "NotificationLoggerForm";
            this.Text = "Title.Notification.Journal";
            this.ResumeLayout(false);
        }
        #endregion

        public void AddNotifications(Notification notif)
        {
            // From another thread the call is queued with BeginInvoke and rerun on the UI thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(((MethodInvoker)(() =>
                                                      {
                                                          AddNotifications(notif);
                                                      })));
            }
            else if (notifDateTimePicker.Value.Date == DateTime.Now.Date)
            {
                // The newest notification goes to the top, and only when the picker shows today's
                // date.
                this.list.Insert(0, notif);
                // Clearing DataSource before binding the same list again makes the CheckedListBox
                // reread its items; DisplayMember is then set again.
                notifList.DataSource = null;
                notifList.DataSource = list;
                notifList.DisplayMember = "Summary";
            }            
        }

        /// <summary>
        /// Loads the given notifications into notifList. 
        /// </summary>
        public void LoadNotifications(IList<Notification> _list)
        {
            // AddNotifications and the list handlers all read this field, so a list must be loaded
            // before they run.
            this.list = _list;
            Com.EltaNex.Common.ToolBox.Assert.Argument(_list, "nodes");
            notifList.DataSource = null;
            
            // The placeholder is added to the caller's own list, at index 0, which is where the
            // handlers look for Id -1.
            if (_list.Count == 0)
                _list.Add(new Notification(-1, LocalizedString.Get("Message.notif_not_available"), Guid.Empty, Guid.Empty));
            
            notifList.DataSource = _list;
            notifList.DisplayMember = "Summary";
        }
        
        /// <summary>
        /// Event occurs whenever user clicks on OK button.
        /// </summary>
        private void OKBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Event occurs whenever user clicks on checkBtn. It toggles check mark.
        /// </summary>
        private void checkBtn_Click(object sender, EventArgs e)
        {
            // The first item decides the mode for all of them. With three items, if item 0 is
            // checked all three become unchecked; if item 0 is unchecked, all three become checked
            // even when item 2 already was.
            bool mode = true;
            int count = notifList.Items.Count;
            // The placeholder alone is never toggled.
            if (count == 1 && list[0].Id == -1)
                return;
            
            for (int i = 0; i < count; i++)
            {
                if (i == 0 && notifList.GetItemChecked(0) == true)
                    mode = false;
                
                notifList.SetItemChecked(i, mode);
            }
        }

        /// <summary>
        /// Event occurs whenever user clicks on deleteBtn. Deletes the checked notifications, or all of them when every item is checked. 
        /// </summary>
        private void deleteBtn_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show(LocalizedString.Get("se_confirm_msg"), LocalizedString.Get("se_confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        
            if (result != DialogResult.Yes)
                return;
            
            // When every item is checked, Clear is called instead of listing ids. Otherwise the
            // checked notifications' ids are collected, and with nothing checked Delete receives
            // an empty array.
            if (notifList.CheckedItems.Count == notifList.Items.Count)
                ns.Clear();
            else
            {
                long[] ids = new long[notifList.CheckedItems.Count];
                int i = 0;
                foreach (Notification notif in notifList.CheckedItems)
                    ids[i++] = notif.Id;

                ns.Delete(ids);
            }
            // Reloading through the date handler refreshes the list from the service after the
            // deletion.
            notifDateTimePicker_ValueChanged(sender, e);
        }

        /// <summary>
        /// Event occurs whenever user double clicks on an item.
        /// </summary>
        private void notifList_DoubleClick(object sender, EventArgs e)
        {
            int index = notifList.SelectedIndex;
            // Double-clicking the placeholder opens nothing.
            if (index == 0 && list[0].Id == -1)
                return;

            CustomUIControls.MessageEditor messageEditor = new CustomUIControls.MessageEditor();
            messageEditor.DefaultMessage = ((Notification)notifList.Items[index]).Text;
            messageEditor.DisplayDefaultMessage = true;
            messageEditor.Title = LocalizedString.Get("Title.Notification.Message");
            messageEditor.StartFlash(true);
            // The editor's result is not used; the dialog only displays the notification text.
            if (messageEditor.ShowDialog(this) == DialogResult.OK)
                return;
        }

        /// <summary>
        /// Event occures whenever date changes. 
        /// </summary>
        private void notifDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                this.LoadNotifications(ns.GetNotificationsAt(notifDateTimePicker.Value, false));
            }
            catch (System.IO.FileNotFoundException)
            {
                // A missing file is treated as a day without notifications, so the placeholder is
                // shown.
                this.LoadNotifications(new List<Notification>(0));
            }
            catch (Exception exception)
            {
                // Any other error is reported, and the list keeps its previous contents.
                MessageBoxHelper.Get().ShowError(exception);
            }
        }

        private void notifList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Even with CheckOnClick, the placeholder can never become checked, so it is never
            // counted among the items to delete.
            if (e.Index == 0 && list[0].Id == -1 && e.NewValue != CheckState.Unchecked)
                e.NewValue = CheckState.Unchecked;
        }
    }
}
