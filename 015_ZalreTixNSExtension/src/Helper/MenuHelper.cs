/*
 * Builds and runs the shell context menus for the extension's nodes. History and checkout nodes
 * get a single delete item; other nodes are converted to their underlying objects, the first
 * object supplies the menus, and entries named in an embedded exclusion file are skipped. In
 * 32-bit processes items are owner-drawn, with the text and an image key packed into one caption
 * separated by '@', which OnMeasureMenuItem and OnDrawMenuItem split again; in 64-bit processes a
 * plain localized caption is used. ExecuteMenuItem maps the chosen verb back to a PMMenuVerb for
 * the objects, while delete requests go through the history and checkout helpers.
 */
using System;
using System.Collections.Generic;
using GalleNia.EZNamespaceExtensions;
using ZalreTix.Client.PM;
using ZalreTix.NSExtension.Nodes;
using ZalreTix.NSExtension.Helper.Cache;
using System.Dynamic;
using System.Windows.Forms;
using Com.EltaNex.UI;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Reflection;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.NSExtension.Helper
{
    public static class MenuHelper
    {
        /// <summary>
        /// Loaded once from the embedded resource on first use through DocOfExcluded.
        /// </summary>
        private static XmlDocument docOfExcluded;

        //~ Methods ..............................................................................

        public static void GetContextualMenus(GetMenuitemsEventArgs e)
        {

            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return;
                }
                // Only the first selected item is checked, so a selection led by a history or
                // checkout node gets only the delete item.
                if (e.Children[0] is ExHistoryNode || e.Children[0] is ExCheckOuts )
                {
                    e.Menu.AddItem(LocalizedString.Get("Menu.Del.File"), PMMenuVerb.DelCheckOut.ToString(), string.Empty);
                }
                else
                {
                    List<IPMObject> pmObjects = Convert(e.Children);

                    if (pmObjects.Count > 0)
                    {
                        // The first object supplies the menus for the whole selection and receives
                        // the full list.
                        IList<PMMenu> pmMenus = pmObjects[0].GetContextMenus(pmObjects);
                        PopulateMenu(pmMenus, e.Menu);
                    }

                }
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
        }

        /// <summary>
        /// Menus come from pmObject alone, as the only selected object, unless e.Children holds
        /// exactly one history or checkout node.
        /// </summary>
        public static void GetBackGroundMenus(IPMObject pmObject, GetMenuitemsEventArgs e)
        {
            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return;
                }
                if (e.Children.Length == 1 && (e.Children[0] is ExHistoryNode || e.Children[0] is ExCheckOuts ))
                {
                    e.Menu.AddItem(LocalizedString.Get("Menu.Del.File"), PMMenuVerb.DelCheckOut.ToString(), string.Empty);

                }
                else
                {
                    IList<PMMenu> pmMenus = pmObject.GetContextMenus(new IPMObject[] {pmObject});
                    PopulateMenu(pmMenus, e.Menu);
                }

            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
        }

        /// <summary>
        /// Keeps only items implementing IExNode, in order, and skips the rest; a null sequence
        /// yields an empty list.
        /// </summary>
        public static List<IPMObject> Convert(IEnumerable<NSEItem> items)
        {
            List<IPMObject> pmObjects = new List<IPMObject>();

            if (items != null)
            {
                foreach (NSEItem item in items)
                {
                    if (item is IExNode)
                        pmObjects.Add(((IExNode)item).PMObject);
                }
            }
            return pmObjects;
        }

        /// <summary>
        /// Removes the node from its parent's map when the parent manages checkouts, then deletes
        /// the node itself; a null node is ignored.
        /// </summary>
        public static void DeleteCheckOuts(ExCheckOuts checkOuts)
        {
            if (checkOuts == null)
                return;
            ICheckOutManageable h = checkOuts.ParentFolder as ICheckOutManageable;
            if (h != null)
                h.RemoveCheckOuts(checkOuts.Id);
            checkOuts.Delete();
        }

        /// <summary>
        /// Same order as DeleteCheckOuts: forget the node in the parent's helper first, then delete
        /// it.
        /// </summary>
        public static void DeleteHistory(ExHistoryNode historyNode)
        {
           
            IHistoryManageable h = historyNode.ParentFolder as IHistoryManageable;
            if (h != null)
                h.RemoveHistory(historyNode.Id);
            historyNode.Delete();

        }

        /// <summary>
        /// A multi-item delete is handled first; then a single history or checkout node is deleted
        /// whatever the verb; only otherwise is the verb run against the selection's objects.
        /// </summary>
        public static void ExecuteMenuItem(ExecuteMenuitemsEventArgs e, IPMObject source)
        {

            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return;
                }
                // The delete item offered for a selection starting with a history or checkout
                // node deletes each of those nodes.
                if (e.Children.Length > 1 && e.MenuItem.Verb == PMMenuVerb.DelCheckOut.ToString() && (e.Children[0] is ExHistoryNode || e.Children[0] is ExCheckOuts))
                {
                    foreach (NSEItem child in e.Children)
                    {
                        if (child is ExHistoryNode)
                            DeleteHistory((ExHistoryNode)child);
                        else if (child is ExCheckOuts)
                            DeleteCheckOuts((ExCheckOuts)child);
                    }
                    return;
                }
                if (e.Children.Length == 1 && e.Children[0] is ExHistoryNode)
                {
                    DeleteHistory((ExHistoryNode)e.Children[0]);
                    return;
                }
                else if (e.Children.Length == 1 && e.Children[0] is ExCheckOuts)
                {
                    DeleteCheckOuts((ExCheckOuts)e.Children[0]);
                    return;
                }
                else
                {

                    // The first converted object runs the verb for the whole list; with nothing
                    // convertible, source runs it on itself alone. Example: two selected documents
                    // run the verb on the first with both in the list.
                    IPMObject pmObject = source;
                    List<IPMObject> pmObjects = Convert(e.Children);

                    if (pmObjects.Count > 0)
                        pmObject = pmObjects[0];
                    else if (source != null)
                        pmObjects.Add(source);

                    if (pmObjects.Count > 0)
                    {

                        string verb = e.MenuItem.Verb;

                        // Verbs that are not names of PMMenuVerb are ignored. IsDefined is
                        // case-sensitive, so the ignoreCase flag passed to Parse never changes the
                        // outcome.
                        if (Enum.IsDefined(typeof(PMMenuVerb), verb))
                        {
                            PMMenuVerb pmVerb = (PMMenuVerb)Enum.Parse(typeof(PMMenuVerb), verb, true);
                            pmObject.ExecuteVerb(pmVerb, pmObjects, e.HWnd);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors here are logged and also shown to the user, while the menu-building
                // methods only log them.
                NLogger.Log(ex);
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }    

        /// <summary>
        /// A null or empty collection adds nothing to the shell menu.
        /// </summary>
        private static void PopulateMenu(ICollection<PMMenu> menus, ShellMenu shellMenu)
        {
            if (menus != null && menus.Count > 0)
            {
                ShellMenuItem oMenu;
                foreach (var item in menus)
                {
                    if (IsExcluded(item.Name))
                    {
                        continue;
                    }
                    else if (!IsWindows64)
                    {
                        oMenu = shellMenu.AddItem(item.Text + "@" + item.ImageKey, item.Verb.ToString(), string.Empty);
                        oMenu.Enabled = item.Enabled;
                        oMenu.OwnerDraw = true;
                    }
                    else
                    {
                        oMenu = shellMenu.AddItem(LocalizedString.Get (item.Text), item.Verb.ToString(), string.Empty);
                        oMenu.Enabled = item.Enabled;
                    }
                }
            }           
        }

        /// <summary>
        /// True when IntPtr.Size is 8, that is in a 64-bit process; computed once and then cached.
        /// </summary>
        static bool ? isWindows64=null;
        static bool IsWindows64
        {
            get
            {
                if (isWindows64 == null)
                {
                    lock (typeof(MenuHelper))
                    {
                        if (isWindows64 == null)
                            isWindows64 = IntPtr.Size == 8;
                    }
                }
                return isWindows64.Value;
            }
        }

        /// <summary>
        /// Width is the localized text before the first '@', measured in the system menu font;
        /// height is the system menu height.
        /// </summary>
        public static void OnMeasureMenuItem(NSEMeasureItemEventArgs e)
        {

            e.ItemHeight = SystemInformation.MenuHeight;

            string [] images = e.MenuItem.Caption.Split(new char[] { '@' });

            string caption = LocalizedString.Get(images[0]);

            SizeF size = e.Graphics.MeasureString(caption, SystemInformation.MenuFont);

            e.ItemWidth = (int)size.Width;

        }

        public static void OnDrawMenuItem(NSEDrawItemEventArgs e)
        {
            string imageFile = string.Empty;            
            string caption;
            // A caption without '@' is localized whole and drawn without an image.
            string[] images = e.MenuItem.Caption.Split(new char[] { '@' });

            if (images.Length > 1)
            {
                caption = LocalizedString.Get(images[0]);
                imageFile = images[1];
            }
            else
            {
                caption = LocalizedString.Get(e.MenuItem.Caption);
            }
            

            SizeF size = e.Graphics.MeasureString(caption, e.Font); 


            // The whole item rectangle is repainted in the highlight or normal menu color before
            // the image and text go on top.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                e.Graphics.FillRectangle(new SolidBrush(SystemColors.MenuHighlight), e.Bounds);
            else
                e.Graphics.FillRectangle(new SolidBrush(SystemColors.Menu), e.Bounds);

            //draw icons

            if (!string.IsNullOrEmpty(imageFile))
            {
                Bitmap image;

                // An image key that cannot be resolved is skipped and the text is still drawn. The
                // image is centered vertically: bounds height 20 and image height 16 place it 2
                // pixels below the top.
                if (ImageHelper.TryGetBitmap(imageFile, out image))                
                    e.Graphics.DrawImage(image, e.Bounds.X, e.Bounds.Y + (e.Bounds.Height - image.Height) / 2);                
            }                 

            //draw string

            e.Graphics.TranslateTransform(16, 0);
            // The transform just before shifts the text 16 pixels right, leaving room for the
            // image; disabled items are drawn in gray, and the text is centered vertically like
            // the image.
            e.Graphics.DrawString(caption, e.Font, new SolidBrush(e.MenuItem.Enabled ? e.ForeColor : Color.Gray), e.Bounds.X, e.Bounds.Y + (e.Bounds.Height - size.Height) / 2);

        }

        /// <summary>
        /// Lazily loads excludedMenus.xml from the assembly's embedded resources into an
        /// XmlDocument.
        /// </summary>
        private static XmlDocument DocOfExcluded
        {
            get 
            {
                if (docOfExcluded == null)
                {
                    lock (typeof(MenuHelper))
                    {
                        using (Stream inputStream = AssemblyHelper.GetEmbeddedStreamByName(Assembly.GetExecutingAssembly(), "excludedMenus.xml"))
                        {
                            docOfExcluded = new XmlDocument();
                            docOfExcluded.Load(inputStream);
                        }
                    }
                }
                return docOfExcluded;
            }
        }

        /// <summary>
        /// A name is excluded when an /items/item element has a name attribute equal to it, or when
        /// the query returns null; null or empty names are never excluded.
        /// </summary>
        public static bool IsExcluded(string menuName)
        {
            if (string.IsNullOrEmpty(menuName))
                return false;

            XmlDocument x = DocOfExcluded;
            XmlNodeList list = x.SelectNodes(string.Format("/items/item[@name='{0}']", menuName));
            return (list == null || list.Count > 0);      
        }

        /// <summary>
        /// Opens each selected document or release and skips other objects. Returns true after the
        /// loop, false when the connection is closed or an error is logged and shown.
        /// </summary>
        public static bool OnOpen(ExecuteMenuitemsEventArgs e)
        {
            try
            {
                if (!ExplorerSrv.Instance.ConnectionOpened)
                {
                    return false;
                }

                List<IPMObject> pmObjects = Convert(e.Children);

                foreach (IPMObject item in pmObjects)
                {
                    if (item is PMDocument)
                        DocumentOpener.Open((PMDocument)item);
                    else if (item is PMRelease)
                        DocumentOpener.Open((PMRelease)item);
                }

                return true;
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
                return false;
            }
        }

    }
}
