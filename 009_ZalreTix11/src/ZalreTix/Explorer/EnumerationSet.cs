using System.Collections.Generic;
using System.Linq;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// The view history's stacks: a push that keeps only the latest entries, a removal from the middle.
    /// </summary>
    public static class EnumerationSet
    {
        /// <summary>Pushes the item; the oldest entries beyond depth are dropped.</summary>
        public static void Push<T>(this Stack<T> stack, T item, int depth)
        {
            stack.Push(item);
            if (stack.Count > depth)
                Reset(stack, stack.Take(depth).ToList());
        }

        /// <summary>Removes every occurrence of the item, the others keeping their order.</summary>
        public static void Remove<T>(Stack<T> stack, T item)
        {
            Reset(stack, stack.Where(other => !EqualityComparer<T>.Default.Equals(other, item)).ToList());
        }

        private static void Reset<T>(Stack<T> stack, List<T> topFirst)
        {
            stack.Clear();
            for (int i = topFirst.Count - 1; i >= 0; i--)
                stack.Push(topFirst[i]);
        }
    }
}
