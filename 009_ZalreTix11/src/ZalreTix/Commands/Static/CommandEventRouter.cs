/*
 * Lets commands ask for navigation to the parent folder without knowing who listens, through a
 * static event raised by OnBackToParentFolder with the sender.
 */
using System;

namespace ZalreTix.Commands.Static
{
    public static class CommandEventRouter
    {
        /// <summary>
        /// Because the delegate starts out empty, raising the event never finds a null handler
        /// list, even when nothing has subscribed.
        /// </summary>
        private static EventHandler BackToParentFolder_event = delegate {  };
        public static event EventHandler BackToParentFolder
        {
            add { BackToParentFolder_event += value; }
            remove { BackToParentFolder_event -= value; }
        }

        public static void OnBackToParentFolder(object sender)
        {
            BackToParentFolder_event(sender, EventArgs.Empty);
        }
    }
}
