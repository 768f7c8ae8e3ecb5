/*
 * Holds one serializable logger notification that cannot change after construction: a numeric id,
 * the message text, and sender and receiver Guids. The id also serves as a tick count, so DateTime
 * rebuilds a date from it. Summary cuts the text down to one line, and ToString returns that
 * summary.
 */
using System;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;

namespace Com.DrareNor.Logger
{
    /// <summary>
    /// A notification sent to user by the logger
    /// </summary>
    [Serializable]
    public class Notification
    {
        // our instance ID
        private readonly long id = Int64.MinValue;
        private readonly string text;
        private readonly Guid fromId;
        private readonly Guid toId;

        public Guid FromId
        {
            get { return fromId; }
        }

        public Guid ToId
        {
            get { return toId; }
        }

        public Notification(long _id, string _text, Guid _fromId, Guid _toId)
        {
            Assert.String(_text,"invalid_text");

            id = _id;
            text = _text;
            toId = _toId;
            fromId = _fromId;
        }

        /// <summary>
        /// Stores the date as its Ticks, so the DateTime property gives back the same instant.
        /// </summary>
        public Notification(DateTime _dt, string _text, Guid _fromId, Guid _toId)
        {
            Assert.String(_text, "invalid_text");

            id = _dt.Ticks;
            text = _text;
            toId = _toId;
            fromId = _fromId;
        }

        /* Accessors */
        public long Id
        { 
            get { return id; }
        }

        public DateTime DateTime
        {
            // new DateTime(id) throws ArgumentOutOfRangeException when id is outside the valid
            // tick range. A negative id passed to the long constructor is one such case.
            get { return new DateTime(id); }
        }

        public string Summary
        {
            get
            {
                char[] s1 = { '\n', '\r' };
                // Finds the first '\n' or '\r', whichever comes first. For example, "Disk
                // full\r\nretry later" finds index 9 and returns "Disk full  ...".
                int hashIndex = text.IndexOfAny(s1);

                string changeText = text;

                // Text with no line break is returned unchanged.
                if(hashIndex != -1)
                    changeText = text.Substring(0, hashIndex) + "  ...";

                return changeText;
            }
        }
        public override string ToString()
        {
            return Summary;
        }

        public string Text
        {
            get
            {
                return text;
            }
        }
    }
}
