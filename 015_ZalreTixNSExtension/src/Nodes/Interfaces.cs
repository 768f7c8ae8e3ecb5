/*
 * Declares the node contracts. IExNode gives the Id, PM object and node type that Serialize
 * writes. The other two interfaces manage check-out and history nodes by Id, and DeserializeChild
 * checks Exists before rebuilding a history.
 */
namespace ZalreTix.NSExtension.Nodes
{
    using System;

    using ZalreTix.Client.PM;
    using ZalreTix.Client.UIAdapters;

    interface ICheckOutManageable
    {
        ExCheckOuts AddCheckOuts(IPMObject folder);
        void RemoveCheckOuts(Guid id);

        ExCheckOuts AddCheckOuts(PMGroup group);
    }

    interface IExNode: IUpdatable
    {
        Guid Id { get; }
        IPMObject PMObject { get; }
        SEItemNodeType NodeType { get; }

        void UnRegisterEvent();
        void NotifyUpdated();
    }

    interface IHistoryManageable
    {
        ExHistoryNode AddHistory(PMDocument document);
        void RemoveHistory(Guid id);

        void AddRelease(PMRelease release);

        bool Exists(Guid documentId);
    }
}
