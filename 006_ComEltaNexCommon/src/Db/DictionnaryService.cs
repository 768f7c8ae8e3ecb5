/*
 * Keeps serializable objects in the t_dictionnary table, keyed by the string p_id and stored as
 * BinaryFormatter bytes in the data column. A single shared instance, created by the static
 * constructor, is reached through Get. Every call runs on the caller's transaction through
 * DbManager, so a save, its existence check and the delete it may trigger all share that
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.Db
{
    public class DictionnaryService : IDictionnaryService 
    {
        static private readonly IDictionnaryService instance;

        static DictionnaryService()
        {
            instance = new DictionnaryService();
        }

        public static IDictionnaryService Get()
        {
            return instance;
        }

        public IDictionnaryItem GetItem(IDbTransaction transaction, String itemId)
        {
            DbDataReader reader = null;
            DictionnaryItem item = null;
            MemoryStream stream = null;
            try
            {
                IDbDataParameter param1 = DbManager.GetDbParameter("@p_id", itemId);
                // No matching row leaves item null, so callers get null rather than an exception
                // for an unknown id.
                reader = DbManager.ExecuteReader(transaction, "select * from t_dictionnary where p_id = @p_id", param1);
                if (reader.Read())
                {
                    item = new DictionnaryItem();
                    item.Id = itemId;
                    // Column index 1 is the serialized payload; this relies on select * returning
                    // p_id first and data second.
                    Byte[] byteArr = (Byte[])(reader.GetValue(1));
                    BinaryFormatter formatter = new BinaryFormatter();
                    stream = new MemoryStream(byteArr);
                    item.ItemData = formatter.Deserialize(stream);
                }
                return item;
            }
            finally
            {
                if (stream != null) stream.Dispose();
                if (reader != null) reader.Close();
            }
        }


        public List<IDictionnaryItem> GetItemsLike(IDbTransaction transaction, String itemIdLike)
        {
            List<IDictionnaryItem> list = new List<IDictionnaryItem>();
            DbDataReader reader = null;
            MemoryStream stream = null;
            try
            {
                IDbDataParameter param1 = DbManager.GetDbParameter("@p_id", itemIdLike);
                // itemIdLike is a SQL LIKE pattern, so the caller supplies wildcards, e.g.
                // "user.%" returns "user.a" and "user.b"; with none it behaves like an exact
                // match.
                reader = DbManager.ExecuteReader(transaction, "select * from t_dictionnary where p_id like @p_id", param1);
                while (reader.Read())
                {
                    DictionnaryItem item = new DictionnaryItem();
                    // The id comes from column 0 of each row, since several keys can match the
                    // pattern.
                    item.Id = reader.GetString(0);
                    Byte[] byteArr = (Byte[])(reader.GetValue(1));
                    BinaryFormatter formatter = new BinaryFormatter();
                    stream = new MemoryStream(byteArr);
                    item.ItemData = formatter.Deserialize(stream);
                    list.Add(item);
                }
                return list;
            }
            finally
            {
                if (stream != null) stream.Dispose();
                if (reader != null) reader.Close();
            }
        }

        public void DeleteItem(IDbTransaction transaction, String itemId)
        {
            Assert.Argument(itemId, "itemId");
            IDbDataParameter param1 = DbManager.GetDbParameter("@p_id", itemId);
            DbManager.ExecuteNonQuerySimple(transaction, "delete from t_dictionnary where p_id = @p_id", param1);
        }

        public void SaveItem(IDbTransaction transaction, String itemId, Object data)
        {
            Assert.Argument(itemId, "itemId");
            Assert.Argument(data, "data");
            byte[] barr;
            MemoryStream stream = null;
            BinaryFormatter formatter = null;
            try
            {
                // Saving an existing key deletes the old row first, so the insert below does not
                // run into that row's p_id.
                if (ItemExists(transaction, itemId))
                    DeleteItem(transaction, itemId);
                stream = new MemoryStream();
                formatter = new BinaryFormatter();
                formatter.Serialize(stream, data);
                // GetBuffer returns the whole internal buffer, which can be longer than the data
                // written, so only stream.Length bytes are copied; e.g. 300 serialized bytes in a
                // 512-byte buffer yield a 300-byte array.
                barr = new byte[stream.Length];
                Array.Copy(stream.GetBuffer(), barr, barr.Length);
                IDbDataParameter param1 = DbManager.GetDbParameter("@p_id", itemId);
                IDbDataParameter param2 = DbManager.GetDbParameter("@p_data", barr);
                DbManager.ExecuteNonQuery(transaction, "insert into t_dictionnary (p_id, data) values (@p_id, @p_data)", param1, param2);
            }
            finally
            {
                if (stream != null) stream.Dispose();
            }
        }

        public Boolean ItemExists(IDbTransaction transaction, String itemId)
        {
            IDbDataParameter param1 = DbManager.GetDbParameter("@p_id", itemId);
            // count(*) comes back as an int, which the cast relies on; any count above zero means
            // the key exists.
            int n = (int)DbManager.ExecuteScalar(transaction, "select count(*) n from t_dictionnary where p_id = @p_id", param1);
            return n > 0; 
        }
    }
}
