/*
 * Serializable description of one deletion for the search engine: a key name and value identifying
 * the object, its object type, an initially empty map of extra keys that callers fill through
 * OtherKeys, and a destroy-only flag. The flag is fixed at construction, while the key name, value
 * and type stay settable afterwards.
 */
using System;
using System.Collections.Generic;

namespace Com.EltaNex.Common.CalneDex.SearchEngine
{
    [Serializable]
    public class DeleteAtom
    {
        private string keyName;
        private string keyValue;

        private SEObjectTypes objectType;

        /// <summary>
        /// The reference is readonly, but the dictionary itself can be changed through OtherKeys;
        /// it is never null after either constructor.
        /// </summary>
        private readonly Dictionary<string, string> otherKeys;

        private bool destroyOnly;

        public Dictionary<string, string> OtherKeys
        {
            get
            {
                return otherKeys;
            }
        }

        public SEObjectTypes ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        public bool DestroyOnly
        {
            get { return destroyOnly;}
        }

        /// <summary>
        /// Leaves destroyOnly false.
        /// </summary>
        public DeleteAtom(string keyName, string keyValue, SEObjectTypes objectType)
        {           
            destroyOnly = false;
            this.keyName = keyName;
            this.keyValue = keyValue;
            this.objectType = objectType;
            otherKeys = new Dictionary<string, string>();
        }

        public DeleteAtom(string keyName, string keyValue, SEObjectTypes objectType, bool destroyOnly)
        {
            this.destroyOnly = destroyOnly;
            this.keyName = keyName;
            this.keyValue = keyValue;
            this.objectType = objectType;
            otherKeys = new Dictionary<string, string>();
        }

        public string KeyName
        {
            get { return keyName; }
            set { keyName = value; }
        }

        public string KeyValue
        {
            get { return keyValue; }
            set { keyValue = value; }
        }

    }
}
