using System;
using System.Collections;

namespace Com.EltaNex.Common.VirtualSpaceService
{
	/// <summary>
	/// Persistence hooks for types that store themselves rather than through field mapping.
	/// </summary>
	public interface IVirtualSpaceCustomSerializer
	{
		// Creates an object based on its load key
		// the created object could be custome node
		object Create(object k, params object []args);

		// Save the object (creates it if needed) based on
		// the key mapping
		void Save(object o);

		// Marks or unmarks a object based on its key as deleted
		void Delete(object k);
        /// <summary>
        /// Reverses Delete for the same key.
        /// </summary>
        void Undelete(object k);
		void Destroy(object k);

		// Loads an object based on its load key
		object Load(object key);

		// Find associated keys for objects of the specified type for the given criterias
		// count returns the number of fetching objects
		void FindObjects(IList object_list, bool distinct, params object[] where);
        /// <summary>
        /// att and ope give the attribute and comparison operator tested against k.
        /// </summary>
        void FindObjectKeys(IList object_list, string att, string ope, object k, bool distinct);
        void FindAllObjects(IList object_list, string att, string ope, object k, bool distinct);
        void FindAllObjectKeys(IList object_list, string att, string ope, object k, bool distinct);
        void FindAllObjects(IList object_list);
	}

	/// <summary>
	/// Each Can method is asked before the action and may veto it by returning false; the After
	/// method runs once it is done, in the same transaction.
	/// </summary>
	public interface IVirtualSpaceEntityTriggers
	{
		bool CanCreate(System.Data.IDbTransaction tr, Type t, object k);
		void AfterCreate(System.Data.IDbTransaction tr, Type t, object o);
		bool CanSave(System.Data.IDbTransaction tr, Type t, object o);		// save with key in field ou autre cle
		void AfterSave(System.Data.IDbTransaction tr, Type t, object o);
		bool CanLoad(System.Data.IDbTransaction tr, Type t, object k);
		void AfterLoad(System.Data.IDbTransaction tr, Type t, object o);
		bool CanDestroy(System.Data.IDbTransaction tr, Type t, object k);		// Use for object replase by certificate
		void AfterDestroy(System.Data.IDbTransaction tr, Type t, object k);
		bool CanDelete(System.Data.IDbTransaction tr, Type t, object k);
		void AfterDelete(System.Data.IDbTransaction tr, Type t, object k);
		bool CanUndelete(System.Data.IDbTransaction tr, Type t, object k);
		void AfterUndelete(System.Data.IDbTransaction tr, Type t, object k);
	}
}
