namespace ZalreTix.Client.PM
{
    /// <summary>
    /// What a document's properties panel shows and allows.
    /// </summary>
    public class DocumentPanelInfo
    {
        public bool FileName { get; set; }
        public string FileState { get; set; }
        public string CheckOutText { get; set; }
        public string RealPath { get; set; }
        public bool BrowseDocument { get; set; }
        public string Comment { get; set; }
        public string OriginalRelease { get; set; }
        public bool ChangeRightsPanel { get; set; }
        public bool CanChangeRights { get; set; }
        public string DocumentSize { get; set; }
        public string NumberOfVersions { get; set; }
        public long DeltaSizeOnDisk { get; set; }
        public long SpaceGain { get; set; }
    }

    /// <summary>
    /// One button of a group panel: its label, image, command and state.
    /// </summary>
    public class ButtonInfoPanel
    {
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public string Text { get; set; }
        public string ImageName { get; set; }
        public string CommandName { get; set; }
    }
}
