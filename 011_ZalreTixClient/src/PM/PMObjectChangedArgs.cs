/*
 * Event data carrying a changed PMObject and its PMObjectUpdateStyle, both set once in the
 * constructor and exposed read-only.
 */
using System;

namespace ZalreTix.Client.PM
{
    public class PMObjectChangedArgs : EventArgs
    {
        private readonly PMObjectUpdateStyle style;
        public PMObjectUpdateStyle Style
        {
            get { return style; }
        }
        
        /// <summary>
        /// Arguments are stored unchecked, so a null pmObject comes back from PmObject as null.
        /// </summary>
        public PMObjectChangedArgs(PMObject pmObject, PMObjectUpdateStyle style)
        {
            this.pmObject = pmObject;
            this.style = style;
        }
        private readonly PMObject pmObject;
        public PMObject PmObject { get { return pmObject; } }
    }
}
