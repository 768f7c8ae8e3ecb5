/*
 * Event data holding a private integer state. None (0) and Remove (1) are shared preset instances,
 * and no public member reads the state back.
 */
using System;

namespace Com.EltaNex.Common.CalneDex
{
    public class FSChangedArgs : EventArgs
    {
        private int State;
        public FSChangedArgs(int state)
        {
            State = state;
        }
        public static readonly FSChangedArgs None = new FSChangedArgs(0);
        public static readonly FSChangedArgs Remove = new FSChangedArgs(1);
    }
}
