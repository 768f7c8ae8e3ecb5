using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZalreTix.Client.PM.Task
{
    /// <summary>
    /// Base event data of the task events
    /// </summary>
    public class TaskArgs : EventArgs
    {
        /// <summary>
        /// Represents the task that raised the event
        /// </summary>
        public IBaseTask Originator { get; private set; }
        private readonly Dictionary<Property, Object> properties = new Dictionary<Property, Object>();
        /// <summary>
        /// Create an instance of the TaskArgs class with specified origin
        /// </summary>
        /// <param name="originator"></param>
        public TaskArgs(IBaseTask originator)
        {
            this.Originator = originator;
        }
        /// <summary>
        /// Creates a new instance of the TaskArgs class
        /// </summary>
        public TaskArgs()
        {
        }
        /// <summary>
        /// Represents the Text property of the Task
        /// </summary>
        public static Property Text = new Property(typeof(string));
        /// <summary>
        /// Represents the Image property of the Task
        /// </summary>
        public static Property Image = new Property(typeof(Image));
        /// <summary>
        /// Provides access to the TaskArgs property
        /// </summary>
        public class Property
        {
            /// <summary>
            /// Gets the type of the property
            /// </summary>
            public Type PropertyType { get; private set; }
            
            /// <summary>
            /// Creates a new instance of the TaskArgs.Property class
            /// specified type
            /// </summary>
            internal Property(Type value)
            {
                // The constructor is internal, so properties are only defined inside this
                // assembly, like Text and Image. Equality is by reference, so each instance is its
                // own key.
                PropertyType = value;
            }
        }
        /// <summary>
        /// Provides a way to associate TaskArs.Property with values of any type
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        public void SetProperty(Property property, object value)
        {
            // Locked because event args may be read and written from worker threads and UI
            // handlers at once.
            lock (properties)
            {
                if (properties.ContainsKey(property))
                    properties[property] = value;
                else properties.Add(property, value);
            }
        }
        /// <summary>
        /// Provides a way to retrieve value associated by using SetProperty method
        /// </summary>
        /// <param name="property"></param>
        /// <returns>the value associated with the given property</returns>
        public object GetProperty(Property property)
        {
            lock (properties)
            {
                if (properties.ContainsKey(property))
                    return properties[property];
                // An unset property yields its type's default value, e.g. false for a bool
                // property, or null for a reference type such as Image.
                return (property.PropertyType.IsValueType) ? Activator.CreateInstance(property.PropertyType) : null; 
            }
        }


    }
}
