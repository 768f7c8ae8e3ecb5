/*
 * Describes how a virtual-space type maps to a database table and builds the SQL for it.
 * AttributeMapping pairs an attribute name with a column and derives an "@column" parameter name.
 * EntityMapping collects attribute mappings in insertion order, a key attribute, method mappings
 * reachable by signature and by index, and optional triggers. BuildSqlRequest caches insert,
 * update, select, physical-delete and soft-delete statements, so it needs the attributes and Key
 * in place before it runs. A nested static formatter rewrites method signature text, splitting
 * arguments at top-level commas and turning primitive names and generic forms into .NET type
 * names.
 */
#region Imports
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.MessageProcessor;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.FileTransfer;
using Com.EltaNex.Common.Network;
#endregion

namespace Com.EltaNex.Common.VirtualSpaceService
{
	#region AttributeMapping class
	public class AttributeMapping
	{
		#region Attributes
		string m_attribute_name;
		string m_column_name;
		bool m_crypted;
		#endregion

		#region Constructor
		/// <summary>
		/// Both names must pass Assert.String and are stored in their NormalizeUI form, so
		/// FindAttribute and the SQL builders see the normalized text, not the raw arguments.
		/// </summary>
		public AttributeMapping(string n, string cn, bool crypted)
		{
			Common.ToolBox.Assert.String(n, "n");
			Common.ToolBox.Assert.String(cn, "cn");

			m_attribute_name = Common.ToolBox.StringUtilities.NormalizeUI(n);
			m_column_name = Common.ToolBox.StringUtilities.NormalizeUI(cn);
			m_crypted = crypted;
		}
		#endregion

		#region Properties
		public string Name
		{
			get { return m_attribute_name; }
		}
		public string ColumnName
		{
			get { return m_column_name; }
		}

		public string ParameterName
		{
			get { return "@" + m_column_name; }
		}

		public bool Crypted
		{
			get { return m_crypted; }
			set { m_crypted = value; }
		}
		#endregion
	}
	#endregion

	#region EntityMapping class
	/// <summary>
	/// Describes a the mapping of a type defined in Virtual Space
	/// </summary>
	public class EntityMapping : IVirtualSpaceEntityTriggers
	{
		#region Attributes
		string m_type_name;

		string m_table_name;

		/// <summary>
		/// Despite the name this is a list: insertion order fixes the column order in every
		/// generated statement, and lookups scan it linearly.
		/// </summary>
		List<AttributeMapping> m_attributes_by_name;

		/// <summary>
		/// Both dictionaries hold the same MethodMapping objects, one keyed by signature text and
		/// one by method index.
		/// </summary>
		Dictionary<string, MethodMapping> m_methods_by_sign;
		Dictionary<int, MethodMapping> m_methods_list;

		/// <summary>
		/// Must be assigned through Key before BuildSqlRequest or KeyName, since the update,
		/// select, destroy and delete builders dereference it.
		/// </summary>
		AttributeMapping m_key;

		/// <summary>
		/// The cached SQL strings stay empty until BuildSqlRequest runs and are not refreshed when
		/// attributes change afterwards.
		/// </summary>
		string m_sql_insert;

		string m_sql_update;

        string m_sql_select;

		string m_sql_destroy;

        string m_sql_delete;

		bool m_dynamic_proxy;

		bool m_persistent;

		Type m_class;

		IVirtualSpaceEntityTriggers m_triggers;

		ICausalityManager m_causality_manager;

		Guid m_type_id;
		#endregion

		#region Checker
		public void AssertState()
		{
			Common.ToolBox.Assert.State(m_methods_by_sign, "m_methods_by_sign");
			Common.ToolBox.Assert.State(m_attributes_by_name, "m_attributes_by_name");
			Common.ToolBox.Assert.State(m_methods_list, "m_methods_list");
		}
		#endregion

		#region Constructor
		/// <summary>
		/// A count of -1 means no initial capacity and any other count is used as the collection
		/// capacity; the table name is required and normalized, while the class, triggers and
		/// causality manager start null and are set through properties.
		/// </summary>
		public EntityMapping(string t, string tm, bool d, bool p,Guid tid, int nbAttr, int nbMethod)
		{
			Common.ToolBox.Assert.String(tm, "tm");

			m_type_name = Common.ToolBox.StringUtilities.Genuine(t);
			m_table_name = Common.ToolBox.StringUtilities.NormalizeUI(tm);
			
			if (nbAttr != -1)
				m_attributes_by_name = new List<AttributeMapping>(nbAttr);
			else
				m_attributes_by_name = new List<AttributeMapping>();

			if (nbMethod != -1)
			{
				m_methods_by_sign = new Dictionary<string, MethodMapping>(nbMethod);
				m_methods_list = new Dictionary<int, MethodMapping>(nbMethod);
			}
			else
			{
				m_methods_by_sign = new Dictionary<string, MethodMapping>();
				m_methods_list = new Dictionary<int, MethodMapping>();
			}

			m_sql_insert = string.Empty;
			m_sql_update = string.Empty;
            m_sql_select = string.Empty;
			m_sql_destroy = string.Empty;
            m_sql_delete = string.Empty;

			m_dynamic_proxy = d;
			m_persistent = p;

			m_class = null;

			m_type_id = tid;

			m_triggers = null;

			m_causality_manager = null;

		}


		public EntityMapping(string t, string tm, bool d, bool p, Guid tid)
			: this(t, tm, d, p, tid, -1, -1)
		{
		}
		#endregion

		#region Mapping building methods

		/// <summary>
		/// No duplicate check: adding the same attribute name twice puts both columns in the SQL,
		/// and FindAttribute then returns the first.
		/// </summary>
		public AttributeMapping AddAttributeMapping(string att_name, string col_name, bool crypted)
		{
			Common.ToolBox.Assert.String(att_name, "att_name");
			Common.ToolBox.Assert.String(col_name, "col_name");

			AssertState();

			AttributeMapping am;
			Common.ToolBox.Assert.Create(am = new AttributeMapping(att_name, col_name, crypted));

			m_attributes_by_name.Add(am);

			return am;
		}

		/// <summary>
		/// Returns the first mapping whose stored name equals n exactly, or null when none does.
		/// </summary>
		public AttributeMapping FindAttribute(string n)
		{
			Common.ToolBox.Assert.String(n, "n");

			AssertState();

			foreach (AttributeMapping am in m_attributes_by_name)
			{
				if (am.Name == n)
					return am;
			}

			return null;
		}

		/// <summary>
		/// Construct BD SQL requests based on attribute mapping.
		/// </summary>
		public void BuildSqlRequest()
		{
			// Call this after every attribute and the key are mapped; the cached select uses no
			// DISTINCT and filters on the key.
			m_sql_insert = BuildSqlInsertRequest();
			m_sql_update = BuildSqlUpdateRequest();
            m_sql_select = BuildSqlSelectRequest(false, true).ToString();
			m_sql_destroy = BuildSqlDestroyRequest();
            m_sql_delete = BuildSqlDeleteRequest();
		}

		/// <summary>
		/// Constructs the Insert-Request.
		/// </summary>
		/// <returns>The Insert-Request.</returns>
		private string BuildSqlInsertRequest()
		{	
			// Every attribute, the key included, becomes a column; attributes id and name on table
			// t give "INSERT INTO t (id, name) VALUES (@id, @name)".
			AssertState();

			StringBuilder sb;
			Common.ToolBox.Assert.Create(sb = new StringBuilder());

			sb.AppendFormat("INSERT INTO {0} (", m_table_name);

			bool first = true;
			AttributeMapping am;
			foreach (AttributeMapping a in m_attributes_by_name)
			{
				am = a as AttributeMapping;

				if (first)
					first = false;
				else
					sb.Append(", ");

				sb.AppendFormat(am.ColumnName);
			}
			sb.Append(") ");

			sb.Append("VALUES (");

			first = true;
			foreach (AttributeMapping a in m_attributes_by_name)
			{
				am = a as AttributeMapping;
				if (first)
					first = false;
				else
					sb.Append(", ");

				sb.AppendFormat(am.ParameterName);
			}

			sb.Append(")");

			return sb.ToString();
		}

		/// <summary>
		/// Constructs the Update-Request.
		/// </summary>
		/// <returns>The Update-Request.</returns>
		private string BuildSqlUpdateRequest()
		{
			// Key id with attributes name and age on table t gives "UPDATE t SET name=@name,
			// age=@age WHERE id=@id".
			AssertState();

			StringBuilder sb;
			Common.ToolBox.Assert.Create(sb = new StringBuilder());

			sb.AppendFormat("UPDATE {0} SET", m_table_name);

			bool first = true;
			foreach (AttributeMapping a in m_attributes_by_name)
			{
				// Reference comparison, so Key must be the same instance returned by
				// AddAttributeMapping or FindAttribute; any other instance leaves the key column
				// in the SET list.
				if (a == m_key)
					continue;

				if (first)
					first = false;
				else
					sb.Append(",");

				sb.AppendFormat(" {0}={1}", a.ColumnName, a.ParameterName);
			}

			sb.AppendFormat(" WHERE {0}={1}", m_key.ColumnName, m_key.ParameterName);

			return sb.ToString();
		}

		/// <summary>
		/// Constructs the Select-Request.
		/// </summary>
		/// <returns>The Select-Request.</returns>
		public StringBuilder BuildSqlSelectRequest(bool distinct, bool whereCondition)
		{
			// Column 0 is written without a comma and the rest with one, so at least one attribute
			// is required or the list indexer throws; without DISTINCT, attributes id and name on
			// t give "SELECT  id,name FROM t" followed by " WHERE id=@id" when whereCondition is
			// set.
			AssertState();

			StringBuilder sb;
			Common.ToolBox.Assert.Create(sb = new StringBuilder());

			sb.AppendFormat("SELECT {0} {1}", ((distinct) ? "DISTINCT" : ""), m_attributes_by_name[0].ColumnName);

			for (int i = 1; i < m_attributes_by_name.Count; i++)
				sb.AppendFormat(",{0}", m_attributes_by_name[i].ColumnName);

			sb.AppendFormat(" FROM {0}", m_table_name);
			if (whereCondition)
				sb.AppendFormat(" WHERE {0}={1}", m_key.ColumnName, m_key.ParameterName);

			// Returned as a StringBuilder so callers can append further clauses.
			return sb;
		}

		public StringBuilder BuildSqlCountRequest()
		{
			AssertState();

			StringBuilder sb;
			Common.ToolBox.Assert.Create(sb = new StringBuilder("SELECT COUNT(*) FROM "));

			sb.AppendFormat(m_table_name);

			return sb;
		}
		/// <summary>
		/// Constructs the Destroy-Request.
		/// </summary>
		/// <returns>The Destroy-Request.</returns>
		private string BuildSqlDestroyRequest()
		{
			AssertState();

			StringBuilder sb;
			Common.ToolBox.Assert.Create(sb = new StringBuilder());

			// Removes the row physically, matched on the key column.
			sb.AppendFormat("DELETE FROM {0} WHERE {1}={2}", m_table_name, m_key.ColumnName, m_key.ParameterName);

			return sb.ToString();
		}

        /// <summary>
        /// Constructs the Delete-Request.
        /// </summary>
        /// <returns>The Delete-Request.</returns>
        private string BuildSqlDeleteRequest()
        {
            AssertState();

            StringBuilder sb;
            Common.ToolBox.Assert.Create(sb = new StringBuilder());

            // A soft delete: the row stays and its date_delete column is set from @deleted, so the
            // table needs that column and the caller must supply that parameter.
            sb.AppendFormat("UPDATE {0} SET date_delete=@deleted WHERE {1}={2}", m_table_name, m_key.ColumnName, m_key.ParameterName);

            return sb.ToString();
        }
		#endregion

		#region Methods
		/// <summary>
		/// Dictionary.Add throws ArgumentException for a signature already mapped, while the index
		/// assignment overwrites any mapping already stored at midx.
		/// </summary>
		public MethodMapping AddMethodMapping(string n, string signature, MethodScopeEnum s, bool l, int ca, bool r, bool c, string f, FieldScopeEnum fs, ActionScopeEnum asc, int a, int midx)
		{
			Common.ToolBox.Assert.String(n, "name " + signature);
			Common.ToolBox.Assert.String(f, "f");
			Common.ToolBox.Assert.True(midx >= 0);
			AssertState();

			MethodMapping mm;
			Common.ToolBox.Assert.Create(mm = new MethodMapping(n, s, l, ca, r, c, f, fs, asc, a, midx));
			m_methods_by_sign.Add(signature, mm);
			m_methods_list[midx] = mm;

			return mm;
		}

		/// <summary>
		/// Find a method with the signature
		/// </summary>
		/// <param name="n">The signature of the method to find</param>
		/// <returns>The method found or null if not found</returns>
		public MethodMapping FindMethodBySignature(string n)
		{
			Common.ToolBox.Assert.String(n, "n");

			AssertState();

			// Lookup is by exact signature text; null is returned when it is absent.
			if (m_methods_by_sign.ContainsKey(n))
				return m_methods_by_sign[n];
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Find a method with the index
		/// </summary>
		/// <param name="idx">The index of the method to find</param>
		/// <returns>The method found</returns>
		public MethodMapping FindMethodByIndex(int idx)
		{
			Common.ToolBox.Assert.True(idx >= 0, "idx");

			AssertState();

			// Unlike the signature lookup, the dictionary indexer throws KeyNotFoundException for
			// an index that was never added.
			return m_methods_list[idx];
		}

		public List<int> GetMethodIndexes()
		{
			// Returns a copy of the keys, so changing it leaves the mappings untouched.
			return new List<int>(m_methods_list.Keys);
		}


		#endregion

		#region Properties
		public string TypeName
		{
			get { return m_type_name; }
		}

		public string TableName
		{
			get { return m_table_name; }
		}

		public string KeyName
		{
			get { return m_key.Name; }
		}

		public AttributeMapping Key
		{
			get { return m_key; }
			set { m_key = value; }
		}

		public string SqlInsert
		{
			get { return m_sql_insert; }
		}

		public string SqlUpdate
		{
			get { return m_sql_update; }
		}

        public string SqlSelect
		{
			get { return m_sql_select; }
		}

		public string SqlDestroy
		{
			get { return m_sql_destroy; }
		}

        public string SqlDelete
        {
            get { return m_sql_delete; }
        }

		/// <summary>
		/// Returns the live list, so changes through it affect later SQL builds and lookups.
		/// </summary>
		public List<AttributeMapping> AttributeMappings
		{
			get { return m_attributes_by_name; }
		}

		public bool DynamicProxy
		{
			get { return m_dynamic_proxy; }
			set { m_dynamic_proxy = value; }
		}

		public bool Persistent
		{
			get { return m_persistent; }
			set { m_persistent = value; }
		}

		public Type Class
		{
			get { return m_class; }
			set { m_class = value; }
		}

		public IVirtualSpaceEntityTriggers Triggers
		{
			get { return m_triggers; }
			set { m_triggers = value; }
		}

		public bool HasTriggers
		{
			get { return m_triggers != null; }
		}

		public Guid TypeId
		{
			get { return m_type_id; }
			set { m_type_id = value; }
		}

		public ICausalityManager CausalityManager
		{
			get { return m_causality_manager; }
			set { m_causality_manager = value; }
		}
		#endregion

		#region Trigger methods
		/// <summary>
		/// EntityMapping implements the trigger interface itself so callers can invoke it
		/// unconditionally: each Can* method allows the operation when no triggers are attached,
		/// and each After* method then does nothing.
		/// </summary>
		public bool CanCreate(IDbTransaction tr, Type t, object k)
		{
			if (HasTriggers)
				return m_triggers.CanCreate(tr, t, k);
			else
				return true;
		}

		public void AfterCreate(IDbTransaction tr, Type t, Object o)
		{
			if (HasTriggers)
				m_triggers.AfterCreate(tr, t, o);
		}

		public bool CanSave(IDbTransaction tr, Type t, Object o)
		{
			if (HasTriggers)
				return m_triggers.CanSave(tr, t, o);
			else
				return true;
		}

		public void AfterSave(IDbTransaction tr, Type t, Object o)
		{
			if (HasTriggers)
				m_triggers.AfterSave(tr, t, o);
		}


		public bool CanLoad(IDbTransaction tr, Type t, object k)
		{
			if (HasTriggers)
				return m_triggers.CanLoad(tr, t, k);
			else
				return true;
		}

		public void AfterLoad(IDbTransaction tr, Type t, object o)
		{
			if (HasTriggers)
				m_triggers.AfterLoad(tr, t, o);
		}

		public bool CanDestroy(IDbTransaction tr, Type t, object k)
		{
			if (HasTriggers)
				return m_triggers.CanDestroy(tr, t, k);
			else
				return true;
		}

		public void AfterDestroy(IDbTransaction tr, Type t, object k)
		{
			if (HasTriggers)
				m_triggers.AfterDestroy(tr, t, k);
		}

        public bool CanDelete(IDbTransaction tr, Type t, object k)
        {
            if (HasTriggers)
                return m_triggers.CanDelete(tr, t, k);
            else
                return true;
        }

        public void AfterDelete(IDbTransaction tr, Type t, object k)
        {
            if (HasTriggers)
                m_triggers.AfterDelete(tr, t, k);
        }

        public bool CanUndelete(IDbTransaction tr, Type t, object k)
        {
            if (HasTriggers)
                return m_triggers.CanUndelete(tr, t, k);
            else
                return true;
        }

        public void AfterUndelete(IDbTransaction tr, Type t, object k)
        {
            if (HasTriggers)
                m_triggers.AfterUndelete(tr, t, k);
        }
		#endregion

		#region Signature format
		private static class SignatureFormatter
		{
			/// <summary>
			/// Group 1 lazily captures text up to a backtick and digits 1-9 that is directly
			/// followed by '[' or '&lt;', so "List`1&lt;int32&gt;" yields "List`1".
			/// </summary>
			private static readonly System.Text.RegularExpressions.Regex genPattern = new System.Text.RegularExpressions.Regex(@"^(.+?`[1-9]+)[\[<](.+)*");
			private static readonly string genericDic = "GenericDic";

			// index of element i is the closing bracket of element i-1
			private const string OPENING_BRACKETS = "[<{(";
			/// <summary>
			/// FindEnd takes the closing character at the same position as the opening one.
			/// </summary>
			private const string CLOSING_BRACKETS = "]>])";

			/// <summary>
			/// True when the pattern matches exactly once; otherwise falls back to the GenericDic
			/// prefix test.
			/// </summary>
			private static bool IsGeneric(string str)
			{
				System.Text.RegularExpressions.MatchCollection match = genPattern.Matches(str);
				if (match != null && match.Count == 1 && match[0].Success)
					return true;
				else
					return IsGenericDictionary(str);
			}

			private static bool IsGenericDictionary(string str)
			{
				return str.StartsWith(genericDic);
			}

			/// <summary>
			/// "Do(string, int32)" becomes "Do(string,int32" after trimming and space removal, the
			/// name is "Do", and with fullName false the arguments become "System.String" and
			/// "System.Int32", giving "Do(System.String,System.Int32)".
			/// </summary>
			public static string NormalizeSignature(string signature)
			{
				//remove extra whitespaces
				string sign = signature.TrimStart('(').TrimEnd(')').Replace(" ", String.Empty);
				// The index is taken on the space-stripped signature, so the method name keeps
				// everything before the first '('.
				int i = sign.IndexOf('(');
				// Without a '(' there is no argument list to split, so the signature is rejected.
				if (i < 0)
					throw new Exception("invalid_map_sign");
				string name = sign.Substring(0, i);
				// Plain arguments are rewritten here with fullName false, but GetSignatureParts
				// always expands generic arguments with fullName true.
				string[] args = GetSignatureParts(sign.Substring(i + 1, sign.Length - i - 1), false);
				return String.Format("{0}({1})", name, String.Join(",", args));
			}

			private static string[] GetSignatureParts(string sign, bool fullName)
			{
				List<string> ls = new List<string>();

				int index = 0;
				string str;
				// GetNextArgument returns null once index reaches the end of the text, which ends
				// the loop.
				while ((str = GetNextArgument(sign, ref index)) != null)
				{
					if (IsGeneric(str))
						ls.Add(ManageGeneric(str, true));
					else
						ls.Add(QualifyTypes(str, fullName));
				}
				return ls.ToArray();
			}


			/// <summary>
			/// An opening bracket makes the scan jump to its matching closer, so only top-level
			/// commas split; "a,List`1&lt;b,c&gt;" yields "a" and then "List`1&lt;b,c&gt;".
			/// </summary>
			private static string GetNextArgument(string str, ref int index)
			{
				if (index < 0 || index >= str.Length)
					return null;
				int start = index;

				bool stop = true;
				for (; index < str.Length; index++)
				{
					//separator ',' is only at level 0 not contained in bracket. Thereby this solution works properly
					if (str[index] == ',')
					{
						index++;
						stop = false;
						break;
					}
					int i = OPENING_BRACKETS.IndexOf(str[index]);
					if ( i >= 0)
						index = FindEnd(str, index);
				}

				// stop is false only when a comma ended the token; index then sits just past the
				// comma, so index - 1 excludes it.
				if (!stop)
					return str.Substring(start, index - 1 - start).Trim();
				else
					return str.Substring(start);
			}

			/// <summary>
			/// counter counts nested occurrences of the same opening character, so only the closer
			/// at depth zero ends the scan.
			/// </summary>
			private static int FindEnd(string str, int start)
			{

				char opening = str[start], closing;
				int i = OPENING_BRACKETS.IndexOf(opening);
				if (i < 0)
					throw new NotSupportedException("bracket_not_supported: "+ opening.ToString());
				closing = CLOSING_BRACKETS[i];

				int index = start + 1;
				int counter = 0;
				for (; index < str.Length; index++)
				{
					if (str[index] == closing)
					{
						if (counter == 0)
						{
							break;
						}
						counter--; ;
					}
					else if (str[index] == opening)
						counter++;
				}
				if (counter == 0 && str[index] == closing)
					return index;
				else
					return -1;
			}

			/// <summary>
			/// "GenericDic&lt;string,int32&gt;" maps to Dictionary`2 with arguments "string,int32";
			/// the substring drops the bracket after the prefix and the final character.
			/// </summary>
			private static string ManageGeneric(string str, bool fullName)
			{
				bool notIncorlib = false;

				string name;
				string args;
				if (str.StartsWith(genericDic))
				{
					name = "System.Collections.Generic.Dictionary`2";
					args = str.Substring(genericDic.Length + 1, str.Length - genericDic.Length - 2);
				}
				else
				{
					System.Text.RegularExpressions.MatchCollection match = genPattern.Matches(str);
					if (match == null || match.Count != 1)
						throw new Exception();
					name = match[0].Groups[1].Value; // retreive Generic 1st arg name 
					args = str.Substring(name.Length + 1, str.Length - name.Length - 2);
					// Names outside System.Collections are flagged so that, with fullName, they
					// are assembly-qualified and the argument block is inserted right after the
					// bare name, ahead of the assembly part.
					notIncorlib = !name.StartsWith("System.Collections");
				}

				string[] generic = GetSignatureParts(args, fullName);
				// Each argument is wrapped in its own brackets, so arguments A and B give
				// "[[A],[B]]".
				string gens = String.Format(@"[[{0}]]", String.Join("],[", generic));

				if (fullName && notIncorlib)
				{
					string s = name;
					name = QualifyTypes(name, true);
					name = name.Insert(s.Length, gens);
				}
				else
					name += gens;
				return name;
			}

			/// <summary>
			/// Known names are matched as case-insensitive prefixes in order, with "boolean" before
			/// "bool" so the correct prefix length is used; with fullName false only the prefix is
			/// replaced and the rest kept, so "int32[]" becomes "System.Int32[]", while with
			/// fullName true the whole token becomes the assembly-qualified name.
			/// </summary>
			private static string QualifyTypes(string temp, bool fullName)
			{
				temp = temp.Trim();
				Type t = null;

				string key;

				if (temp.StartsWith(key = "guid", StringComparison.InvariantCultureIgnoreCase))
					t = typeof(Guid);
				else if (temp.StartsWith(key = "string", StringComparison.InvariantCultureIgnoreCase))
					t = typeof(String);
				else if (temp.StartsWith(key = "boolean", StringComparison.InvariantCultureIgnoreCase))
					t = typeof(Boolean);
				else if (temp.StartsWith(key = "bool", StringComparison.InvariantCultureIgnoreCase))
					t = typeof(Boolean);
				else if (temp.StartsWith(key = "int32", StringComparison.InvariantCultureIgnoreCase))
					t = typeof(Int32);
				else if (temp.StartsWith(key = "int64", StringComparison.InvariantCultureIgnoreCase))
					t = typeof(Int64);
				else if (temp.StartsWith(key = "object", StringComparison.InvariantCultureIgnoreCase))
					t = typeof(object);
				else if (temp.StartsWith(key = "unsigned int8", StringComparison.InvariantCultureIgnoreCase))
					t = typeof(byte);
				else if (fullName)
				{
					// Other names resolve only when fullName is set; if Type.GetType returns null
					// the trimmed text comes back unchanged.
					t = Type.GetType(temp);
				}

				if (t != null)
					temp = (fullName ? t.AssemblyQualifiedName : t.FullName) + (fullName ? String.Empty : temp.Substring(key.Length));

				return temp;
			}
		}
		#endregion
	}
	#endregion
}
