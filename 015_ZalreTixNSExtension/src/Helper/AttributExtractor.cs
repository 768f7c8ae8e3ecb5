/*
 * Computes the shell attribute flags for one item. It starts from the base attributes and adds the
 * folder flags when the item is a folder. It then adds each of five capability flags only when
 * that flag was requested and the item supports the matching permission. It returns None when the
 * connection is closed, when the item is null, or when anything throws; a thrown exception is also
 * logged.
 */
using System;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.NSExtension.Helper.Cache;
using GalleNia.EZNamespaceExtensions;

namespace ZalreTix.NSExtension.Helper
{
	public static class AttributExtractor
	{
		public static NSEItemAttributes Get(NSEItemAttributes baseAttr, NSEItemAttributes requested, IPMObject pmObject)
		{
			try
			{
				if (ExplorerSrv.Instance.ConnectionOpened)
				{
					NSEItemAttributes attribut = baseAttr;
					// The null check comes after the copy of baseAttr, so a null item yields None
					// rather than the base attributes.
					if (pmObject == null) return NSEItemAttributes.None;
					if (pmObject.IsFolder)
						attribut |= NSEItemAttributes.IsFolder | NSEItemAttributes.HasSubFolders;
					// The requested mask only gates these five flags; base and folder flags are
					// returned even if not requested. For example, with requested = Drop|CanDelete
					// on an item that allows write but not delete, the result is baseAttr|Drop.
					if ((requested & NSEItemAttributes.Drop) == NSEItemAttributes.Drop && pmObject.SupportAttribute(SEItemAttribute.AllowWrite))
						attribut |= NSEItemAttributes.Drop;
					if ((requested & NSEItemAttributes.CopyTo) == NSEItemAttributes.CopyTo && pmObject.SupportAttribute(SEItemAttribute.AllowRead))
						attribut |= NSEItemAttributes.CopyTo;
					if ((requested & NSEItemAttributes.CanDelete) == NSEItemAttributes.CanDelete && pmObject.SupportAttribute(SEItemAttribute.AllowDelete))
						attribut |= NSEItemAttributes.CanDelete;
					if ((requested & NSEItemAttributes.CanRename) == NSEItemAttributes.CanRename && pmObject.SupportAttribute(SEItemAttribute.AllowRename))
						attribut |= NSEItemAttributes.CanRename;
					if ((requested & NSEItemAttributes.Virtual) == NSEItemAttributes.Virtual && pmObject.SupportAttribute(SEItemAttribute.AllowVirtualItem))
						attribut |= NSEItemAttributes.Virtual;
					return attribut;
				}
			}
			catch (Exception exc)
			{
				NLogger.Log(exc);
			}
			return NSEItemAttributes.None;
		}
	}
}
