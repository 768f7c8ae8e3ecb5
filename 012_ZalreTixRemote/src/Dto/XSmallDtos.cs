using System;
using System.Collections.Generic;

namespace ZalreTix.Remote.Dto
{
    /// <summary>
    /// Records who checked out which release and when. The fields are readonly and set only by the
    /// constructor, so an instance never changes after it is built.
    /// </summary>
    [Serializable]
    public class XCheckOut
    {
        private readonly XPeer peer;
        private readonly XRelease release;
        private readonly DateTime checkedOutDate;

        public XCheckOut(XPeer peer, XRelease release, DateTime checkedOutDate)
        {
            this.peer = peer;
            this.release = release;
            this.checkedOutDate = checkedOutDate;
        }

        public XPeer Peer { get { return peer; } }
        public XRelease Release { get { return release; } }
        public DateTime CheckedOutDate { get { return checkedOutDate; } }
    }

    [Serializable]
    public class XDelegation
    {
        /// <summary>
        /// Every value is fixed by the constructor. The private setters allow assignment only from
        /// inside the class, and Begin and End are stored as given without being compared.
        /// </summary>
        public XDelegation(Guid id, Guid groupId, Guid peerId, DateTime begin, DateTime end, string comment)
        {
            Id = id;
            GroupId = groupId;
            PeerId = peerId;
            Begin = begin;
            End = end;
            Comment = comment;
        }

        public Guid Id { get; private set; }
        public Guid GroupId { get; private set; }
        public Guid PeerId { get; private set; }
        public DateTime Begin { get; private set; }
        public DateTime End { get; private set; }
        public string Comment { get; private set; }
    }

    /// <summary>
    /// One found document or release, with the results found below it.
    /// </summary>
    [Serializable]
    public class XSearchResult
    {
        private readonly IXObject item;
        /// <summary>
        /// The list is created with the instance, so Nodes is never null. Callers add child results
        /// to the returned list, which is the same instance on every read.
        /// </summary>
        private readonly List<XSearchResult> nodes = new List<XSearchResult>();

        public XSearchResult(IXObject item)
        {
            this.item = item;
        }

        public IXObject Item { get { return item; } }
        public List<XSearchResult> Nodes { get { return nodes; } }
    }

    /// <summary>
    /// A notification kind of the notification settings, or a group of them.
    /// </summary>
    [Serializable]
    public class XNotification
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public XNotification(string name, string text, int position, bool isGroup)
        {
            Name = name;
            Text = text;
            Position = position;
            IsGroup = isGroup;
        }

        public string Name { get; private set; }
        public string Text { get; private set; }
        public int Position { get; private set; }
        public bool IsGroup { get; private set; }
        /// <summary>
        /// Group is the only member that can be set after construction. It links an item to its
        /// group and stays null until someone assigns it.
        /// </summary>
        public XNotification Group { get; set; }
        /// <summary>
        /// Always present and returned live, so entries added by a caller are kept with this
        /// instance.
        /// </summary>
        public Dictionary<string, string> Attributes { get { return attributes; } }
    }

    [Serializable]
    public class XGlobalProgress
    {
        public int CompletedReleases { get; set; }
        public int Count { get; set; }
        public long DownloadedSize { get; set; }
        public long TotalSize { get; set; }
        public bool IsComplete { get; set; }
        /// <summary>
        /// Every member is independently settable, and nothing here ties Progress, DownloadedSize,
        /// TotalSize or IsComplete to one another.
        /// </summary>
        public long Progress { get; set; }
    }

    [Serializable]
    public class XMergeSource
    {
        public Guid ReleaseId { get; set; }
        public Guid SourceId { get; set; }
        public DateTime CreationDate { get; set; }
        public string Comment { get; set; }
    }

    [Serializable]
    public class XLicenseInfo
    {
        public XLicenseInfo(string serialCode, string licenseKey)
        {
            SerialCode = serialCode;
            LicenseKey = licenseKey;
        }

        public string SerialCode { get; private set; }
        public string LicenseKey { get; private set; }
        /// <summary>
        /// Unlike the two constructor values, this is null until a caller assigns it.
        /// </summary>
        public System.Collections.Specialized.StringDictionary CustomData { get; set; }
    }

    [Serializable]
    public class XUpdateInfo
    {
        public XUpdateInfo(string updateUrl)
        {
            UpdateUrl = updateUrl;
        }

        public string UpdateUrl { get; private set; }
        public string CurrentVersion { get; set; }
        public bool HasUpdateAvailable { get; set; }
    }

    /// <summary>An object waiting in the indexing queue.</summary>
    [Serializable]
    public class XIdxQueuedObject
    {
        public XIdxQueuedObject(string comment, Guid id, bool isDocument)
        {
            Comment = comment;
            Id = id;
            IsDocument = isDocument;
        }

        public string Comment { get; private set; }
        public Guid Id { get; private set; }
        public bool IsDocument { get; private set; }
    }

    /// <summary>Documents that block an operation: in conflict, or not complete.</summary>
    [Serializable]
    public class XInvalidDocs
    {
        public XInvalidDocs(string conflicts, string incompletes)
        {
            Conflicts = conflicts;
            Incompletes = incompletes;
        }

        public string Conflicts { get; private set; }
        public string Incompletes { get; private set; }
    }

    [Serializable]
    public class XIndexNotifyArgs : EventArgs
    {
        public XIndexNotifyArgs(bool showErrorForm, string message, XDocument document, XRelease release)
        {
            ShowErrorForm = showErrorForm;
            Message = message;
            Document = document;
            Release = release;
        }

        public bool ShowErrorForm { get; private set; }
        public string Message { get; private set; }
        public XDocument Document { get; private set; }
        public XRelease Release { get; private set; }
    }
}
