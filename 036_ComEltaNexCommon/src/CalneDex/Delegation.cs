/*
 * Holds one delegation record (an id, a group id, a peer id, a begin and end date and a comment)
 * behind read-write IDelegation properties, plus a deletion date that decides IsDeleted.
 */
using System;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.TimeService;

namespace Com.EltaNex.Common.CalneDex {
    [Serializable]
    public class Delegation :IDelegation {
        /// <summary>
        /// Sets the deletion date to TimeManager.MinInvalid, so a new object reports IsDeleted as
        /// false.
        /// </summary>
        public Delegation() {
            m_date_delete = TimeManager.MinInvalid;
        }
        public Delegation(System.Guid id,System.Guid gid,System.Guid pid,DateTime b,DateTime e,String comment) {
          // Begin, end and comment go through the Assert checks before any field is assigned.
          Assert.Date(b, "b");
          Assert.Date(e, "e");
          Assert.String(comment,"comment");
          m_id = id;
          m_group_id = gid;
          m_peer_id = pid;
          m_begin = b;
          m_end = e;
          m_comment = comment;
          m_date_delete = TimeManager.MinInvalid;
        }
    #region interface member
        public System.Guid Id {
          get { return m_id; }
          set { m_id = value; }
        }
        public System.Guid GroupId{
          get { return m_group_id; }
          set { m_group_id = value; }
        }
        public System.Guid PeerId{
          get {return m_peer_id; }
          set { m_peer_id = value; }
        }
        public DateTime Begin{
          get { return m_begin; }
          set { m_begin = value; }
        }
        public DateTime  End {
          get { return m_end; }
          set { m_end = value; }
        }
        public string Comment{
          get { return m_comment; }
          set { m_comment = value; }
        }
        /// <summary>
        /// A record counts as deleted when its deletion date holds any value other than the
        /// MinInvalid marker that both constructors set.
        /// </summary>
        public bool IsDeleted {
          get { return m_date_delete != TimeManager.MinInvalid;}
        }
    #endregion interface member
        System.Guid     m_id;
        Guid            m_group_id;
        Guid            m_peer_id;
        DateTime        m_begin;
        DateTime        m_end;
        string          m_comment;

        DateTime        m_date_delete;
    }
}
