/*
 * Starts and stops an alert on a Form's window through Multimedia, and runs each call on the
 * form's UI thread when needed. Get builds an instance that subscribes to the form's Activated
 * event and joins a shared static list. StartFash raises the alert, marks it as flashed and leaves
 * the list. A later activation of the form runs StopFlash, which stops the blink only when an
 * alert was started.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Windows;

namespace Com.EltaNex.Common.UI
{
    public class WindowsFlasher
    {
        /// <summary>
        /// The list is shared by all instances, and every add and remove locks on the list itself.
        /// </summary>
        private static readonly List<WindowsFlasher> flasherList = new List<WindowsFlasher>();
        private readonly Form form;
        private bool flashed;

        private WindowsFlasher(Form form)
        {
            this.flashed = false;
            this.form = form;
            this.form.Activated += new EventHandler(form_Activated);
            lock (flasherList)
                flasherList.Add(this);
        }

        /// <summary>
        /// Returns null for a null form; each call creates a new instance with its own Activated
        /// subscription.
        /// </summary>
        public static WindowsFlasher Get(Form form)
        {
            WindowsFlasher flasher = null;
            if (form != null)
                flasher = new WindowsFlasher(form);
            return flasher;
        }

        public Form Form
        {
            get
            {
                return this.form;
            }
        }

        private void form_Activated(object sender, EventArgs e)
        {
            this.StopFlash();
        }

        public void StartFash(bool always)
        {
            MethodInvoker action = delegate
            {
                Multimedia.Alert(this.form.Handle, always);
                this.flashed = true;
            };
            if (this.form.InvokeRequired)
                this.form.Invoke(action);
            else
                action();
            lock (flasherList)
                flasherList.Remove(this);
        }

        private void StopFlash()
        {
            MethodInvoker action = null;
            // Off the UI thread, StopFlash calls itself again synchronously on the form's thread,
            // where the flashed check then runs.
            if (this.form.InvokeRequired)
            {
                if (action == null)
                    action = delegate
                    {
                        this.StopFlash();
                    };
                this.form.Invoke(action);
            }else if (this.flashed){
                Multimedia.StopBlink(this.form.Handle);
                this.flashed = false;
            }
        }
    }
}
