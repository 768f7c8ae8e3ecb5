/*
 * Event arguments with no members of their own beyond EventArgs.
 */
using System;

namespace CustomUIControls
{
    public class MinimizingEventArgs : EventArgs
    {

        public MinimizingEventArgs()
        {
        }

    }
}
