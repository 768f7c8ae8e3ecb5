using System.Collections;

namespace Com.EltaNex.Common.ToolBox
{
    public static class CollectionsFactory
    {
        /// <summary>
        /// Each call returns a new, empty, non-generic list.
        /// </summary>
        public static IList CreateArrayList()
        {
            return new ArrayList();
        }
    }
}
