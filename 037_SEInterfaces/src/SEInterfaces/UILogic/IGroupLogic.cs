/*
 * Declares group UI actions keyed by group Guid: checking a password, leaving, archiving,
 * deleting, showing the group form, showing an instant message and asking to join an IGroup. The
 * second Archive overload adds a Boolean yesNo.
 */
#pragma warning disable 1591
using System;
using System.Windows.Forms;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;

namespace SEInterfaces.UILogic {
	public interface IGroupLogic {
        bool PasswordCheck(Guid groupId, string password);
		void LeaveGroup(Guid gid,IntPtr ownerHanlde);
        void Archive(Guid groupId, IntPtr ownerHanlde);
        bool Delete(Guid groupId,IntPtr ownerHandle);

        void ShowGroupForm(Guid groupId, IntPtr ownerHanlde, bool showAsDialog);
        void ShowMessage(IInstantMessage msg, IntPtr ownerHandle);
        void Archive(Guid groupId, IntPtr ownerHanlde, Boolean yesNo);
        void AskForJoin(IGroup grp);
	}
}
