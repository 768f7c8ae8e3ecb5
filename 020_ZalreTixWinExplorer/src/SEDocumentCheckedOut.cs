/*
 * A document listed among checked-out items. It reports a fixed DocumentCheckedOut type, always
 * offers only copy and file-system attributes, even while disconnected, and serializes a fixed
 * leading value in place of the type number.
 */
using GalleNia.EZNamespaceExtensions;
using SEInterfaces.Remotable;
using System;
namespace ZalreTixWinExplorer
{
    class SEDocumentCheckedOut : SEDocument
    {
        public SEDocumentCheckedOut(Guid id)
            : base(id)
        { }

        public override ItemType Type
        {
            get
            {
                return ItemType.DocumentCheckedOut;
            }
        }
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            if (remoteHelper.CanRemoteConnect)
            {
                // Nothing is written when disconnected.
                writer.Write(512);
                writer.Write(this.Id.ToString());
            }
        }

        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            return NSEItemAttributes.CanCopy | NSEItemAttributes.FileSystem;
        }
    }
}
