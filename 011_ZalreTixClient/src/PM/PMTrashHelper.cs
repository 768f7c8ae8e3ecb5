/*
 * Drives the trash view's context actions for one group. GetMenus builds the Undelete and Destroy
 * entries. ExecuteVerb turns a chosen verb into a task registered with TaskPlayer. Destroy and
 * Undelete run the same operations directly after a confirmation prompt. Errors from these direct
 * operations are reported through PromptFactory.ShowError rather than thrown. Undelete hands the
 * server call to a background delegate and closes its progress display from the completion
 * callback.
 */
namespace ZalreTix.Client.PM
{
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using ZalreTix.Client.PM.Task;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM.Task.Common;
using System.Windows.Forms;
using ZalreTix.Client.Commands;
using Com.DrareNor.Common.Global;

    public class PMTrashHelper
    {
        public static void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state, PMGroup pmGroup)
        {
            // Verbs on a group the user has not accepted are ignored entirely.
            if (!pmGroup.Accepted)
                return;

            switch (verb)
            {
                // Destroy and Delete share one path, so deleting from the trash always means
                // permanent destruction through the items task.
                case PMMenuVerb.Destroy:
                case PMMenuVerb.Delete:
                    TaskPlayer.Register(FileFolderDestroyingTask.CreateDestroyItemsTask(pmGroup.Group, nodes));
                    break;
                case PMMenuVerb.Undelete:
                    TaskPlayer.Register(UndeletingTask.Create(pmGroup.Group, nodes));
                    break;
                case PMMenuVerb.Refresh:
                    // Refresh repopulates only the first node, and an empty selection does
                    // nothing. Verbs not listed here fall through without effect.
                    if (nodes.Count > 0)
                        nodes[0].Update(PMObjectUpdateStyle.populate | PMObjectUpdateStyle.selectTreeNode);
                    break;
            }
        }
                
        public static List<PMMenu> GetMenus(IList<IPMObject> objects, IXGroup group)
        {
            var menus = new List<PMMenu>();

            // An unaccepted group yields an empty list, so no trash menu appears.
            if (!PMGroup.IsAccepted(group.Id))
                return menus;

            // Both menus are enabled only when every selected object is marked deleted. All
            // returns true for an empty selection, so both are enabled then too.
            bool enabled = objects.All(o => o.IsDeleted);

            // Undelete is offered only in the user's own space or to a moderator of the group,
            // while Destroy is added for everyone.
            if (group.GroupType == XGroupType.MySpace || PMZalreTix.Root.GroupService.AmModerator(group.GroupId))
            {
                PMMenu undeleteMenu = new PMMenu("trash_undelete", "Menu.Undelete", PMMenuVerb.Undelete) { Enabled = enabled };
                menus.Add(undeleteMenu);
            }

            PMMenu destroyMenu = new PMMenu("trash_destroy", "Menu.Destroy", PMMenuVerb.Destroy) { Enabled = enabled };
            menus.Add(destroyMenu);

            return menus;
        }

        public static void Destroy(IXGroup group, IList<IPMObject> nodes, object state)
        {
            try
            {
                string str = null;
                // The message text is built but only tested for null, so it only ensures the
                // prompt appears for one or more nodes. The prompt itself uses a fixed key.
                if (nodes.Count > 1)
                {
                    str = LocalizedString.Get("Message.Confirm.DestroyMultiple", nodes.Count);
                }
                else if (nodes.Count == 1)
                {
                    str = LocalizedString.Get("Message.Confirm.Destroy", nodes[0].Name);
                }

                if (str != null)
                {
                    // A result of 0 is treated as confirmation.
                    if (PMZalreTix.Root.PromptFactory.AskConfirm("se_confirm_suppr_msg", state) == 0)
                    {
                        List<Guid> folderIds = new List<Guid>();
                        Dictionary<Guid, string> dictionary = new Dictionary<Guid, string>();
                        foreach (IPMObject node in nodes)
                        {
                            // Folders and documents are tagged by type for the service. Any other
                            // node still goes into folderIds for archiving but is left out of the
                            // destroy call. A duplicate Id makes dictionary.Add throw, which the
                            // catch below reports.
                            if (node is PMTrashFolder)
                                dictionary.Add(node.Id, "Folder");
                            else if (node is PMTrashDocument)
                                dictionary.Add(node.Id, "Docume");

                            folderIds.Add(node.Id);
                        }

                        // Archive is called before Destroy on the same ids. If Archive throws,
                        // Destroy is skipped and the error is shown.
                        PMFolder.Archive(folderIds, true, true, state, string.Empty, string.Empty);
                        PMZalreTix.Root.FolderService.Destroy(group.Id, dictionary);
                    }
                }
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        public static void Undelete(IXGroup group, IList<IPMObject> nodes, object state)
        {
            try
            {
                if (PMZalreTix.Root.PromptFactory.AskConfirm("se_confirm_msg", state) == 0)
                {
                    // Only trash documents and folders are sent; other node types are dropped from
                    // the request.
                    List<Guid> selectedItems = nodes.Where(node => node is PMTrashDocument || node is PMTrashFolder).Select(node => node.Id).ToList();

                    XGroup grp;
                    Dictionary<Guid, ZalreTixPair<string, Guid>> lstFid = PMFolder.GetList(selectedItems, out grp);
                    // Nothing happens unless GetList found at least one item and also resolved the
                    // group that grp is taken from.
                    if (lstFid.Count > 0 && grp != null)
                    {
                        Progress progress = ProgressManager.Instance.FindOrCreateProgress();
                        progress.Min = -1;
                        progress.Max = 10;
                        progress.ProgressTitle = LocalizedString.Get("Title.UndeleteInProgress");
                        progress.Start(string.Empty);

                        // Runs on a thread-pool thread via BeginInvoke. It catches its own errors,
                        // so the callback still runs and completes the progress.
                        MethodInvoker mi = () =>
                        {
                            try
                            {
                                // Only the string half of each pair is sent; the Guid half is
                                // discarded.
                                Dictionary<Guid, string> lstUndeleted = lstFid.ToDictionary(pair => pair.Key, pair => pair.Value.First);
                                PMZalreTix.Root.FolderService.UndeleteList(grp.Id, lstUndeleted);
                            }
                            catch (Exception ex)
                            {
                                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
                            }
                        };
                        // The progress object is passed as AsyncState so EndUndeleteList can
                        // complete it.
                        mi.BeginInvoke(EndUndeleteList, progress);
                    }
                }
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        private static void EndUndeleteList(IAsyncResult ar)
        {
            // Anything other than a Progress in AsyncState is ignored.
            Progress p = ar.AsyncState as Progress;
            if (p != null)
                p.Complete(LocalizedString.Get("Button.OK"));
        }
    }
}
