/*
 * Defines the four rights and the bit position each one occupies in Permission.perm. Each concrete
 * class only returns a fixed Position and a display name. The shared static list keeps one
 * instance of each, in order Read, Write, Delete, ChangeRight, and setPerm uses it to validate
 * positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Com.EltaNex.Common.CalneDex.Permissions
{
    [Serializable]
    public abstract class Rights
    {
        /// <summary>
        /// Built once when the type is first used. List order matches positions 0 to 3.
        /// </summary>
        static readonly IList<Rights> _rights = new Rights[] { new ReadRight(), new WriteRight(), new SupprRight(), new ChangeRightRight() };
        public static IList<Rights> RightsList
        {
            get { return _rights; }
        }

        /// <summary>
        /// Bit index in Permission.perm. The right's mask is 1 &lt;&lt; Position.
        /// </summary>
        public abstract int Position { get; }
        public abstract String name { get; }


    }
    /// <summary>
    /// Position 3, so its mask in a permission value is 8.
    /// </summary>
    class ChangeRightRight : Rights
    {
        public override int Position
        {
            get { return 3;; }
        }

        public override String name
        {
            get { return "ChangeRight"; }
        }
    }

    /// <summary>
    /// Position 2, so its mask is 4. The display name is "Delete".
    /// </summary>
    class SupprRight : Rights
    {
        public override int Position
        {
            get { return 2; }
        }

        public override String name
        {
            get { return "Delete"; }
        }
    }



    /// <summary>
    /// Position 1, so its mask is 2.
    /// </summary>
    class WriteRight : Rights
    {
        public override int Position
        {
            get { return 1; ; }
        }

        public override String name
        {
            get { return "Write"; }
        }
    }

    /// <summary>
    /// Position 0, so its mask is 1.
    /// </summary>
    class ReadRight : Rights
    {
        public override int Position
        {
            get { return 0; ; }
        }

        public override String name
        {
            get { return "Read"; }
        }
    }
}
