using System;
using System.Collections.Generic;
using System.Linq;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Explorer.Grp;
using ZalreTix.Explorer.Root;
using ZalreTix.Explorer.Views;

namespace ZalreTix.Explorer
{
    /// <summary>
    /// Builds the node that shows a presentation-model object in the tree and the list views;
    /// the object keeps its node (PMObject.ItemNode), so one object has one node.
    /// </summary>
    public static class ZalreTixNodeFactory
    {
        /// <summary>
        /// The cast relies on the general Create giving every PMGroup a GroupNode. If the group
        /// already carries a node of another node type, the cast throws InvalidCastException.
        /// </summary>
        public static GroupNode Create(PMGroup group) { return (GroupNode)Create((IPMObject)group); }

        public static ISEItemNode Create(PMFolder folder) { return Create((IPMObject)folder); }

        public static ISEItemNode Create(PMDocument document) { return Create((IPMObject)document); }

        public static ISEItemNode Create(PMRelease release) { return Create((IPMObject)release); }

        public static ISEItemNode Create(PMMessage message) { return Create((IPMObject)message); }

        public static ISEItemNode Create(PMMember member) { return Create((IPMObject)member); }

        public static ISEItemNode Create(PMContact contact) { return Create((IPMObject)contact); }

        public static ISEItemNode Create(IPMObject pmObject)
        {
            // Only a PMObject remembers its node, so any other IPMObject gets a new node on every
            // call. Reusing the remembered node keeps one node per object across refreshes of the
            // tree and the list.
            var known = pmObject is PMObject ? ((PMObject)pmObject).ItemNode as ISEItemNode : null;
            if (known != null)
                return known;
            // Each node built here registers itself on its object in PMItemNode's constructor, so
            // the next call for the same object returns it at the check above.
            if (pmObject is PMGroup) return new GroupNode((PMGroup)pmObject);
            if (pmObject is PMContact) return new ContactNode((PMContact)pmObject);
            if (pmObject is PMNotSyncDocument) return new NotSyncDocumentNode((PMNotSyncDocument)pmObject);
            return new PMItemNode(pmObject);
        }
    }

    /// <summary>
    /// A node over one presentation-model object: its data, menus and verbs are the object's, its
    /// children the object's collections, its views the ones 009's window has for its kind.
    /// </summary>
    public class PMItemNode : BaseItemNode
    {
        private readonly IPMObject pmObject;

        public PMItemNode(IPMObject pmObject)
        {
            this.pmObject = pmObject;
            // The factory's lookup reads this registration. A node built directly over an object
            // that already has one takes its place as that object's node. A null object, as
            // FixedNode passes, registers nothing.
            if (pmObject is PMObject)
                ((PMObject)pmObject).ItemNode = this;
        }

        public override IPMObject PMObject
        {
            get { return pmObject; }
        }

        public override SEItemNodeType NodeType
        {
            get
            {
                // The first matching test wins. The trash types come before PMFolder and
                // PMDocument so that, should they derive from them, they still get their own node
                // type.
                if (pmObject is PMTrashFolder) return SEItemNodeType.TrashDirectory;
                if (pmObject is PMTrashDocument) return SEItemNodeType.TrashFile;
                if (pmObject is PMFolder) return SEItemNodeType.Folder;
                if (pmObject is PMDocument) return SEItemNodeType.Document;
                if (pmObject is PMRelease) return SEItemNodeType.Release;
                if (pmObject is PMMessage) return SEItemNodeType.Message;
                if (pmObject is PMMember) return SEItemNodeType.Member;
                if (pmObject is PMGroupContent) return SEItemNodeType.GroupContent;
                if (pmObject is PMGroupMembers) return SEItemNodeType.Members;
                if (pmObject is PMRecycleBin) return SEItemNodeType.RecycleBin;
                // This is also the answer for a null object. FixedNode, which has no object,
                // overrides this property.
                return SEItemNodeType.SimpleText;
            }
        }

        public override bool IsFolder
        {
            // FixedNode passes a null object, hence the null test.
            get { return pmObject != null && pmObject.IsFolder; }
        }

        public override bool Rename(string newName)
        {
            return pmObject != null && pmObject.Rename(newName);
        }

        public override SEColumnProperty GetColumnProperty(SEColumnType columnType)
        {
            // Example: the name column is 200 wide and every other column is 100.
            return new SEColumnProperty { Width = columnType == SEColumnType.Column_Name ? 200 : 100 };
        }

        /// <summary>
        /// The objects shown under this one; a collection is loaded from the server on first use.
        /// </summary>
        protected virtual IEnumerable<IPMObject> Children(bool force)
        {
            // Folders are listed before documents. Both Load calls run here, at once, and not when
            // the concatenation is enumerated.
            if (pmObject is PMGroupContent)
                return Load(((PMGroupContent)pmObject).Folders, force).Concat(Load(((PMGroupContent)pmObject).Documents, force));
            if (pmObject is PMFolder)
                return Load(((PMFolder)pmObject).Folders, force).Concat(Load(((PMFolder)pmObject).Documents, force));
            if (pmObject is PMGroupMembers)
                return Load(((PMGroupMembers)pmObject).Members, force);
            if (pmObject is PMRecycleBin)
            {
                // The bin has no collections of its own. Its content is that of a trash folder,
                // asked of the root for the bin's group on every call.
                PMTrashFolder bin = PMZalreTix.Root.CreatePMTrashFolder(pmObject.GroupId);
                return Load(bin.Folders, force).Concat(Load(bin.Documents, force));
            }
            // A trash document shows no releases, whatever its base type.
            if (pmObject is PMDocument && !(pmObject is PMTrashDocument))
                return Load(((PMDocument)pmObject).Releases, force);
            return Enumerable.Empty<IPMObject>();
        }

        protected static IEnumerable<IPMObject> Load<T>(PMCollection<T> collection, bool force) where T : class, IPMObject
        {
            // force is passed on to the collection's loader. ToList takes a copy, so later changes
            // to the collection do not show in what is returned.
            collection.LoadItems(force);
            return collection.Cast<IPMObject>().ToList();
        }

        public override IList<ISEItemNode> GetTreeChildren(bool force)
        {
            // Every child node is built, and every collection loaded, before the non-folders are
            // dropped. The tree keeps only folders.
            return GetListChildren(force).Where(node => node.IsFolder).ToList();
        }

        public override IList<ISEItemNode> GetListChildren(bool force)
        {
            // The nodes come through the factory, so an object that already has a node keeps it.
            return Children(force).Select(ZalreTixNodeFactory.Create).ToList();
        }

        public override SEViewProperty GetViewProperties(ViewType viewName)
        {
            switch (viewName)
            {
                case ViewType.DirectoryCreateView:
                    return new SEViewProperty(typeof(SEDirView), this, null, LocalizedString.Get("Title.CreateFolder"), GetPanelImage, viewName);
                case ViewType.DirectoryUpdateView:
                    return new SEViewProperty(typeof(SEDirView), this, null, Name, GetPanelImage, viewName);
                case ViewType.FileCheckOut:
                    // The checked-out view gets a new node over the documents checked out under
                    // this object, made anew on each call.
                    return new SEViewProperty(typeof(SEFileCheckedOut), new NotSyncDocumentNode(pmObject), null, LocalizedString.Get("Menu.ChkOutFiles"), GetPanelImage, viewName);
                case ViewType.GroupPanel: return new SEViewProperty(typeof(SEGroupPanelView), this, null, Name, GetPanelImage, viewName);
                case ViewType.Delegation: return new SEViewProperty(typeof(SEDelegationView), this, null, LocalizedString.Get("Menu.DelegateMod"), GetPanelImage, viewName);
                case ViewType.FileProperty: return new SEViewProperty(typeof(SEFilePropertyView), this, null, Name, GetPanelImage, viewName);
                case ViewType.FileHistory: return new SEViewProperty(typeof(SENavigationView), this, null, Name, GetPanelImage, viewName);
                // This view is asked for as Chat but answered as ConferenceView, the only case
                // whose returned view type differs from the one asked. Its icon is fixed rather
                // than the panel image.
                case ViewType.Chat:
                    // the conference view as ChatCmd builds it, its peers the group's members
                    return new SEViewProperty(typeof(SEConferenceView), this, PMZalreTix.Root.GroupService.GetPeers(pmObject.Id),
                        LocalizedString.Get("Menu.Conference"), ImageHelper.GetBitmap("Menu.Conference"), ViewType.ConferenceView);
                case ViewType.Default:
                    if (pmObject is PMMessage)
                        return new SEViewProperty(typeof(SEInstantMessageView), this, null, Name, GetPanelImage, viewName);
                    // A release has no default view, so the caller gets null, as for any view type
                    // not listed here.
                    if (pmObject is PMRelease)
                        return null;
                    return new SEViewProperty(typeof(SENavigationView), this, null, Name, GetPanelImage, viewName);
            }
            return null;
        }
    }

    /// <summary>
    /// A fixed node of the tree (profile, the groups, the contacts, the messages) over one of the
    /// model's collections; it stands for no server object.
    /// </summary>
    public abstract class FixedNode : PMItemNode
    {
        private readonly string name;
        private readonly string image;
        private readonly Guid id;
        private readonly SEItemNodeType nodeType;

        /// <summary>
        /// With no object, PMObject is null and nothing registers. The members below supply what
        /// the object would.
        /// </summary>
        protected FixedNode(string name, string image, Guid id, SEItemNodeType nodeType) : base(null)
        {
            this.name = name;
            this.image = image;
            this.id = id;
            this.nodeType = nodeType;
        }

        /// <summary>
        /// The id is a fixed Guid for each kind of fixed node, so two instances of one kind share
        /// the same id.
        /// </summary>
        public override Guid Id { get { return id; } }
        public override bool Browsable { get { return true; } }
        public override bool IsFolder { get { return true; } }
        public override SEItemNodeType NodeType { get { return nodeType; } }
        public override string ToolTipText { get { return LocalizedString.Get(name); } }

        public override object GetColmunValue(SEColumnType columnType)
        {
            return columnType == SEColumnType.Column_Name ? LocalizedString.Get(name) : string.Empty;
        }

        public override void GetIconAndOverLay(IconArg icon, IconArg overlay)
        {
            icon.Update(new IconArg { IconType = SEIconType.EmbededBitmap, Argument = image });
        }

        /// <summary>
        /// Unlike PMItemNode, the tree shows every list child, not only folders.
        /// </summary>
        public override IList<ISEItemNode> GetTreeChildren(bool force)
        {
            return GetListChildren(force);
        }

        public override SEViewProperty GetViewProperties(ViewType viewName)
        {
            return new SEViewProperty(typeof(SENavigationView), this, null, LocalizedString.Get(name), ImageHelper.TryGetBitmap(image), viewName);
        }
    }
}

namespace ZalreTix.Explorer.Grp
{
    /// <summary>A work group: its content, its members and its recycle bin.</summary>
    public class GroupNode : PMItemNode
    {
        public GroupNode(PMGroup group) : base(group) { }

        public override SEItemNodeType NodeType { get { return SEItemNodeType.Group; } }
        public override bool IsFolder { get { return true; } }

        /// <summary>
        /// The three parts come from the group itself, in this order. Nothing is loaded and force
        /// is unused.
        /// </summary>
        protected override IEnumerable<IPMObject> Children(bool force)
        {
            var group = (PMGroup)PMObject;
            return new IPMObject[] { group.GroupContent, group.GroupMembers, group.RecycleBin };
        }
    }

    /// <summary>The documents checked out under an object (all groups when none is given).</summary>
    public class NotSyncDocumentNode : PMItemNode
    {
        /// <summary>
        /// Each such node gets its own new PMNotSyncDocument, so it is not shared with other nodes
        /// over the same parent.
        /// </summary>
        public NotSyncDocumentNode(IPMObject parent) : this(new PMNotSyncDocument(parent)) { }

        public NotSyncDocumentNode(PMNotSyncDocument documents) : base(documents) { }

        public override SEItemNodeType NodeType { get { return SEItemNodeType.CheckOutDocument; } }

        protected override IEnumerable<IPMObject> Children(bool force)
        {
            return Load(((PMNotSyncDocument)PMObject).Documents, force);
        }
    }
}

namespace ZalreTix.Explorer.Root
{
    /// <summary>A contact (a known peer).</summary>
    public class ContactNode : PMItemNode
    {
        public ContactNode(PMContact contact) : base(contact) { }

        public override SEItemNodeType NodeType { get { return SEItemNodeType.Contact; } }
    }

    /// <summary>The local user's own profile.</summary>
    public class ProfileNode : PMItemNode
    {
        public ProfileNode(PMContact me) : base(me) { }

        public override SEItemNodeType NodeType { get { return SEItemNodeType.Profile; } }
    }

    /// <summary>The work groups the user belongs to.</summary>
    public class WorkingGroupsNode : FixedNode
    {
        public WorkingGroupsNode() : base("Title.Groups", "image.Groups", new Guid("6f2b8a31-0d0e-4c53-9c1e-3b1b7b0c0a01"), SEItemNodeType.WorkingGroupRoot) { }

        protected override IEnumerable<IPMObject> Children(bool force)
        {
            return Load(PMZalreTix.Root.PMGroups, force);
        }
    }

    /// <summary>The user's contacts.</summary>
    public class ContactsNode : FixedNode
    {
        public ContactsNode() : base("Title.Contacts", "image.User.Normal", new Guid("6f2b8a31-0d0e-4c53-9c1e-3b1b7b0c0a02"), SEItemNodeType.ContactRoot) { }

        protected override IEnumerable<IPMObject> Children(bool force)
        {
            return Load(PMZalreTix.Root.PMContacts, force);
        }

        /// <summary>
        /// Contacts appear in the list only. The tree has nothing under this node.
        /// </summary>
        public override IList<ISEItemNode> GetTreeChildren(bool force)
        {
            return new List<ISEItemNode>();
        }
    }

    /// <summary>The messages: received and sent.</summary>
    public class MessagesNode : FixedNode
    {
        public MessagesNode() : base("Title.Messages", "image.Messages", new Guid("6f2b8a31-0d0e-4c53-9c1e-3b1b7b0c0a03"), SEItemNodeType.MessageRoot) { }

        /// <summary>
        /// Two new folder nodes are made on every call, received first, and they are not built
        /// through the factory. Through FixedNode's GetTreeChildren, the tree shows both.
        /// </summary>
        public override IList<ISEItemNode> GetListChildren(bool force)
        {
            return new ISEItemNode[] { new MessageFolderNode(true), new MessageFolderNode(false) };
        }
    }

    /// <summary>The received or the sent messages.</summary>
    public class MessageFolderNode : FixedNode
    {
        private readonly bool received;

        public MessageFolderNode(bool received)
            : base(received ? "Title.ReceivedMessages" : "Title.SentMessages", "image.Messages",
                   new Guid(received ? "6f2b8a31-0d0e-4c53-9c1e-3b1b7b0c0a04" : "6f2b8a31-0d0e-4c53-9c1e-3b1b7b0c0a05"),
                   received ? SEItemNodeType.ReceivedMessages : SEItemNodeType.SentMessages)
        {
            this.received = received;
        }

        protected override IEnumerable<IPMObject> Children(bool force)
        {
            // The flag fixed at construction decides which of the root's two message lists is
            // loaded.
            return Load(received ? PMZalreTix.Root.PMReceivedMessages : PMZalreTix.Root.PMSentMessages, force);
        }

        /// <summary>
        /// Messages appear only in the list, never as tree nodes.
        /// </summary>
        public override IList<ISEItemNode> GetTreeChildren(bool force)
        {
            return new List<ISEItemNode>();
        }
    }
}
