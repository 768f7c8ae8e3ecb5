/*
 * Holds the per-method settings used when handling a call message: scope, logging, replay, causal
 * and encryption flags, a field, and argument and method indexes. ValidateMethodScope compares a
 * thread message header's addressing with the mapping's scope and encryption flag. GetObjectID
 * follows the ObjectKey path through the call arguments by reflection to collect GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.VirtualSpaceService
{
    public class MethodMapping
    {
        private string m_name;
        private MethodScopeEnum m_method_scope;
        private bool m_log;
        private bool m_replay;
        private int m_conditional_ack;
        private string m_field;
        private FieldScopeEnum m_field_scope;
        private ActionScopeEnum m_action_scope;
        private int m_arg;
        private int  m_method_idx;
        private bool m_causal;


        /// <summary>
        /// Not set by the constructor; it stays false unless the Encrypted property is assigned.
        /// </summary>
        private bool m_encrypted = false;
        /// <summary>
        /// While this is null, GetObjectID returns an empty list.
        /// </summary>
        private string m_object_key = null;

        public void AssertState()
        {
        }

        public MethodMapping(string n, MethodScopeEnum s, bool l, int ca, bool r, bool c, string f, FieldScopeEnum fs, ActionScopeEnum asc, int a, int midx)
        {
            // Name and field must both pass Assert.String here, while the property setters pass
            // values through StringUtilities.Genuine instead.
            Assert.String(n, "n");
            Assert.String(f, "f");
            m_name = n;
            m_method_scope = s;
            m_log = l;
            m_conditional_ack = ca;
            m_replay = r;
            m_causal = c;
            m_field = f;
            m_field_scope = fs;
            m_action_scope = asc;
            m_arg = a;
            m_method_idx = midx;
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = StringUtilities.Genuine(value); }
        }

        public MethodScopeEnum MethodScope
        {
            get { return m_method_scope; }
            set { m_method_scope = value; }
        }

        public bool Log
        {
            get { return m_log; }
            set { m_log = value; }
        }

        public int ConditionalAck
        {
            get { return m_conditional_ack; }
            set { m_conditional_ack = value; }
        }

        public string ObjectKey
        {
            get { return m_object_key; }
            // Null or empty values are ignored, so once the key is set it cannot be cleared
            // through this setter.
            set { if (!string.IsNullOrEmpty(value)) m_object_key = value; }
        }

        public bool Replay
        {
            get { return m_replay; }
            set { m_replay = value; }
        }

        public bool Causal
        {
            get { return m_causal; }
            set { m_causal = value; }
        }

        public string Field
        {
            get { return m_field; }
            set { m_field = StringUtilities.Genuine(value); }
        }

        public FieldScopeEnum FieldScope
        {
            get { return m_field_scope; }
            set { m_field_scope = value; }
        }

        public ActionScopeEnum ActionScope
        {
            get { return m_action_scope; }
            set { m_action_scope = value; }
        }

        public int ArgumentIndex
        {
            get { return m_arg; }
            set { m_arg = value; }
        }

        public int MethodIndex
        {
            get { return m_method_idx; }
            set { m_method_idx = value; }
        }

        /*
         * Tells if this mapping is encrypted or not. If it is, only encrypt those kind of
         * replay messages.
         */
        public bool Encrypted
        {
            get { return m_encrypted; }
            set { m_encrypted = value; }

        }

        public static bool ValidateMethodScope(ThreadMessageHeader tmh, MethodMapping mapping)
        {
            // test if appliable
            bool ok = false;

            // The branches are tried in order: a group this peer belongs to, then this peer as the
            // direct target, then a pure broadcast. Any other addressing leaves ok false.
            if (tmh.Group != Guid.Empty && Data.IsMemberGroupID(tmh.Group))
            {
                ok = mapping.m_method_scope == MethodScopeEnum.group
                     || mapping.m_method_scope == MethodScopeEnum.joined_groups
                     || mapping.m_method_scope == MethodScopeEnum.members;
            }
            else if (tmh.To != Guid.Empty && tmh.To == Data.PeerId)
            {
                // A direct message fits peer scope, working_peers scope when PeerMonitor reports
                // work with the sender, or group scope when it is a replay.
                ok = mapping.m_method_scope == MethodScopeEnum.peer
                      || (mapping.m_method_scope == MethodScopeEnum.working_peers && PeerMonitor.IAmWorkingWith(tmh.From))
                      || (tmh.IsReplay && mapping.m_method_scope == MethodScopeEnum.group);
            }
            else if (tmh.Group == Guid.Empty && tmh.To == Guid.Empty)
            {
                // Returns the comparison directly, skipping the trace output and the encryption
                // condition below.
                return mapping.m_method_scope == MethodScopeEnum.all;
            }

            if (!ok)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("\n[{0}] -> Invalid Method Scope", tmh.Id));
                System.Diagnostics.Trace.WriteLine(string.Format("pTo: {0}\ngTo: {1}\nreplay? {2}\nExpected scope: {3}\nData.IsMemberGroupID:{4}\nEncryption: {5} (required? {6})",
                    tmh.To, tmh.Group, tmh.IsReplay, mapping.m_method_scope, Data.IsMemberGroupID(tmh.Group), mapping.m_encrypted, tmh.Encrypt));
            }

            // Example: the scope matches, but the mapping is encrypted and the header's Encrypt is
            // false, so the result is false and nothing is traced.
            return ok && (!mapping.m_encrypted || tmh.Encrypt);
        }

        public List<Guid> GetObjectID(object[] args)
        {
            if (m_object_key == null)
                return new List<Guid>();

            string path = m_object_key;
            // Example: "argument[2].items" becomes "2].items", which splits into "2", "" and
            // "items".
            if (path.StartsWith("argument["))
                path = path.Substring(9);

            char[] sep = new char[]{ '[', ']', '.' };
            string[] parts = path.Split(sep);

            int i;
            // The first part must be an integer index below args.Length; otherwise an
            // InvalidOperationException is thrown.
            if (parts.Length == 0 || !int.TryParse(parts[0], out i) || i >= args.Length)
                throw new System.InvalidOperationException("invalid_path " + path);

            object res = args[i];
            for (i=1; i< parts.Length; i++)
            {
                // A null value reached while path parts remain throws, even if only empty parts
                // are left.
                if (res == null)
                    throw new System.InvalidOperationException("invalid_result");

                if (string.IsNullOrEmpty(parts[i]))
                    continue;

                Type t = res.GetType();
                // Each non-empty part names an instance field, public or not, which is read from
                // the current value.
                FieldInfo fi = t.GetField(parts[i], BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                res = fi.GetValue(res);
            }

            List<Guid> ids = new List<Guid>();
            try
            {
                // A Guid yields one entry, an IList<Guid> yields each element, and an IDictionary
                // yields its keys. Any other value, including null, yields an empty list.
                if (res is Guid)
                {
                    ids.Add((Guid)res);
                }
                else if (res is IList<Guid>)
                {
                    foreach (Guid v in (IList)res)
                    {
                        ids.Add(v);
                    }
                }
                else if (res is IDictionary)
                {
                    foreach (Guid v in ((IDictionary)res).Keys)
                    {
                        ids.Add(v);
                    }
                }
            }
            catch
            {
                // Any failure while copying, such as a dictionary key that is not a Guid, is
                // rethrown as an InvalidCastException.
                throw new System.InvalidCastException("invalid_res_type");
            }
            return ids;
        }
    }
}
