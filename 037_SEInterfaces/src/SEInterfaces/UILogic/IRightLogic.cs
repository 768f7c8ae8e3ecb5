/*
 * Declares operations on lists of element Guids: destroying, deleting, moving to a folder and
 * undeleting, plus emptying a bin for a group. DestroyList and EmptyBin also take a UISource.
 */
#pragma warning disable 1591
using System;
using System.Collections;
using System.Collections.Generic;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.FolderService;
using SEInterfaces.MsgBox.NewUI;

namespace SEInterfaces.UILogic{
    public interface IRightLogic{

        void DestroyList(Guid gid, System.Collections.Generic.Dictionary<Guid, string> lst,UISource uiSource);

        void DeleteList(IntPtr hwnd,IList<Guid> listOfElements);

        void MoveList(IList<Guid> listOfElements, Guid folderId);

        void UnDeleteList(IList<Guid> listOfElements);

        void EmptyBin(Guid gid, UISource uiSource);
    }
}
