/*
 * Wrapper over the runtime's named thread-local data slots: each name maps to one slot, and each
 * thread sees its own value in it. Every method rejects a name that StringUtilities.IsValid
 * refuses by throwing ArgumentNullException.
 */
using System;
using System.Threading;

namespace Com.EltaNex.Common.Global
{
    public sealed class ThreadSlot
    {
        public static void SetData(string n, object o)
        {
            if (!ToolBox.StringUtilities.IsValid(n)) throw new ArgumentNullException(n, Localization.LocalizedString.Get("invalid_object"));
            // Thread.GetNamedDataSlot looks the name up and allocates a slot when none exists yet.
            LocalDataStoreSlot lds = Thread.GetNamedDataSlot(n);
            if (lds == null)
            {
                lds = Thread.AllocateNamedDataSlot(n);
                if (lds == null) throw new OutOfMemoryException(Localization.LocalizedString.Get("can_create_object"));
            }
            Thread.SetData(lds, o);
        }

        public static object GetData(string n)
        {
            if (!ToolBox.StringUtilities.IsValid(n)) throw new ArgumentNullException(n, Localization.LocalizedString.Get("invalid_object"));
            LocalDataStoreSlot lds = Thread.GetNamedDataSlot(n);
            return Thread.GetData(lds);
        }

        public static object FreeData(string n)
        {
            if (!ToolBox.StringUtilities.IsValid(n)) throw new ArgumentNullException(n, Localization.LocalizedString.Get("invalid_object"));
            LocalDataStoreSlot lds = Thread.GetNamedDataSlot(n);
            object o = Thread.GetData(lds);
            // The slot is freed only when this thread holds a non-null value;
            // Thread.FreeNamedDataSlot drops the name-to-slot mapping for every thread in the
            // process.
            if (o != null) Thread.FreeNamedDataSlot(n);
            return o;
        }
    }
}
