/*
 * Describes a named settings node whose values are read and written as strings by key, and which
 * can hold child nodes, forming a tree.
 */
using System.Collections.Generic;

namespace ZalreTix.Remote.Server
{
    public interface IXInitializable
    {
        string Name { get; }
        List<string> GetPropertyKeys();
        string GetValue(string key);
        void SetValue(string key, string value);
        List<IXInitializable> GetIInitializableList();
    }
}
