/*
 * Disposable holder for one item node that can update its data, reload, and load a view.
 */
using System;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public interface INodeBag : IDisposable
    {
        void UpdateData();

        void Reload();

        void LoadView(LoadViewEventArgs args);

        ISEItemNode ItemNode { get; }
    }
}
