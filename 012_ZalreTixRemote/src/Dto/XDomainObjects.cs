using System;

namespace ZalreTix.Remote.Dto
{
    [Serializable]
    public class XPeer : XObject
    {
        public XPeer(Guid id) : base(id) { }

        public override XObjectType ObjectType { get { return XObjectType.Peer; } }
        public string Email { get; set; }
        public string PublicKey { get; set; }
        public string Properties { get; set; }
        public bool IsOnline { get; set; }
        public bool TempCertif { get; set; }
        public XPeerCharacteristics Characteristics { get; set; }

        public bool IsCertified
        {
            get { return (Characteristics & XPeerCharacteristics.Certified) == XPeerCharacteristics.Certified; }
        }
    }

    [Serializable]
    public class XGroup : XObject, IXGroup
    {
        public XGroup(Guid id) : base(id) { }

        public override XObjectType ObjectType { get { return XObjectType.Group; } }
        public override Guid GroupId { get { return Id; } set { } }
        /// <summary>A group's root folder has the group's id (036 FolderManager.CreateGroupRootFolder).</summary>
        public Guid RootFolderId { get { return Id; } }
        public XGroupType GroupType { get; set; }
        public XGroupCharacteristics Characteristics { get; set; }
        public bool HasModerator { get; set; }
        public bool AmRevoked { get; set; }
        public bool AmLeft { get; set; }
        public bool? AmRegistered { get; set; }
        public bool AccessGranted { get; set; }
        public bool PasswordRequired { get; set; }
        public string Password { get; set; }
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
        public byte[] RealKey { get; set; }
        public byte[] RealIV { get; set; }
    }

    [Serializable]
    public class XFolder : XObject
    {
        public XFolder(Guid id) : base(id) { }

        public override XObjectType ObjectType { get { return XObjectType.Folder; } }
        public Guid ParentFolder { get; set; }
        public bool HasFolders { get; set; }
        public bool HasFoldersDeleted { get; set; }

        public string SeFullPath
        {
            get { return SEFullPath; }
            set { SEFullPath = value; }
        }
    }

    [Serializable]
    public class XDocument : XObject
    {
        public XDocument(Guid id) : base(id) { }

        public override XObjectType ObjectType { get { return XObjectType.Document; } }
        public Guid FolderId { get; set; }
        public Guid ReleaseId { get; set; }
        public int Version { get; set; }
        public long Size { get; set; }
        public string Signature { get; set; }
        public XDocumentCharacteristics Characteristics { get; set; }
        public XGlobalProgress GlobalProgress { get; set; }
        public int Progress { get; set; }
        public bool IsRead { get; set; }
        public bool IsEarly { get; set; }
        public bool IsComplete { get; set; }
        public bool IsInConflict { get; set; }
        public bool IsCheckOut { get; set; }
        public bool IsCheckOutForced { get; set; }
        public bool Locked { get; set; }
    }

    [Serializable]
    public class XRelease : XObject
    {
        public XRelease(Guid id) : base(id) { }

        public override XObjectType ObjectType { get { return XObjectType.Release; } }
        public Guid DocumentId { get; set; }
        public Guid BaseReleaseId { get; set; }
        public Guid ReleaseContentId { get; set; }
        public Guid ReleaseValidateId { get; set; }
        public string AuthorName { get; set; }
        public string Comment { get; set; }
        public string MergeResume { get; set; }
        public string Signature { get; set; }
        public string DocumentSignature { get; set; }
        public long DocumentSize { get; set; }
        public long Size { get; set; }
        public int Sequence { get; set; }
        public int Progress { get; set; }
        public XReleaseCharacteristics Characteristics { get; set; }
        public bool IsRead { get; set; }
        public bool IsComplete { get; set; }
        public bool IsInConflict { get; set; }
        public bool IsQuaratine { get; set; }
        public bool IsValidated { get; set; }

        public string SeFullPath
        {
            get { return SEFullPath; }
            set { SEFullPath = value; }
        }
    }

    [Serializable]
    public class XInstantMessage : XObject
    {
        public XInstantMessage(Guid id) : base(id) { }

        public override XObjectType ObjectType { get { return XObjectType.Message; } }
        public Guid FromId { get; set; }
        public Guid ToId { get; set; }
        public string Content { get; set; }
        public DateTime DateReceive { get; set; }
        public bool Processed { get; set; }
    }
}
