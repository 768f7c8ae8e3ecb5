using System;
using System.Collections.Generic;
using System.IO;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// The options of one document opening (OpenDocProperty values); an unset option reads as its
    /// type's default.
    /// </summary>
    public class OpenDocContext
    {
        private readonly Dictionary<OpenDocProperty, object> properties = new Dictionary<OpenDocProperty, object>();

        public void SetProperty(OpenDocProperty property, object value)
        {
            properties[property] = value;
        }

        public object GetProperty(OpenDocProperty property)
        {
            object value;
            return properties.TryGetValue(property, out value) ? value : null;
        }

        public T GetProperty<T>(OpenDocProperty property)
        {
            object value = GetProperty(property);
            return value is T ? (T)value : default(T);
        }

        public void CopyTo(OpenDocContext other)
        {
            foreach (KeyValuePair<OpenDocProperty, object> pair in properties)
                other.SetProperty(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// A document (or release) opened in an outside program: its file, the opening options, the
    /// process watched and, for a merge, the temporary releases merged into it.
    /// </summary>
    public class OpenDocInfo
    {
        private readonly IXObject obj;
        private readonly string path;
        private readonly DateTime openTime;
        private readonly OpenDocContext context = new OpenDocContext();
        private readonly List<XRelease> mergedObjects = new List<XRelease>();
        private DateTime savedWriteTime;

        public OpenDocInfo(IXObject obj, string path, DateTime openTime)
        {
            this.obj = obj;
            this.path = path;
            this.openTime = openTime;
            SaveMergeState();
        }

        public IXObject Object { get { return obj; } }
        public string Path { get { return path; } }
        public DateTime OpenTime { get { return openTime; } }
        public OpenDocContext Context { get { return context; } }
        public object Handler { get; set; }
        public IList<XRelease> MergedObjects { get { return mergedObjects; } }
        public bool IsMerge { get { return mergedObjects.Count > 0; } }

        public void AddMergedObjects(IEnumerable<XRelease> releases)
        {
            if (releases != null)
                mergedObjects.AddRange(releases);
        }

        /// <summary>
        /// Takes the file as it is now as the state the document is compared with on close.
        /// </summary>
        public void SaveMergeState()
        {
            savedWriteTime = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        }

        /// <summary>
        /// True when the file was written since the saved state.
        /// </summary>
        public bool DocumentChanged
        {
            get { return File.Exists(path) && File.GetLastWriteTimeUtc(path) != savedWriteTime; }
        }
    }
}
