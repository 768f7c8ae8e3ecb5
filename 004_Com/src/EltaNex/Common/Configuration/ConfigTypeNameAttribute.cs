/*
 * Custom attribute holding one name string, set by the constructor and replaceable later through
 * Name.
 */
using System;

namespace Com.EltaNex.Common.Configuration
{
    public class ConfigTypeNameAttribute:Attribute
    {
        private string name;
        public string Name
        {
	        get { return name;}
	        set {name = value;}
        }
        /// <summary>
        /// Stores the argument unchecked, so null or empty names are kept.
        /// </summary>
        public ConfigTypeNameAttribute(string name)
        {
            this.name = name;
        }
    }
}
