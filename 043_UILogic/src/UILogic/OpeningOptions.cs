/*
 * Combinable flags: each value is a distinct bit, so ReadOnly | OpenWith equals 5.
 */
using System;
using Com.EltaNex.Common.VirtualSpaceService;

namespace UILogic
{
    [Flags]
    public enum OpeningOptions
    {
        Unknown = 0,
        ReadOnly = 1,
        ReadWrite = 2,
        OpenWith = 4,
        OpenLastComplete = 8,
        SendInBackup = 16
    }
}
