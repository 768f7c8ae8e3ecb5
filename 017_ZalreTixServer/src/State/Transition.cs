/*
 * Holds a named client transition with a mutable list of name/value parameters. The list keeps
 * insertion order and Add accepts duplicate names, so the indexer and GetValue see only the first
 * match. ToString prints one line per parameter.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ZalreTix.Remote.Server;

namespace ZalreTix.Server.State
{
	/// <summary>
	/// Client transition
	/// </summary>
	public class Transition
	{
		/// <summary>
		/// ctor
		/// </summary>
		public Transition(TransitionName name)
		{
			this.name = name;
			// Created once and exposed read-only, so callers fill it through Parameters instead of
			// replacing it.
			this.parameters = new TransitionParameters();
		}

		private readonly TransitionName name;

		/// <summary>
		/// Transition name
		/// </summary>
		public TransitionName Name
		{
			get { return name; }
		}

		private readonly TransitionParameters parameters;

		/// <summary>
		/// Transition parameters
		/// </summary>
		public TransitionParameters Parameters
		{
			get { return parameters; }
		}
	}

	/// <summary>
	/// Client transition parameters
	/// </summary>
	public class TransitionParameters : ICollection<TransitionParameter>
	{
		/// <summary>
		/// crlf joined name/value table
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (TransitionParameter p in parameters)
			{
				// A null value prints as an empty string, giving a line such as N=id,V=
				sb.AppendLine(string.Format(@"N={0},V={1}", p.Name, p.Value == null ? string.Empty : p.Value.ToString()));
			}
			return sb.ToString();
		}

		private readonly List<TransitionParameter> parameters = new List<TransitionParameter>();

		#region ICollection<TransitionParameter> Members

		public void Add(TransitionParameter item)
		{
			parameters.Add(item);
		}

		public void Clear()
		{
			parameters.Clear();
		}

		public bool Contains(TransitionParameter item)
		{
			return parameters.Contains(item);
		}


		/// <summary>
		/// gets parameter value by name
		/// </summary>
		public object GetValue(string name)
		{
			// An empty name is rejected with ArgumentNullException, just like a null one.
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");
			TransitionParameter p = this[name];
			// A missing name and a parameter with a null value both return null.
			if (p == null)
				return null;
			else
				return p.Value;
		}


		/// <summary>
		/// Gets TransitionParameter by Name
		/// </summary>
		public TransitionParameter this[string name]
		{
			get
			{
				// string.Equals makes the match case-sensitive and ordinal, and the first match in
				// insertion order wins.
				TransitionParameter p = parameters.Find(
					delegate(TransitionParameter param) { return param.Name.Equals(name); });
				return p;
			}
			set
			{
				// Removes only the first parameter with this name and appends the new one at the
				// end; assigning null just deletes it.
				TransitionParameter current = parameters.Find(delegate(TransitionParameter p) { return p.Name.Equals(name); });
				if (current != null)
					parameters.Remove(current);
				if (value != null)
					parameters.Add(value);
			}
		}

		public void CopyTo(TransitionParameter[] array, int arrayIndex)
		{
			parameters.CopyTo(array, arrayIndex);
		}

		public bool Remove(TransitionParameter item)
		{
			return parameters.Remove(item);
		}

		public int Count
		{
			get { return parameters.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion

		#region IEnumerable<TransitionParameter> Members

		IEnumerator<TransitionParameter> IEnumerable<TransitionParameter>.GetEnumerator()
		{
			return parameters.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			// Uses the generic enumerator, so both enumeration paths walk the same list.
			return ((IEnumerable<TransitionParameter>)this).GetEnumerator();
		}

		#endregion
	}
}
