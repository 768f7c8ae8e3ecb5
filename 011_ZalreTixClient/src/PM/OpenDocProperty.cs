/*
 * Provides a fixed set of shared instances that label ways a document can be opened or sourced.
 * The setter is private, so only these static initializers assign names, and with no Equals
 * override, instances compare by reference.
 */
namespace ZalreTix.Client.PM
{
    public class OpenDocProperty
    {
        private string name;
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public static readonly OpenDocProperty ReadWrite = new OpenDocProperty() { Name = "ReadWrite" };
        public static readonly OpenDocProperty ReadOnly = new OpenDocProperty() { Name = "ReadOnly" };
        public static readonly OpenDocProperty OpenWith = new OpenDocProperty() { Name = "OpenWith" };
        public static readonly OpenDocProperty MergeSource = new OpenDocProperty() { Name = "MergeSource" };
        public static readonly OpenDocProperty OpenLastComplete = new OpenDocProperty() { Name = "OpenLastComplete" };
        public static readonly OpenDocProperty Unknown = new OpenDocProperty() { Name = "Unknown" };
        /// <summary>
        /// Some names contain spaces and differ from their field names, so code matching on Name
        /// must use these exact strings.
        /// </summary>
        public static readonly OpenDocProperty DiskMergeSource = new OpenDocProperty() { Name = "Disk merge source" };
        public static readonly OpenDocProperty IsPrepared = new OpenDocProperty() { Name = "File is prepared" };
        public static readonly OpenDocProperty AddFileAsNewVersion = new OpenDocProperty() { Name = "AddFileAsNewVersion" };
        public static readonly OpenDocProperty DiskVersionSource = new OpenDocProperty() { Name = "Disk version source" };
        public static readonly OpenDocProperty MergeReleases = new OpenDocProperty() { Name = "Merge release" };

        public static readonly OpenDocProperty ReferenceOrLastCompleteRelease = new OpenDocProperty() { Name = "Ref or last complete release" };
    }
}
