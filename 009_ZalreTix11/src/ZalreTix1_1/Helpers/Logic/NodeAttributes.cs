using System;

namespace ZalreTix1_1.Helpers.Logic
{
    /// <summary>
    /// Whether the items of a node class can be edited (renamed, moved, deleted).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EditableNodeAttribute : Attribute
    {
        private readonly bool value;
        public EditableNodeAttribute(bool value) { this.value = value; }
        public bool Value { get { return value; } }
    }

    /// <summary>
    /// Whether a node class stands for a folder of the object space (its id is a folder id).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IdFolderNodeAttribute : Attribute
    {
        private readonly bool value;
        public IdFolderNodeAttribute(bool value) { this.value = value; }
        public bool Value { get { return value; } }
    }

    /// <summary>
    /// Whether a node class stands for a document of the object space (its id is a document id).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IdDocumentNodeAttribute : Attribute
    {
        private readonly bool value;
        public IdDocumentNodeAttribute(bool value) { this.value = value; }
        public bool Value { get { return value; } }
    }
}
