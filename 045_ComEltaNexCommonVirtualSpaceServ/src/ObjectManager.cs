namespace Com.EltaNex.Common.VirtualSpaceService
{
	#region using

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Messaging;
	using System.Security.Cryptography;
	using System.Text;
	using System.Threading;
	using System.Xml;
	using Com.EltaNex.Common;
	using Com.EltaNex.Common.Db;
	using Com.EltaNex.Common.Db.Access;
	using Com.EltaNex.Common.Exceptions;
	using Com.EltaNex.Common.Global;
	using Com.EltaNex.Common.TimeService;
	using Com.EltaNex.Common.ToolBox;
	using Com.EltaNex.Common.Localization;

	#endregion

	/// <summary>
	/// Implements IObjectService. All state lives in the instance, and mapping lookups are only
	/// usable after Init has run on the assembly that embeds the mapping.
	/// </summary>
	internal sealed class ObjectManager : IObjectService
	{
        #region Consts
        /// <summary>
        /// Name of the embedded resource that Init loads from the calling assembly.
        /// </summary>
        private const string MAPPING_RESX= "mapping.xml";

        #endregion

        #region Variables

        /// <summary>
        /// Fixed identifier exposed through Id; it is the same for every instance.
        /// </summary>
        private readonly Guid									m_id;
        /// <summary>
        /// Identity cache: for each registered type, a dictionary from object key to the single
        /// live instance of that key. The inner dictionaries are also used as per-type monitors by
        /// GetTypeLock, so whole create or load sequences are serialized per type.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<Guid, object>>
																m_objects_repository;
        /// <summary>
        /// Guards reads and writes of the cache dictionaries. Readers are taken for lookups and
        /// writers for add, remove and registration, always with an infinite timeout (-1).
        /// </summary>
        private readonly ReaderWriterLock		 				m_repo_lock;
        /// <summary>
        /// Mappings keyed by Type.FullName. Filled by InitMapping and read by
        /// FindEntityMapping(Type), SaveThru and AssertState.
        /// </summary>
        private Dictionary<string, EntityMapping>				m_entities_list;
        /// <summary>
        /// Mappings keyed by the type_id Guid of the XML. Still null until Init has run, so Init
        /// uses it as its "already loaded" flag.
        /// </summary>
        private Dictionary<Guid, EntityMapping>					m_entities_id_list;

		#endregion

		#region Assert
		/// <summary>
		/// Called at the top of most public members. It fails until Init has built the mapping
		/// tables, so calls made before Init are stopped early.
		/// </summary>
		public void AssertState()
        {
            Assert.State(m_entities_list, "m_entities_list");
            Assert.State(m_objects_repository, "m_repositories_list");
        }

		#endregion Assert

		#region Constructors & Init

		public ObjectManager()
        {
            m_id = new Guid("{02FC2BBF-FF16-4c5e-B7F6-59B0B0330B86}");
			m_objects_repository = new Dictionary<Type, Dictionary<Guid, object>>();
			m_repo_lock = new ReaderWriterLock();
        }

        /// <summary>
        /// Loads the mapping at most once: the lock on the repository and the null check on
        /// m_entities_id_list make later or concurrent calls return without reparsing. A missing
        /// embedded resource fails the IsValid assertion, and the finally block disposes the stream
        /// on every path.
        /// </summary>
        public void Init(Assembly call)
        {
			Assert.Argument(call, "call");

			lock (m_objects_repository)
			{
				if (m_entities_id_list != null)
					return;

				Stream m = AssemblyHelper.GetEmbeddedStreamByName(call, MAPPING_RESX);
				try
				{
					Assert.IsValid(m, "no mapping embedded file");

					InitMapping(m);
					m.Close();
				}
				finally
				{
					if (m != null)
						m.Dispose();
				}
			}
		}

        #endregion

        #region IObjectService Members

        public Guid Id
        {
            get { return m_id; }
        }

        #endregion
        #region Mapping

		/// <summary>
		/// Parses /Entities/Entity elements into EntityMapping objects. Each entity needs
		/// table_name, type, key, dyn_proxy, persistent and type_id; the two flags go through
		/// bool.Parse and type_id through the Guid constructor, so malformed text throws. Each
		/// entity's attributes and methods are then added in document order.
		/// </summary>
		private void InitMapping(Stream m)
		{
			Assert.ReadStream(m);

			XmlDocument doc;
			Assert.Create(doc = new XmlDocument());
			doc.Load(m);

			EntityMapping em;
			XmlAttribute x, t, ta, key, pa, tida;
			int acknowledge;
			XmlAttribute log, replay, methodscope, actionscope;
			XmlAttribute crypted;
			bool causal_;
			XmlAttribute field, fieldscope, arg, i;
			Guid	class_id;

			XmlNodeList el = doc.SelectNodes("/Entities/Entity");
			// Both tables are rebuilt from scratch, sized by the entity count.
			m_entities_list = new Dictionary<string, EntityMapping>(el.Count);
			m_entities_id_list = new Dictionary<Guid, EntityMapping>(el.Count);
			foreach (XmlElement n in el)
			{
				Assert.IsValid(x = n.Attributes["table_name"]);
				Assert.IsValid(t = n.Attributes["type"]);
				Assert.IsValid(key = n.Attributes["key"]);
				Assert.IsValid(ta = n.Attributes["dyn_proxy"]);
				Assert.IsValid(pa = n.Attributes["persistent"]);
				Assert.IsValid(tida = n.Attributes["type_id"]);
				class_id = new Guid(tida.Value);

				XmlNodeList atts = n.SelectNodes("Attributes/Attribute");
				XmlNodeList mtds = n.SelectNodes("Methods/Method");

				Assert.Create(em = new EntityMapping(t.Value, x.Value, bool.Parse(ta.Value), bool.Parse(pa.Value)
					, class_id, atts.Count, mtds.Count));

				// A type name may appear only once; a duplicate fails this assertion.
				Assert.True(!m_entities_list.ContainsKey(t.Value));
				m_entities_list[t.Value] = em;
				m_entities_id_list[class_id] = em;

				foreach (XmlElement node in atts)
				{
					Assert.IsValid(x = node.Attributes["name"]);
					Assert.IsValid(t = node.Attributes["column_name"]);
					// crypted is optional and defaults to false when absent.
					crypted = node.Attributes["crypted"];

					AttributeMapping am = em.AddAttributeMapping(x.Value, t.Value, (crypted != null) ? bool.Parse(crypted.Value) : false);

					// The key is chosen by comparing each attribute's name with the entity's key
					// attribute. If none matches, em.Key stays null and BuildSqlRequest below is
					// skipped.
					if (x.Value == key.Value)
						em.Key = am;
				}

				foreach (XmlElement node in mtds)
				{
					Assert.IsValid(x = node.Attributes["name"]);
					Assert.IsValid(methodscope = node.Attributes["method_scope"]);
					Assert.IsValid(log = node.Attributes["log"]);
					// cond_ack is optional; -1 stands for "not given".
					if (node.Attributes["cond_ack"] != null)
						acknowledge = Int32.Parse(node.Attributes["cond_ack"].Value);
					else
						acknowledge = -1;
					// causal counts as true only for the text "true" in any letter case; any other
					// value, or no attribute at all, gives false.
					if ( node.Attributes["causal"] != null &&
							node.Attributes["causal"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase) )
						causal_ = true;
					else
						causal_ = false;
					Assert.IsValid(replay = node.Attributes["replay"]);

					Assert.IsValid(field = node.Attributes["field"]);
					Assert.IsValid(fieldscope = node.Attributes["field_scope"]);
					Assert.IsValid(actionscope = node.Attributes["action_scope"]);
					Assert.IsValid(arg = node.Attributes["arg"]);
					Assert.IsValid(i = node.Attributes["method_id"]);
					Assert.IsValid(node.Attributes["signature"]);
					String signature = node.Attributes["signature"].Value;

					// The three scope values are parsed as enum names, ignoring case. A field
					// value of "key" is replaced by em.KeyName; arg and method_id must be
					// integers.
					MethodMapping mm = em.AddMethodMapping(x.Value, signature
						, (MethodScopeEnum) Enum.Parse(typeof(MethodScopeEnum), methodscope.Value, true)
						, bool.Parse(log.Value)
						, acknowledge
						, bool.Parse(replay.Value)
						, causal_
						, (field.Value == "key") ? em.KeyName : field.Value
						, (FieldScopeEnum) Enum.Parse(typeof(FieldScopeEnum), fieldscope.Value, true)
						, (ActionScopeEnum)Enum.Parse(typeof(ActionScopeEnum), actionscope.Value, true)
						, Int32.Parse(arg.Value)
						, Int32.Parse(i.Value));

					// objKey is optional and is stored trimmed.
					if (node.Attributes["objKey"] != null)
						mm.ObjectKey = node.Attributes["objKey"].Value.Trim();
				}
				// The SQL statements are built only for entities whose key was found among their
				// attributes.
				if (em.Key != null)
					em.BuildSqlRequest();
			}
		}

        #endregion

		#region IObjectService Members

		/// <summary>
		/// Returns the per-type cache dictionary for use as a lock object. The reader lock is held
		/// only for the lookup; an unregistered type throws "illegal_type".
		/// </summary>
		private object GetTypeLock(Type t)
		{
			Assert.Argument(t, "t");

			AssertState();
			m_repo_lock.AcquireReaderLock(-1/*Timeout.Infinite*/);
			Dictionary<Guid, object> d;
			try
			{
				if (!m_objects_repository.TryGetValue(t, out d) || d == null)
					throw new InvalidOperationException("illegal_type");
			}
			finally
			{
				m_repo_lock.ReleaseReaderLock();
			}
			return d;
		}

        /// <summary>
        /// Returns the cached instance for (type, key), or null. Guid.Empty is never cached and
        /// always gives null, and so does a type that has no cache.
        /// </summary>
        public object FindObjectInCache(Type t, Guid key)
        {
            if (key == Guid.Empty)
                return null;

			m_repo_lock.AcquireReaderLock(-1/*Timeout.Infinite*/);
            try
            {
                Dictionary<Guid, object> tmp;

                if (m_objects_repository.TryGetValue(t, out tmp) && tmp != null && tmp.ContainsKey(key))
                    return tmp[key];
                
                return null;
            }
            finally
            {
                m_repo_lock.ReleaseReaderLock();
            }
        }

		/// <param name="o">l'objet a qui on veut set la cle</param>
		/// <param name="k">la cle a setter</param>
		/// <param name="em">l'entityMapping de l'objet o</param>
		private static void SetObjectKey(object o, Guid k, EntityMapping em)
		{
			Assert.Argument(o, "o");
			Assert.Argument(k, "k");
			Assert.Argument(em, "em");
			Assert.IsValid(em.Key);

			try
			{
				FieldInfo key;
				if (RemotingServices.IsTransparentProxy(o))
				{
					key = em.Class.GetField(em.Key.Name, BindingFlags.Instance | BindingFlags.Public);
				}
				else
				{
					key = em.Class.GetField(em.Key.Name, BindingFlags.Instance | BindingFlags.NonPublic);
				}
				key.SetValue(o, k);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("SetObject key failed for {0}:\n{1}", o.GetType().FullName, ex));
			}
		}

        /// <summary>
        /// Returns the cached instance for the key if there is one; otherwise it creates, keys and
        /// caches a new one. The per-type lock makes the check and the creation one step, so two
        /// callers with the same key get the same instance. It returns null when the entity's
        /// CanCreate refuses.
        /// </summary>
        public object Create(Type t, Guid k, params object[] args)
        {
			Assert.Argument(t, "t");

            AssertState();
            EntityMapping em;

			Assert.IsValid(em = FindEntityMapping(t));

			object o;
			lock (GetTypeLock(t))
			{
				if ((o = FindObjectInCache(t, k)) != null)
					return o;

				return CreateNewInstance(em, t, k, true);
			}
        }

		/// <summary>
		/// Runs CanCreate, then Activator.CreateInstance (which needs a public parameterless
		/// constructor), sets the key and calls AfterCreate before any caching. When addToCache is
		/// set, the instance returned by AddObjectToCache is the one given back, and that may be a
		/// different object already in the cache.
		/// </summary>
		private object CreateNewInstance(EntityMapping em, Type t, Guid key, bool addToCache)
		{
			if (!em.CanCreate(null, t, key))
				return null;

			object o = Activator.CreateInstance(t);
			SetObjectKey(o, key, em);
			em.AfterCreate(null, t, o);
			if (addToCache)
				o = AddObjectToCache(t, key, o);
			return o;		
		}

    	/// <summary>
    	/// Returns the canonical instance for the key. A new key stores o and returns it; an
    	/// existing key returns the cached object instead. When both objects are ISEObject, the
    	/// cached one is early and o is not, o's field values are first copied into the cached
    	/// object. An empty key returns o without caching it.
    	/// </summary>
    	public object AddObjectToCache(Type t, Guid k, object o)
        {
            Assert.Argument(t, "t");
            Assert.Argument(o, "o");

			// for early behaviour
			if (k == Guid.Empty)
				return o;

            AssertState();
			m_repo_lock.AcquireWriterLock(-1/*Timeout.Infinite*/);

            try
            {
				Dictionary<Guid, object> d;
				if (!m_objects_repository.TryGetValue(t, out d) || d == null)
					throw new InvalidOperationException("illegal_type");

                if (!d.ContainsKey(k))
                    d.Add(k, o);
                else if (o is ISEObject)
                {
                    {
                        // call the update of the early object
                        if (!((ISEObject)o).IsEarly && ((ISEObject)d[k]).IsEarly)
                            UpdateObect(t, (ISEObject)d[k], (ISEObject)o);
                        return d[k];
                    }
                }
                else
                    return d[k];
            }
            finally
            {
                m_repo_lock.ReleaseWriterLock();
            }

            return o;
        }

		public void InsertObject(Type t, Guid k, object o)
		{
			InsertObject((IDbTransaction) null, t, k, o);
		}

        /// <summary>
        /// Caches o (or takes the instance already cached for k) and saves that instance, so the
        /// row written is the one for the canonical object.
        /// </summary>
        public void InsertObject(IDbTransaction tr, Type t, Guid k, Object o)
        {
            Assert.Argument(t, "t");
            Assert.Argument(k, "k");
            Assert.Argument(o, "o");

            AssertState();

            o = AddObjectToCache(t, k, o);
            Save(tr, o);
        }

        /// <summary>
        /// Removing a key that is not present, or from an unregistered type, does nothing.
        /// </summary>
        public void RemoveObjectFromCache(Type t, Guid k)
        {
            Assert.Argument(t, "t");
            Assert.Argument(k, "k");
            AssertState();
			m_repo_lock.AcquireWriterLock(-1/*Timeout.Infinite*/);
			Dictionary<Guid, object> d;
			try
			{
				if (m_objects_repository.TryGetValue(t, out d) && d != null)
					d.Remove(k);
			}
			finally
			{
				m_repo_lock.ReleaseWriterLock();
			}
		}

		public object FindOrCreate(IDbTransaction tr, Type t, Guid k)
		{
			return FindOrCreate(tr, t, k, null);
		}

		public object FindOrCreate(Type t, Guid k)
		{
			return FindOrCreate((IDbTransaction) null, t, k, null);
		}

		/// <summary>
		/// Looks in the cache, then the database, then creates a new instance. When the result is
		/// an early ISEObject with the same Id as a different supplied object o, o's values are
		/// copied into it and it is saved, so existing references to the early instance see the
		/// full data.
		/// </summary>
		public object FindOrCreate(IDbTransaction tr, Type t, Guid k, object o)
		{
			object rv = Load(tr, t, k);
			
			if (rv == null)
				rv = Create(t, k);
				
			if (o != null && rv != o && (rv is ISEObject) && ((ISEObject)rv).IsEarly
				&& (o is ISEObject) && ((ISEObject)rv).Id == ((ISEObject)o).Id)
			{
				UpdateObect(t, (ISEObject) rv, (ISEObject) o);
				Save(tr, rv);
			}

			return rv;
		}

		/// <summary>
		/// Copies each mapped non-public field except the key from newObject into early, skipping
		/// fields marked NonSerialized. Values are read with GetValue, so enum fields arrive as
		/// their Int32 value.
		/// </summary>
		private void UpdateObect(Type t, ISEObject early, ISEObject newObject)
		{
			Assert.IsValid(newObject, "invalid_newObject");
			EntityMapping em = FindEntityMapping(t);
			foreach (AttributeMapping att in em.AttributeMappings)
			{
				if ((object) att == (object) em.Key)
				{
					// don't copy the unique id.
				}
				else
				{
					FieldInfo fi = t.GetField(att.Name, BindingFlags.Instance | BindingFlags.NonPublic);
					if (fi.GetCustomAttributes(typeof(NonSerializedAttribute), false).Length == 0)
						fi.SetValue(early, GetValue(newObject, att, t));
				}
			}
		}

		public object FindOrCreate(Type t, Guid k, object o)
		{
			return FindOrCreate((IDbTransaction) null, t, k, o);
		}

        public void Save(Object o)
        {
			Save((IDbTransaction) null, o);
        }

        /// <summary>
        /// Public entry for saving; it checks state and delegates to SaveThru.
        /// </summary>
        public void Save(IDbTransaction tr, Object o)
        {
            Assert.Argument(o, "o");

            AssertState();

            SaveThru(tr, o);
        }

		/// <summary>
		/// Resolves the type from its name with Type.GetType, ignoring case and throwing when the
		/// name is not found, then loads by key.
		/// </summary>
		public object Load(string tn, Guid key)
		{
			Assert.String(tn, "tn");
			Assert.Argument(key, "key");

			AssertState();

			Type t;
			Assert.IsValid(t = Type.GetType(tn, true, true));

			return Load(t, key);
		}

        public Object Load(Type t, Guid key)
        {
			return Load((IDbTransaction) null, t, key);
        }

        /// <summary>
        /// Returns the cached instance when present; only a cache miss reaches the database through
        /// LoadThru.
        /// </summary>
        public Object Load(IDbTransaction tr, Type t, Guid key)
        {
            Assert.Argument(t, "t");
            Assert.Argument(key, "key");
            AssertState();
            
            object o = FindObjectInCache(t, key);
            if (o != null)
                return o;

            return LoadThru(tr, t, key);
        }

        /// <summary>
        /// Reads a fresh copy of the row into a new instance that is neither taken from the cache
        /// nor added to it (reuse and addToCache both false). It returns null when CanLoad refuses
        /// or no row matches.
        /// </summary>
        public object ExtractTempObject(IDbTransaction tr, Type t, Guid key)
        {
            object o = null;
            Assert.Argument(t, "t");
            Assert.Argument(key, "key");

            AssertState();
            EntityMapping em = FindEntityMapping(t);
            Assert.True(em.Persistent);

            if (!em.CanLoad(tr, t, key))
                return null;

            using (IDataReader dr = DbManager.ExecuteReader(tr, em.SqlSelect
                    , DbManager.GetDbParameter(em.Key.ParameterName, key)))
            {
                if (dr.Read())
                {
                    lock (GetTypeLock(t))
                    {
                        //32.3.4.p1.p2
                        o = BuildObject(tr, t, dr, key, em, false, false);
                    }
                }

                dr.Close();
            }

            return o;
        }

        /// <summary>
        /// Finds the mapping by runtime type. If that type is unmapped, its base type is used
        /// instead and that mapping must allow a dynamic proxy, so a generated subclass saves as
        /// its mapped base class. A save of an object other than the cached one for the same key is
        /// traced but still goes ahead.
        /// </summary>
        private void SaveThru(IDbTransaction tr, Object o)
        {
            Assert.Argument(o, "o");

            AssertState();

            EntityMapping em;
            Type t = o.GetType();
            m_entities_list.TryGetValue(t.FullName, out em);

			object dyn;
			if (em == null)
			{
				t = t.BaseType;

				em = FindEntityMapping(t);

				Assert.IsValid(em);
				Assert.True(em.DynamicProxy);
			
				dyn = em.DynamicProxy ? Convert.ChangeType(o, em.Class) : o;
			}
			else 
				dyn = o;

            Assert.True(em.Persistent);

			object c = FindObjectInCache(t, GetKey(em, o));
			object d = c;
			if (c != null && !ReferenceEquals(d, o))
				Trace.WriteLine("\r\n !> Save of an object different of the same object of the cache: "
					+ GetKey(em, o) + "\r\n");
			// Locking the object stops two threads from saving the same instance at the same time.
			// Update comes first; an insert runs only when the update touched no row.
			lock (dyn)
			{
		        if (!em.CanSave(tr, t, dyn))
		            return;

				if (!DoUpdate(tr, dyn, em, t))
					DoInsert(tr, dyn, em, t);

				em.AfterSave(tr, t, dyn);
			}
        }

        /// <summary>
        /// Fills parameters for every non-key attribute in mapping order, then adds the key last.
        /// For example, with 4 attributes one of which is the key, positions 0 to 2 hold the others
        /// and position 3 the key, filling the array exactly. Returns true when at least one row
        /// was affected.
        /// </summary>
        private static bool DoUpdate(IDbTransaction tr, object o, EntityMapping em, Type t)
        {
            Assert.Argument(o, "o");
            Assert.Argument(em, "em");

            IDbDataParameter[] dbp = new IDbDataParameter[em.AttributeMappings.Count];

	        int i = 0;
	        foreach (AttributeMapping am in em.AttributeMappings)
				if ((object) em.Key != (object) am)
			        dbp[i++]= DbManager.GetDbParameter(am.ParameterName, GetValue(o, am, t));
			dbp[i] = DbManager.GetDbParameter(em.Key.ParameterName, GetValue(o, em.Key, t));

            return !(DbManager.ExecuteNonQuerySimple(tr, em.SqlUpdate, dbp) == 0);
        }

        /// <summary>
        /// Passes every attribute, key included, as a parameter in mapping order to the insert
        /// statement.
        /// </summary>
        private static void DoInsert(IDbTransaction tr, object o, EntityMapping em, Type t)
        {
            Assert.Argument(o, "o");
            Assert.Argument(em, "em");

            IDbDataParameter[] dbp = new IDbDataParameter[em.AttributeMappings.Count];

	        int i = 0;
	        foreach (AttributeMapping am in em.AttributeMappings)
		        dbp[i++]= DbManager.GetDbParameter(am.ParameterName, GetValue(o, am, t));

			DbManager.ExecuteNonQuery(tr, em.SqlInsert, dbp);
		}

        /// <summary>
        /// Soft delete: after CanDelete, the row's deletion date is set to the current time, and
        /// AfterDelete runs.
        /// </summary>
        public void Delete(IDbTransaction tr, Type t, Guid k)
        {
            Assert.Argument(t, "t");

            AssertState();
            EntityMapping em;
            Assert.IsValid(em = FindEntityMapping(t));

            if (!em.CanDelete(tr, t, k))
                return;

            DoDelete(tr, k, em);
            em.AfterDelete(tr, t, k);
        }

		/// <summary>
		/// Returns false when CanUndelete refuses or no row was changed. AfterUndelete runs even
		/// when no row changed.
		/// </summary>
		public bool Undelete(IDbTransaction tr, Type t, Guid k)
		{
            Assert.Argument(t, "t");
			Assert.Argument(k, "k");

			AssertState();
			EntityMapping em;
			Assert.IsValid(em = FindEntityMapping(t));

			if (!em.CanUndelete(tr, t, k))
				return false;

			bool deleted = DoUndelete(tr, k, em);

			em.AfterUndelete(tr, t, k);

			return deleted;
		}

		public void Destroy(Type t, Guid k)
		{
			Destroy((IDbTransaction) null, t, k);
		}

		/// <summary>
		/// Hard delete: the destroy statement runs, AfterDestroy is called, and the key is then
		/// dropped from the cache.
		/// </summary>
		public void Destroy(IDbTransaction tr, Type t, Guid k)
		{
			Assert.Argument(t, "t");

			AssertState();
			EntityMapping em;
			Assert.IsValid(em = FindEntityMapping(t));

			if (!em.CanDestroy(tr, t, k))
				return;

			DoDestroy(tr, k, em);
			em.AfterDestroy(tr, t, k);
			RemoveObjectFromCache(t, k);
		}

        private static void DoDestroy(IDbTransaction tr, Guid k, EntityMapping em)
        {
            Assert.Argument(em, "em");

            DbManager.ExecuteNonQuerySimple(tr, em.SqlDestroy
				, DbManager.GetDbParameter(em.Key.ParameterName, k));
        }

        private void DoDelete(IDbTransaction tr, Object k, EntityMapping em)
        {
            Assert.Argument(em, "em");
            
			DbManager.ExecuteNonQuerySimple(tr, em.SqlDelete
				, DbManager.GetDbParameter("@deleted", TimeManager.Now), DbManager.GetDbParameter(em.Key.ParameterName, k));
        }

		private bool DoUndelete(IDbTransaction tr, Guid k, EntityMapping em)
		{
			Assert.Argument(em, "em");

			return DbManager.ExecuteNonQuerySimple(tr, em.SqlDelete
				, DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid)
				, DbManager.GetDbParameter(em.Key.ParameterName, k)) > 0;
		}

        /// <summary>
        /// Looks up by full type name through the dictionary indexer, so a type missing from the
        /// mapping raises KeyNotFoundException rather than returning null.
        /// </summary>
        public EntityMapping FindEntityMapping(Type t)
        {
            EntityMapping em;
            Assert.IsValid(em = m_entities_list[t.FullName]);
            return em;
        }

		/// <summary>
		/// Dictionary indexer lookup by type id; an unknown id raises KeyNotFoundException.
		/// </summary>
		public EntityMapping FindEntityMapping(Guid tid)
		{
			return m_entities_id_list[tid];
		}

		public List<Guid> GetManagedTypeId()
		{
			return new List<Guid>(m_entities_id_list.Keys);
		}

        /// <summary>
        /// Reads a mapped field, public or not, by name from type t. An enum value is unboxed as
        /// Int32 so that it is stored as a number; RSACryptoServiceProvider fields are refused with
        /// an exception.
        /// </summary>
        private static object GetValue(Object o, AttributeMapping att, Type t)
        {
            Assert.Argument(o, "o");
            Assert.Argument(att, "att");
            
			FieldInfo f;
			Assert.IsValid(f = t.GetField(att.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), "invalid_attribute " + att.Name);
			object v = f.GetValue(o);
			if (f.FieldType.IsEnum)
				v = (Int32) v;

            if (f.FieldType == typeof(RSACryptoServiceProvider))
                throw new InvalidOperationException(LocalizedString.Get("invalid_operation"));

			return v;
		}

        /// <summary>
        /// Loads one row by key; a non-persistent entity is traced and then fails the assertion.
        /// Building with reuse and addToCache set means a cached instance for the key is returned
        /// unchanged, and a new one is filled and cached.
        /// </summary>
        public Object LoadThru(IDbTransaction tr, Type t, Guid k)
        {
			EntityMapping em;
			object rv = null;

			em = FindEntityMapping(t);
			if (!em.Persistent)
				Trace.WriteLine("Pas persistent !!!!!!!!!!!!!!!!!");
			Assert.True(em.Persistent);

			if (!em.CanLoad(tr, t, k))
				return null;

			using (IDataReader dr = DbManager.ExecuteReader(tr, em.SqlSelect
				, DbManager.GetDbParameter(em.Key.ParameterName, k)))
			{
				if (dr.Read())
				{
					lock (GetTypeLock(t))
					{
						//32.3.4.p3
						rv = BuildObject(tr, t, dr, k, em, true, true);
					}
				}

				dr.Close();
			}
			return rv;
		}

        /// <summary>
        /// With an empty k, the key is read from the row's key column, and an empty key there gives
        /// null. When reuse finds a cached instance, that instance is returned without refreshing
        /// its fields and is not added again. New instances are filled by column position, so the
        /// select's column order must match the order of AttributeMappings.
        /// </summary>
        private object BuildObject(IDbTransaction tr, Type t, IDataReader dr
            , Guid k, EntityMapping em, bool reuse, bool addToCache)
        {
            Assert.Argument(t, "t");
            Assert.Argument(dr, "dr");
            Assert.Argument(em, "em");

            object rv, val;
            FieldInfo key;

			if (k == Guid.Empty)
			{
				AttributeMapping skey = em.Key;

				k = (Guid) dr[skey.ColumnName];
				if (k == Guid.Empty)
					return null;
			}

			bool isNew = false;
			if (!reuse)
			{
				rv = CreateNewInstance(em, t, k, false);

				isNew = true;
			}
			else
			{
				if ((rv = FindObjectInCache(t, k)) == null)
				{
					rv = CreateNewInstance(em, t, k, false);
					isNew = true;
				}
				else
				{
					addToCache = false;
				}
			}
				
			if (isNew)
			{
				int i = 0;
				foreach (AttributeMapping att in em.AttributeMappings)
				{
					val = GetValueFromDb(dr, i++);

					key = t.GetField(att.Name, BindingFlags.Instance | BindingFlags.NonPublic);
					if (key.FieldType == typeof(RSACryptoServiceProvider))
						throw new InvalidOperationException(LocalizedString.Get("invalid_operation"));

					if (key.FieldType.IsEnum)
						val = (val is Int32) ? Enum.ToObject(key.FieldType, val) : Enum.Parse(key.FieldType, val as string);

					// DateTime columns go through TimeManager.DateTimeFromDb before assignment.
					if (key.FieldType == typeof(DateTime))
						val = TimeManager.DateTimeFromDb(val);

					key.SetValue(rv, val);
				}
			}

			if (addToCache)
            	rv = AddObjectToCache(t, k, rv);

			// AfterLoad runs on every returned object, new or cached.
			em.AfterLoad(tr, t, rv);

            return rv;
        }

        /// <summary>
        /// Maps a database null by the column's type: String gives String.Empty, Guid gives
        /// Guid.Empty, DateTime gives TimeManager.MinInvalid, and any other type gives null.
        /// </summary>
        private static object GetValueFromDb(IDataReader dr, int idx)
        {
            Assert.Argument(dr, "dr");
            Assert.True(idx >= 0, "idx");

            Type rt;
            Assert.IsValid(rt = dr.GetFieldType(idx));

            if (dr.IsDBNull(idx))
            {
                if (rt == typeof(String)) return String.Empty;
                else if (rt == typeof(Guid)) return Guid.Empty;
                else if (rt == typeof(DateTime)) return TimeManager.MinInvalid;
                else return null;
            }

             return dr.GetValue(idx);
        }

        /// <summary>
        /// Selects on the name column, wrapping both sides in UPPER when ignoreCase is set. With
        /// deleted false, only rows whose deletion date is MinInvalid match. Only the first row is
        /// built, as a fresh uncached instance. Any error is traced in debug mode only and gives
        /// null.
        /// </summary>
        public object FindObjectByName(IDbTransaction tr, Type t, string name, bool ignoreCase, bool deleted)
        {
           	IDataReader dr = null;
        	
			Assert.Argument(t, "t");

            AssertState();

            EntityMapping em;
            Assert.IsValid(em = FindEntityMapping(t));

            StringBuilder sb;
            Assert.Create(sb = em.BuildSqlSelectRequest(false, false));

            if (ignoreCase)
                sb.Append(" WHERE UPPER(name)=UPPER(@name)");
            else
                sb.Append(" WHERE name=@name");

            // The array has two slots when the deletion filter adds @deleted, and one slot
            // otherwise.
            IDbDataParameter[] p= new IDbDataParameter[deleted ? 1 : 2];
            object o = null;

            p[0]= DbManager.GetDbParameter("@name", name);
			
			if (!deleted)
			{
				sb.Append(" AND date_delete=@deleted");
				p[1] = DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid);
			}

            try
            {
				using (dr = DbManager.ExecuteReader(tr, sb.ToString(), p))
				{
					if (dr.Read())
					{
						lock (GetTypeLock(t))
						{
							o = BuildObject(tr, t, dr, Guid.Empty, em, false, false);
						}
					}

					dr.Close();
				}
				dr = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(Data.DebugMode, String.Format("Error in FindObjectByName. '{0}' supports name ?\n{1}", t.FullName, ex));
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                    dr.Close();
            }
			return o;
        }

		/// <summary>
		/// Overload without ordering; passes null for orderBy.
		/// </summary>
		public void FindObjects(IList object_list, IDbTransaction tr, Type t, bool deleted_only, bool deleted, bool addToCache
			, string[] where, params object[] values)
		{
			FindObjects(object_list, tr, t, null, deleted_only, deleted, addToCache, where, values);
		}

		/// <summary>
		/// Appends each clause joined by AND, and then the deletion filter: !deleted gives
		/// date_delete = MinInvalid (live rows only), deleted_only gives date_delete &gt;
		/// MinInvalid, and deleted without deleted_only adds no filter. Every built object is added
		/// to object_list; rows with an empty key are skipped.
		/// </summary>
		public void FindObjects(IList object_list, IDbTransaction tr, Type t, string[] orderBy, bool deleted_only
			, bool deleted, bool addToCache, string[] where, params object[] values)
        {
            StringBuilder sb;
			EntityMapping em;
			IDbDataParameter[] dbp = null;

            Assert.Argument(object_list, "object_list");
            Assert.Argument(t, "t");

			// Two null arrays count as "no clauses"; one null array, or arrays of different
			// lengths, throws ArgumentException.
			if (where == null && values == null)
			{
				where = new string[0];
				values = new object[0];
			}

			if (where == null || values == null || where.Length != values.Length)
				throw new ArgumentException("invalid_where_clause_objects");

            AssertState();
            Assert.IsValid(em = FindEntityMapping(t));

            Assert.Create(sb = em.BuildSqlSelectRequest(false, false));

			if (!deleted || deleted_only || where.Length > 0)
			{
				sb.Append(" WHERE ");
				// One slot per clause, plus a last slot for @deleted when the deletion filter
				// applies.
				dbp = new IDbDataParameter[where.Length + ((!deleted || deleted_only) ? 1 : 0)];
			}

			int i;
			for (i = 0; i < where.Length; i++)
			{
				if (where[i] == null || !where[i].Contains("@"))
					throw new ArgumentNullException("where", "where_clause_object_null");

				// The parameter name is the text from the first '@' to the end, trimmed; for
				// example "owner = @owner " gives "@owner". values[i] is bound to that name.
				int idx = where[i].IndexOf('@');
				string p = where[i].Substring(idx).Trim();

				if (i != 0)
					sb.Append(" AND ");

				sb.Append(where[i]);

				dbp[i] = DbManager.GetDbParameter(p, values[i]);
			}

			if (!deleted || deleted_only)
			{
				if (where.Length != 0)
					sb.Append(" AND");

				if (!deleted_only)
					sb.Append(" date_delete = @deleted");
				else
					sb.Append(" date_delete > @deleted");

				dbp[where.Length] = DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid);
			}

			if (orderBy != null && orderBy.Length > 0)
			{
				sb.Append(" order by ").Append(orderBy[0]);
				for (i = 1; i < orderBy.Length; i++)
					sb.AppendFormat(", {0}", orderBy[i]);
			}
			
			using (IDataReader dr = DbManager.ExecuteReader(tr, sb.ToString(), dbp))
			{
				object o;

				// The per-type lock is held for the whole read so that cache lookups and inserts
				// for these rows are not interleaved with other loads of the type.
				lock (GetTypeLock(t))
				{
					while (dr.Read())
					{
						if ((o = BuildObject(tr, t, dr, Guid.Empty, em, true, addToCache)) != null)
							object_list.Add(o);
					}
				}
				
                dr.Close();
			}
        }

        /// <summary>
        /// Collects only key Guids into object_list. The text has the form SELECT [DISTINCT]
        /// &lt;key column&gt; FROM &lt;table&gt; WHERE &lt;att&gt; &lt;ope&gt; @&lt;att&gt;, with
        /// att and ope put directly into the SQL and k bound as @&lt;att&gt;. Unless deletedToo is
        /// set, only live rows (date_delete = MinInvalid) are returned; a null key in a row fails
        /// the assertion.
        /// </summary>
        public void FindObjectKeys(IDbTransaction tr, IList object_list, Type t, bool distinct, string att
                , string ope, Guid k, bool deletedToo)
        {
            Assert.Argument(object_list, "object_list");
            Assert.Argument(t, "t");
            Assert.String(att, "att");

            AssertState();
            StringBuilder sb = new StringBuilder();
            EntityMapping em;
            Assert.IsValid(em=FindEntityMapping(t));
            Assert.IsValid(em.Key);
            IDataReader dr;
            if (deletedToo)
            {
                sb.AppendFormat("SELECT {0} {1} FROM {2} WHERE {3} {4} {5} "
                    , distinct ? "DISTINCT" : "", em.Key.ColumnName
                    , em.TableName, att, ope, "@" + att);
                dr = DbManager.ExecuteReader(tr, sb.ToString()
                    , DbManager.GetDbParameter("@" + att, k));
            }
            else
            {
                sb.AppendFormat("SELECT {0} {1} FROM {2} WHERE {3} {4} {5} AND date_delete=@deleted"
                    , distinct ? "DISTINCT" : "", em.Key.ColumnName
                    , em.TableName, att, ope, "@" + att);
                dr = DbManager.ExecuteReader(tr, sb.ToString()
                    , DbManager.GetDbParameter("@" + att, k)
                    , DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid));
            }
			using (dr)
			{
				while (dr.Read())
				{
					Assert.False(dr.IsDBNull(0));
					object_list.Add(dr.GetGuid(0));
				}

				dr.Close();
			}
        }

		/// <summary>
		/// Reads the key field through the mapped class rather than o's runtime type, and fails
		/// when the value is null.
		/// </summary>
		public Guid GetKey(EntityMapping em, Object o)
		{
			Assert.Argument(em, "em");
			Assert.Argument(o, "o");

			AssertState();
            Assert.IsValid(em.Key);

			object k;
			Assert.IsValid(k = GetValue(o, em.Key, em.Class));
			return (Guid) k;
		}

		/// <summary>
		/// Writes the type and table, the key column, and then each mapped attribute value, to the
		/// console.
		/// </summary>
		public void DumpMapping(Object o)
		{
			Assert.Argument(o, "o");

			AssertState();

			EntityMapping em = null;
            Type t = o.GetType();
            em = FindEntityMapping(t);

			Console.Out.WriteLine("{0} : {1}", em.TypeName, em.TableName);

			Console.Out.WriteLine("\tkey : {0}", em.Key.ColumnName);

			foreach (AttributeMapping am in em.AttributeMappings)
				Console.Out.WriteLine("{0}", GetValue(o, am, t));
		}

		public static void DumpParameter(IDbDataParameter p)
		{
			Console.Out.WriteLine("{0}={1}", p.ParameterName, p.Value);
		}

		/// <summary>
		/// The for loop's increment assigns each public field to f and prints it, so the loop body
		/// is empty.
		/// </summary>
		public void DumpObject(Object o)
		{
			Assert.Argument(o, "o");

			Type t;
			Assert.IsValid(t = o.GetType());

			FieldInfo f;
			FieldInfo[] fl = t.GetFields();
			for (int i = 0; i < fl.Length; f = fl[i++], Console.WriteLine("{0}:{1}", f.Name, f.GetValue(o))) ;
		}

		/// <summary>
		/// Prints the number of cached objects per registered type, then the total.
		/// </summary>
		public void Dump()
		{
			AssertState();

			IEnumerator<Type> i = (IEnumerator<Type>)m_objects_repository.Keys.GetEnumerator();
			int total = 0;

			while (i.MoveNext())
			{
				Dictionary<Guid, object> d = m_objects_repository[i.Current];

				Console.Out.WriteLine("{0} -> {1} objects", i.Current.FullName, d.Count);
				total += d.Count;
			}

			Console.Out.WriteLine();
			Console.Out.WriteLine("total -> {0} objects", total);
		}

        /// <summary>
        /// Binds the mapping to t as its class and creates t's empty cache dictionary. No cache
        /// operation works for a type until this has run. Registering the same type again is logged
        /// in debug mode and leaves the existing cache as it is.
        /// </summary>
        public void RegisterInterceptor(Type t)
        {
            Assert.Argument(t, "t");

            AssertState();

			EntityMapping em = FindEntityMapping(t);
			if (em != null)
				em.Class = t;

			m_repo_lock.AcquireWriterLock(-1/*Timeout.Infinite*/);
			try
			{
				if (m_objects_repository.ContainsKey(t))
				{
					Trace.WriteLineIf(Data.DebugMode, t.FullName + " already registered!");
					return;
				}

				m_objects_repository.Add(t, new Dictionary<Guid, object>());
			}
			finally
			{
				m_repo_lock.ReleaseWriterLock();
			}
        }

		public void RegisterCausalityManager(Type t, ICausalityManager cm)
		{
            Assert.Argument(t, "t");

			AssertState();

			EntityMapping em = FindEntityMapping(t);
			if (em != null)
				em.CausalityManager = cm;
		}

        public void RegisterTriggers(Type t, IVirtualSpaceEntityTriggers trig)
        {
            Assert.Argument(t, "t");

            AssertState();
            EntityMapping em;
			Assert.IsValid(em = FindEntityMapping(t));

            em.Triggers = trig;
        }

        /// <summary>
        /// Builds the lookup text as name(FullName,FullName,...). For example, m "Move" with
        /// signature [Int32, String] gives "Move(System.Int32,System.String)"; an empty signature
        /// gives "Move()" because neither the loop nor the last-element branch runs.
        /// </summary>
        public MethodMapping FindMethodMapping(Type t, string m, Type[] signature)
        {
            Assert.Argument(t, "t");
            Assert.String(m, "m");
            AssertState();

            EntityMapping em = FindEntityMapping(t);
            if (em == null)
                return null;

            StringBuilder sb = new StringBuilder(m);
            sb.Append("(");
            int i = 0;
            for (; i < signature.Length - 1; i++)
            {
                sb.Append(signature[i].FullName);
                sb.Append(",");
            }
            if (i == signature.Length - 1)
                sb.Append(signature[i].FullName);
            sb.Append(")");

            return em.FindMethodBySignature(sb.ToString());
        }

        /// <summary>
        /// Calls the named member by reflection on the cached instance for k; a missing instance
        /// fails the assertion. When proxy is false, mh.NoProxy is set to true for the duration of
        /// the call and restored on each exit path.
        /// </summary>
        internal object Invoke(ThreadMessageHeader mh, Type t, Guid k
			, bool proxy, bool instance, string method, object[] args)
        {
			object o;
        
			Assert.Argument(t, "t");
		    
			AssertState();

			Assert.IsValid(o = FindObjectInCache(t, k), "invalid_type");

			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
		        | BindingFlags.InvokeMethod;

			// Non-instance calls also search static members, including those declared on base
			// classes.
			if (!instance)
				flags |= BindingFlags.Static | BindingFlags.FlattenHierarchy;
			object result = null;
			bool bak= true;
			try
			{
				if ( !proxy )
				{
					bak = mh.NoProxy;
					mh.NoProxy = true;
				}
				result = t.InvokeMember(method, flags, null, o, args);
				
				if (!proxy)
					mh.NoProxy = bak;
			}
			catch (TargetInvocationException tex)
			{
				// A NotUniqueException thrown by the target is printed and swallowed, and the
				// method then returns null. Any other inner exception is rethrown without its
				// reflection wrapper.
				if (!proxy)
					mh.NoProxy = bak;
				if (!(tex.InnerException is NotUniqueException))
					throw tex.InnerException;
				Console.Out.WriteLine("\n************\nNot unique exception: {0}\n******************\n\n", tex.InnerException);
			}

			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("\nError in Invoke:\n"
					+ "\t-> type = {0}\n\t-> method = {1}\n\t-> object = {2}\n\t-> args count = {3}",
					t.FullName, method, o, args.Length));
				int i = 0;
				foreach (object arg in args)
					Trace.WriteLine(string.Format("\t-> Arg[{0}]: {1}={2}", i++, arg, (arg == null) ? null : arg.ToString()));
				
				Trace.WriteLine(string.Format("\t-> {0}:\n    {1}", ex.GetType().FullName, ex.StackTrace));
				Trace.WriteLine(string.Format("\t-> {0}\n",ex.InnerException));
				
				if (!proxy)
					mh.NoProxy = bak;
				throw;
			}

			return result;
        }

		/// <summary>
		/// Resolves the entity by type id and the method by its mapped index, so callers pass
		/// numbers rather than names. A null method mapping gives null, and a call that fails
		/// ValidateMethodScope is traced with its arguments and rejected with
		/// InvalidMethodScopeException.
		/// </summary>
		public object Invoke(ThreadMessageHeader mh, Guid tid, Guid k, bool proxy, bool instance
			, int midx, params object[] args)
		{
			AssertState();

			EntityMapping em = FindEntityMapping(tid);
			if ( em == null )
			{
				Debug.WriteLine(" !> cntInvk: Invalid em");
				return null;
			}

			MethodMapping mm = em.FindMethodByIndex(midx);
			if (mm == null)
			{
				Debug.WriteLine(" !> cntInvk, Invalid mm");
				return null;
			}

			if (!MethodMapping.ValidateMethodScope(mh, mm))
			{
				Trace.WriteLine(string.Format("Method '{0}'({1}) on '{2}'\nArgs:", midx, mm.Name, tid));
				int i = 0;
				foreach (object arg in args)
					Trace.WriteLine(string.Format("{0}> {1} = {2}", i++, (arg == null) ? "null" : arg.GetType().FullName, arg));
				Trace.WriteLine("=> method not replayed !!!\n");
				throw new InvalidMethodScopeException();
			}

			return Invoke(mh, em.Class, k, proxy, instance, mm.Name, args);
		}

		/// <summary>
		/// Splits the path on '/' and '['. For example "items[2]/name" gives ["items", "2]",
		/// "name"]: the field items, then element 2 of that collection, then its field name.
		/// </summary>
		public object FindObject(object o, string opath)
        {
            char[] sep = { '/', '[' };
            string[] path = opath.Split(sep);

            return FindObject(o, path, 0);
        }

        /// <summary>
        /// Returns o once the path is used up or o is a value. A "." segment is skipped; arrays,
        /// lists and dictionaries go to the Reflect helpers, and any other object is searched field
        /// by field. The result of the matching field's lookup is returned, null included; with no
        /// matching field, o itself is returned.
        /// </summary>
        private static object FindObject(object o, string[] path, int index)
        {
            if (o == null || !IsValid(path, index))
				return o;

            Type t = o.GetType();
            if ( IsValue(o, t) )
                return o;

            if (IsEqual(".", path, index))
                index++;

            if (t.IsArray)
                return ReflectArray((Array)o, path, index);
            else if (typeof(IList).IsInstanceOfType(o))
                return ReflectList((IList)o, path, index);
            else if (typeof(IDictionary).IsInstanceOfType(o))
                return ReflectDictionary((IDictionary)o, path, index);
            else
            {
                FieldInfo[] fields = t.GetFields(BindingFlags.Instance
                    | BindingFlags.Public | BindingFlags.NonPublic);

                foreach (FieldInfo f in fields)
                {
                    if (IsEqual(f.Name, path, index))
                    {
                        object tmp = f.GetValue(o);
                        if ((o = FindObject(tmp, path, index + 1)) != null)
                            break;
                    }
                }
                return o;
            }
        }

        private static bool IsEqual(string n, string[] s, int i)
        {
            Assert.String(n, "n");

            // An index past the end of the path compares as equal.
            return IsValid(s, i) ? s[i] == n : true;
        }

        private static bool IsValid(string[] s, int i)
        {
            return s != null && s.Length > i && i >= 0;
        }

        private static bool IsValue(Object o, Type t)
        {
            Assert.Argument(o, "o");
            Assert.Argument(t, "t");

            // Value types and strings end the walk: they have no fields worth following.
            return t.IsValueType || typeof(String).IsInstanceOfType(o) || typeof(Guid).IsInstanceOfType(o);
        }

        /// <summary>
        /// A segment without "]" searches every element at the same path position and returns the
        /// first non-null result. With an index such as "2]", ki counts down during enumeration so
        /// that only element 2 is followed, and the walk goes on at the next segment.
        /// </summary>
        private static object ReflectArray(Array a, string[] path, int index)
        {
            Assert.Argument(a, "a");

            string key = GetKey(path, index);

            if (key == null)
            {
                foreach (Object o in a)
                {
        			object tmp = o;
                    Object i = FindObject(tmp, path, index);
                    if (i != null)
                        return i;
                }
                return null;
            }

            int ki = Int32.Parse(key);

            foreach (Object o in a)
            {
    			object tmp = o;
               if (ki == 0)
                {
                    Object i = FindObject(tmp, path, index + 1);
                    if (i != null)
                        return i;
                }
                ki--;
            }

            return null;
        }

        /// <summary>
        /// Same index rule as ReflectArray, applied to an IList.
        /// </summary>
        private static object ReflectList(IList l, string[] path, int index)
        {
            Assert.Argument(l, "a");

            string key = GetKey(path, index);

            if (key == null)
            {
                foreach (Object o in l)
                {
                    object tmp = o;
                    Object i = FindObject(tmp, path, index);
                    if (i != null)
                        return i;
                }
                return null;
            }

            int ki = Int32.Parse(key);

            foreach (Object o in l)
            {
    			object tmp = o;
               if (ki == 0)
                {
                    Object i = FindObject(tmp, path, index + 1);
                    if (i != null)
                        return i;
                }
                ki--;
            }

            return null;
        }

        /// <summary>
        /// Dictionaries take no index segment: each value is searched at the same path position and
        /// the first non-null result is returned.
        /// </summary>
        private static object ReflectDictionary(IDictionary d, string[] path, int index)
        {
            Assert.Argument(d, "d");

            foreach (Object o in d.Values)
            {
                Object i = FindObject(o, path, index);
                if (i != null)
                    return i;
            }
            return null;
        }

        /// <summary>
        /// Returns the text before a closing "]" ("2]" gives "2"). It gives null for a plain
        /// segment or when the path is used up.
        /// </summary>
        private static string GetKey(string[] path, int index)
        {
            if (!IsValid(path, index))
                return null;

            string tmp = path[index];

            if (!tmp.EndsWith("]"))
                return null;
            return tmp.Substring(0, tmp.Length - 1);
        }

        #endregion
	}
}
