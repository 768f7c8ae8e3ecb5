using System;
using System.Data;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.VirtualSpaceService
{
	/// <summary>
	/// Object persistence and cache contract that replayed and invoked methods act on.
	/// </summary>
	public interface IObjectService
	{
		// Create one a new instance of the type t with the id k and based
		// on the constructor found with the arguments args
		// use the interface mapping defeined in the type
		// generate fields mapping as specified in the type
		// don't save the created object
        // Include interceptor provided by the user
        object Create(Type t, Guid k, params object[] args);

        // find or create object whit  m. returns truw if object already exist
        object FindOrCreate(IDbTransaction tr, Type t, Guid k);
        // add an object o of type t id k in local cache without saving it in database
        object AddObjectToCache(Type t, Guid k, object o);
        // save an new object in the database
        void InsertObject(Type t, Guid k, object o);
        // save an new object in the database in the trasaction tr
        void InsertObject(IDbTransaction tr, Type t, Guid k, object o);
        // remove an object from the local cache
        void RemoveObjectFromCache(Type t, Guid k);
        // return object in local cache
        object FindObjectInCache(Type t, Guid k);
        // load object in database, if inexistant, create a temporary local object
        // only used in message processing
		object FindOrCreate(Type t, Guid k);
        // if object id k and type t isn't find, creeate temporary object
        object FindOrCreate(IDbTransaction tr, Type t, Guid k, object o);
        // if object id k and type t isn't find in cache active, creeate temporary object
        object FindOrCreate(Type t, Guid k, object o);

        // Save the object o in the database, use the field mapping
        // be carefull that if the object hasn't been obtained with the .Create
        // the behaviour is undefined (it could crash)
		void Save(object o);
        // idem in transaction tr
        void Save(IDbTransaction t, object o);

		// Delete the designated object from the database based on its type
		// its id the mapping specification.
        void Delete(IDbTransaction tr, Type t, Guid k);
        // Undelete the designated object from the database based on its type
        // its id the mapping specification.
        bool Undelete(IDbTransaction tr, Type t, Guid k);
        // register the fact that id k and type mustn be sended reconeted and reloaded to/by peer
        void Destroy(Type t, Guid k);
        // register the fact that id k and type mustn be sended reconeted and reloaded to/by peer in transaction tr
        void Destroy(IDbTransaction tr, Type t, Guid k);

        // Load a temporary object with the entity mapping tn and key k
        // to be destroy after by FindObject idem.
        object Load(string tn, Guid key);
		// Load the designated object from the database of type t
		object Load(Type t, Guid key);
        // Load the designated object from the database of type t when object is a new object that represent a existing object
        object Load(IDbTransaction tr, Type t, Guid key);
        // use for message processing. Return an object if already loaded, a temporary
        // object if not know and not in database, or the object extract from database and
        // put in local cache
        object ExtractTempObject(IDbTransaction tr, Type t, Guid key);

		// Find an ArrayList of object that match the where criterias based on the type t
		// created with the Create method ordered by deleted fields
		// and filtered by deleted_only if set to true
		// or deleted if set to true. If deleted_only is true and deleted false
		// only non deleted object will be returned
        void FindObjects(IList object_list, IDbTransaction tr, Type t, bool deleted_only, bool deleted, bool addToCache, string[] where, params object[] values);
        // Find an ArrayList of object that match the where criterias based on the type t
        // created with the Create method ordered by deleted fields and orderBy columns
        // and filtered by deleted_only if set to true
        // or deleted if set to true. If deleted_only is true and deleted false
        // only non deleted object will be returned
        void FindObjects(IList object_list, IDbTransaction tr, Type t, string[] orderBy, bool deleted_only, bool deleted, bool addToCache, string[] where, params object[] values);

        // Find an object based on the name attribute "Name" of the type t (where Name == name)
        // pointed by attribute who mut be named Name. The object isn't deleted if not the case
        // it is undeleted.
        object FindObjectByName(IDbTransaction tr, Type t, string name, bool ignoreCase, bool deleted);

        /// <summary>
        /// att and ope name the attribute and operator compared against k; deletedToo also includes
        /// deleted objects.
        /// </summary>
        void FindObjectKeys(IDbTransaction tr, IList object_list, Type t, bool distinct, string att, string ope, Guid k, bool deletedToo);

        // Return the key of an object based on its entity mapping
        Guid GetKey(EntityMapping em, object o);

		/// <summary>
		/// Diagnostic output only.
		/// </summary>
		void DumpMapping(object o);
		void DumpObject(object o);
		void Dump();

		///////////////////////////////////////////////////////////////////////////////
		
        // register and ObjectInterceptor for the type t in the underlying context
		void RegisterInterceptor(Type t);
        /// <summary>
        /// The registered causality manager decides whether an incoming call for type t may be
        /// applied.
        /// </summary>
        void RegisterCausalityManager(Type t, ICausalityManager cm);
		void RegisterTriggers(Type t, IVirtualSpaceEntityTriggers trig);

        /// <summary>
        /// Two lookups for the same mapping: by CLR type or by the type id carried in messages.
        /// </summary>
        EntityMapping FindEntityMapping(Type t);
        EntityMapping FindEntityMapping(Guid tid);

        /// <summary>
        /// Ids of every type with a registered mapping, the values messages use as tid.
        /// </summary>
        List<Guid> GetManagedTypeId();

        /// <summary>
        /// signature picks among overloads of m sharing the same name.
        /// </summary>
        MethodMapping FindMethodMapping(Type t, string m, Type []signature);

        // Invoke methode of a object (given by k, 'proxy' boolean specify a proxy approach for object instanciation)
        // midx represents the index of method in type.GetMethod(), given the signature of args
        // return the value that is the returned value of the invoked method mi
        // 'instance' specify if the method contain interceptor in the call list
		object Invoke(Com.EltaNex.Common.Global.ThreadMessageHeader mh, Guid tid, Guid k, bool proxy, bool instance, int midx, params object[] args);
		/// <summary>
		/// Resolves a path expression opath from object o.
		/// </summary>
		object FindObject(object o, string opath);

		/// <summary>
		/// call is the assembly whose types are scanned for mappings.
		/// </summary>
		void Init(Assembly call);
	}

    /// <summary>
    /// Returning false rejects the call, letting a type refuse calls that arrive out of order.
    /// </summary>
    public interface ICausalityManager
    {
        bool CheckCausality(Guid mid, Guid gid, Guid fid, Guid tid, DateTime dt, Guid oid, EntityMapping em, MethodMapping mm, object[] args);
    }
}
