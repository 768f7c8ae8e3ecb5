using System;
using System.Reflection;

namespace ZalreTix.Remote.Dto
{
    /// <summary>
    /// Raised by a transfer object when Update gave it new values.
    /// </summary>
    [Serializable]
    public class DtoChangedArgs : EventArgs
    {
    }

    /// <summary>
    /// Base of the serializable transfer objects the server hands its clients: the fields every
    /// shared object has, and Update, which takes the values of a newer copy of the same object.
    /// </summary>
    [Serializable]
    public abstract class XObject : IXObject
    {
        private readonly Guid id;

        [field: NonSerialized]
        public event EventHandler<DtoChangedArgs> Changed;

        protected XObject(Guid id)
        {
            this.id = id;
            IsDbObject = true;
        }

        public Guid Id { get { return id; } }
        public abstract XObjectType ObjectType { get; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid AuthorId { get; set; }
        public Guid ModifierId { get; set; }
        public DateTime DateCreate { get; set; }
        public DateTime DateUpdate { get; set; }
        public DateTime DateDelete { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsDbObject { get; set; }
        public string FullPath { get; set; }
        public string SEFullPath { get; set; }
        public virtual Guid GroupId { get; set; }

        /// <summary>
        /// Takes every value of obj, a newer copy of this object, and raises Changed.
        /// </summary>
        public void Update(IXObject obj)
        {
            if (obj == null || obj.GetType() != GetType() || obj.Id != Id)
                throw new ArgumentException("Not a copy of this object", "obj");
            foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    p.SetValue(this, p.GetValue(obj, null), null);
            EventHandler<DtoChangedArgs> h = Changed;
            if (h != null) h(this, new DtoChangedArgs());
        }

        /// <summary>
        /// The name as it is kept: without the blanks around it.
        /// </summary>
        public static string Genuine(string name)
        {
            return name == null ? null : name.Trim();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
