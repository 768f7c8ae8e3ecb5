/*
 * Declares IPeer profile handling (creating, saving to a file, restoring from paths) and the
 * display of instant messages.
 */
#pragma warning disable 1591
using System;
using Com.EltaNex.Common.PeerService;

namespace SEInterfaces.UILogic {
    public interface IUserLogic {
        void SaveProfile(IPeer p, String fileName);
        IPeer CreateAndSaveProfile(string name, string descr, string dataPath);
        IPeer RestoreProfile(string dataPath, string profilePath);

        void SaveProfile();
        void ShowMessage(IInstantMessage msg, IntPtr ownerHandle);
    }
}
