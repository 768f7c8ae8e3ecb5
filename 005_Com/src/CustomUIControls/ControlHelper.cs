using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CustomUIControls
{
    /// <summary>
    /// Fills a list box and moves its items to another.
    /// </summary>
    public class ControlHelper
    {
        private readonly ListBox listBox;

        private ControlHelper(ListBox listBox)
        {
            this.listBox = listBox;
        }

        public static ControlHelper CreateInstance(ListBox listBox)
        {
            return new ControlHelper(listBox);
        }

        public void Add(object item)
        {
            this.listBox.Items.Add(item);
        }

        /// <summary>
        /// Moves the items at the indexes to the target list (appended, in index order).
        /// </summary>
        public void MoveElements(ControlHelper target, int[] indexes)
        {
            int[] sorted = (int[])indexes.Clone();
            Array.Sort(sorted);
            List<object> moved = new List<object>();
            foreach (int index in sorted)
                moved.Add(this.listBox.Items[index]);
            for (int i = sorted.Length - 1; i >= 0; i--)
                this.listBox.Items.RemoveAt(sorted[i]);
            foreach (object item in moved)
                target.listBox.Items.Add(item);
        }
    }
}
