/*
 * Declares a store of items keyed by a string id, whose lookup, pattern listing, delete, save and
 * existence check each take the caller's IDbTransaction as their first argument.
 */
namespace Com.EltaNex.Common.Db {

   using System;
   using System.Data;
   using System.Collections.Generic;

   public interface IDictionnaryService {

      IDictionnaryItem GetItem(IDbTransaction transaction, string itemId);

      List<IDictionnaryItem> GetItemsLike(IDbTransaction transaction, string itemIdLike);

      void DeleteItem(IDbTransaction transaction, string itemId);

      /// <summary>
      /// The data is passed untyped, as the same object type that IDictionnaryItem exposes through
      /// ItemData.
      /// </summary>
      void SaveItem(IDbTransaction transaction, string itemId, object data);

      bool ItemExists(IDbTransaction transaction, string itemId);
   }


   public interface IDictionnaryItem {

      string Id { get; set; }

      Object ItemData { get; set; }
   }

}
