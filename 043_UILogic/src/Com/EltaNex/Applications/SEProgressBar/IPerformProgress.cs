/*
 * Callback contract reporting progress for one IFSObject with optional extra arguments.
 */
using System;
using Com.EltaNex.Common.CalneDex;

namespace Com.EltaNex.Applications.SEProgressBar
{
    public interface IPerformProgress
    {
        void Progress(IFSObject obj, params object[] args);
    }
}
