/*
 * Event data naming the changed property; IInitializable.PropertyChanged uses it, and the name is
 * fixed at construction.
 */
using System;

namespace Com.EltaNex.Common.Configuration
{
    [Serializable]
    public class PropertyChangeEventArgs : EventArgs
    {
        readonly string propertyName;

        public PropertyChangeEventArgs(string propertyName)
        {
            this.propertyName = propertyName;
        }

        public string PropertyName
        {
            get { return propertyName; }
        }
    }
}
