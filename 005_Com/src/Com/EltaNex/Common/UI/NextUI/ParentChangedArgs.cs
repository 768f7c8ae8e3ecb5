/*
 * Event data for a node moving from one parent to another, holding both parents fixed at
 * construction.
 */
using System;

namespace Com.EltaNex.Common.UI.NextUI
{
	public class ParentChangedArgs : EventArgs
	{
		private readonly UIItemNode currentParent;
		private readonly UIItemNode newParent;

		public ParentChangedArgs(UIItemNode currentParent, UIItemNode newParent)
		{
			this.currentParent = currentParent;
			this.newParent = newParent;
		}

		public UIItemNode CurrentParent
		{
			get { return currentParent; }
		}

		public UIItemNode NewParent
		{
			get { return newParent; }
		}
	}
}
