/*
 * Abstract shell item base that makes every node expose a Guid Id and an ItemType.
 */
using System;
using GalleNia.EZNamespaceExtensions;
using Microsoft.Win32;

namespace ZalreTixWinExplorer
{
    public abstract class SEItemNode : NSEItem, SEItemInterface
    {
        public abstract Guid Id
        {
            get;
        }

        public abstract ItemType Type
        {
            get;
        }
    }
}
