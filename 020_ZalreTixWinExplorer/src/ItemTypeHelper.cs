/*
 * Checks whether every shell item in an array has a type that lies inside a given ItemType flag
 * mask.
 */
using System;
using GalleNia.EZNamespaceExtensions;

namespace ZalreTixWinExplorer
{
    public class ItemTypeHelper
    {
        public static bool CheckItemType(NSEItem[] items, ItemType itemType)
        {
            
            bool itemsTypeIsOk = true;
            

            if (items == null || items.Length == 0)
                return false;

            // A null or empty array has already returned false above.
            foreach (NSEItem item in items)
            {
                if (item is SEItemInterface)
                {
                    // An item passes when its Type has no bits outside the mask. A Folder tested
                    // against Document|DocumentCheckedOut fails and stops the loop. Items that do
                    // not implement SEItemInterface are skipped.
                    if ((((SEItemInterface)item).Type & itemType) != ((SEItemInterface)item).Type)
                    {
                        itemsTypeIsOk = false;
                        break;
                    }
                }
            }

            return itemsTypeIsOk;
        }
    }
}
