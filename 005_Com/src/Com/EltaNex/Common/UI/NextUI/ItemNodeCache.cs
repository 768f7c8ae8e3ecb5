using System;
using System.Collections.Generic;
using Com.EltaNex.Common.VirtualSpaceService;
using NodeType = Com.EltaNex.UI.NodeType;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// One UI node per shown object: nodes are kept under their node type and object id (plus a
    /// sub key where one object stands in several places), so tree and list share the node.
    /// </summary>
    public static class ItemNodeCache
    {
        private static readonly Dictionary<string, UIItemNode> cache = new Dictionary<string, UIItemNode>();

        /// <summary>
        /// The numeric node type, an underscore and the id (ExplorerManager looks tree bags up so).
        /// </summary>
        public static string CreateCommonKey(NodeType nodeType, Guid id)
        {
            return Convert.ToInt32(nodeType) + "_" + id;
        }

        /// <summary>
        /// The cached node of the object, built with (obj, args...) when there is none.
        /// </summary>
        public static UIItemNode CreateLoadItemNode(Type type, NodeType nodeType, ISEObject obj, params object[] args)
        {
            return Get(type, CreateCommonKey(nodeType, obj.Id), obj, args, true);
        }

        public static UIItemNode CreateLoadItemNode(Type type, NodeType nodeType, ISEObject obj, Guid subKey, params object[] args)
        {
            return Get(type, CreateCommonKey(nodeType, obj.Id) + "_" + subKey, obj, args, true);
        }

        /// <summary>
        /// The cached node of the object, null when there is none.
        /// </summary>
        public static UIItemNode LoadItemNode(Type type, NodeType nodeType, ISEObject obj, params object[] args)
        {
            return Get(type, CreateCommonKey(nodeType, obj.Id), obj, args, false);
        }

        public static UIItemNode LoadItemNode(Type type, NodeType nodeType, ISEObject obj, Guid subKey, params object[] args)
        {
            return Get(type, CreateCommonKey(nodeType, obj.Id) + "_" + subKey, obj, args, false);
        }

        public static void RemoveItem(string key)
        {
            if (key == null) return;
            lock (cache)
                cache.Remove(key);
        }

        public static void ClearCache()
        {
            lock (cache)
                cache.Clear();
        }

        private static UIItemNode Get(Type type, string key, ISEObject obj, object[] args, bool create)
        {
            lock (cache)
            {
                UIItemNode node;
                if (cache.TryGetValue(key, out node) || !create)
                    return node;

                object[] ctorArgs = new object[(args == null ? 0 : args.Length) + 1];
                ctorArgs[0] = obj;
                if (args != null) args.CopyTo(ctorArgs, 1);
                node = (UIItemNode)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, ctorArgs, null);
                node.DataBaseKey = key;
                cache[key] = node;
                return node;
            }
        }
    }
}
