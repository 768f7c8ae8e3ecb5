using System;
using System.Collections.Generic;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.Configuration
{
    /// <summary>
    /// This interface give to an object some method to allow the object value to be go/get by an Initializer 
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        /// Lets listeners react to a property change, for example by saving it through SaveKey.
        /// </summary>
        event EventHandler<PropertyChangeEventArgs> PropertyChanged;

        /// <summary>
        /// A name to identify the Initializable
        /// </summary>
        string Name { get;}

        /// <summary>
        /// A list of key identifying a element in the configration system
        /// </summary>
        /// <returns></returns>
        List<string> GetPropertyKeys();

        /// <summary>
        /// Give the string of key to get the value of an element
        /// </summary>
        /// <param name="key">Element key</param>
        /// <returns>value of the element</returns>
        string GetValue(string key);

        /// <summary>
        /// Give the string of key and value to set a element
        /// </summary>
        /// <param name="key">Element key</param>
        /// <param name="value">value of the element</param>
        void SetValue(string key, string value);

        /// <summary>
        /// Define if the property is persistent
        /// </summary>
        /// <param name="key">Element key</param>
        /// <returns>persistent state of the element</returns>
        bool IsPersistent(string key);

        /// <summary>
        /// Called before the values are loaded
        /// </summary>
        void BeginInit();

        /// <summary>
        /// Called after the values are loaded
        /// </summary>
        void EndInit();

        /// <summary>
        /// Access to the Ilist of the sub element initializable
        /// </summary>
        /// <returns>return the instance of the sub element</returns>
        List<IInitializable> GetIInitializableList();
    }
}
