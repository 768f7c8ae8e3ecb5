/*
 * Carries one SearchField to AddingNewField handlers; setting Cancel, which starts false, keeps
 * LoadFields from adding that field.
 */
using System;

using DrareNor.Search.BelveDor;

namespace ZalreTix.Client.Windows.Search
{
	public class FieldAddingArgs : EventArgs
	{
		private readonly SearchField field;
		private bool cancel;

		public FieldAddingArgs(SearchField field)
		{
			this.field = field;
			this.cancel = false;
		}

		public SearchField Field
		{
			get { return this.field; }
		}

		public bool Cancel
		{
			get { return this.cancel; }
			set { this.cancel = value; }
		}
	}
}
