/*
 * Holds one stored entry: the string key and the object that DictionnaryService deserialized from
 * its stored bytes.
 */
using System;

namespace Com.EltaNex.Common.Db
{
    public class DictionnaryItem : IDictionnaryItem
    {
        private Object itemData;
        private String id;

        public String Id
        {
            set { id = value; }
            get { return id; }
        }


        public Object ItemData
        {
            set { itemData = value; }
            get { return itemData; }
        }
    }
}
