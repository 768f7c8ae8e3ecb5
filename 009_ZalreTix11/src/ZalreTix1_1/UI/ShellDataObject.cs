using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.UI.NextUI;
using System.Reflection;
using ZalreTix1_1.ServerForms;
using System.Diagnostics;

namespace ZalreTix1_1.UI
{
    /// <summary>
    /// Inherits from Microsoft DataObject to redefine some rendering
    /// </summary>
    public class ShellDataObject : DataObject
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ShellDataObject"/> is downloaded.
        /// </summary>
        /// <value><c>true</c> if downloaded; otherwise, <c>false</c>.</value>
        public bool Downloaded
        {
            get { return downloaded; }
            set { downloaded = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ShellDataObject"/> can drop into explorer.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can drop into explorer; otherwise, <c>false</c>.
        /// </value>
        public bool CanDropIntoExplorer
        {
            get { return canDropIntoExplorer; }
            set { canDropIntoExplorer = value; }
        }

        /// <summary>
        /// nbFileDrop holds the length of the last file list passed to SetData. Zero hides the
        /// FileDrop format.
        /// </summary>
        private bool InternalContainsFileDrop()
        {
            return nbFileDrop > 0;
        }

        /// <summary>
        /// Sets the data with a specified format.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="data"></param>
        public override void SetData(string format, object data)
        {
            // When a non-empty file list is replaced by an empty one, the entry is removed from
            // DataObject's private "innerData"/"data" hashtable, because DataObject has no public
            // remove. If either private field is missing, the empty array is stored instead. An
            // empty list with none before is dropped without being stored.
            if (format == DataFormats.FileDrop && data is string[])
            {
                int nbBefore = nbFileDrop;
                nbFileDrop = ((string[])data).Length;
                if (nbBefore > 0 && nbFileDrop == 0)
                {
                    FieldInfo info =
                        typeof(DataObject).GetField("innerData", BindingFlags.Instance | BindingFlags.NonPublic);

                    if (info != null)
                    {
                        object innerData = info.GetValue(this);
                        if (innerData != null)
                        {
                            info = innerData.GetType().GetField("data",
                                                                BindingFlags.Instance | BindingFlags.NonPublic);
                            if (info != null)
                            {
                                object value = info.GetValue(innerData);
                                if (value != null && value is Hashtable)
                                {
                                    ((Hashtable)value).Remove(format);
                                    return;
                                }
                            }
                        }

                    }
                }
                else if (nbFileDrop == 0)
                    return;
            }
            base.SetData(format, data);
        }

        /// <summary>
        /// Returns a list of all formats currently available in this data object.
        /// </summary>
        /// <param name="autoConvert"></param>
        /// <returns></returns>
        public override string[] GetFormats(bool autoConvert)
        {
            // Hides FileDrop while there are no files. For example, ["A", FileDrop, "B"] becomes
            // ["A", "B"].
            string[] formats = base.GetFormats(autoConvert);
            if (!InternalContainsFileDrop())
            {
                int iIndex = Array.IndexOf<string>(formats, DataFormats.FileDrop);
                if (iIndex >= 0)
                {
                    string[] copyFormats = new string[formats.Length - 1];
                    Array.Copy(formats, 0, copyFormats, 0, iIndex);
                    Array.Copy(formats, iIndex+1, copyFormats, iIndex, formats.Length - iIndex - 1);
                    return copyFormats;
                }
            }
            return formats;
        }

        /// <summary>
        /// Retrieves the data associated with the specified data format, using an automatic conversion parameter to determine whether to convert the data to the format.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="autoConvert"></param>
        /// <returns></returns>
        public override object GetData(string format, bool autoConvert)
        {
            if (DataFormats.FileDrop == format && !InternalContainsFileDrop())
                return null;
            return base.GetData(format, autoConvert);
        }

        /// <summary>
        /// Retrieves the data associated with the specified data format.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public override object GetData(string format)
        {

            if (DataFormats.FileDrop == format && !InternalContainsFileDrop())
                return null;

            // The file list is read before the files are written below. The same object is
            // returned whether or not the write succeeds.
            object result = base.GetData(format);

            // Writes files only once, only when allowed, and only after the shell has left its
            // drag loop (the drop), not while it probes the data during the drag.
            if (DataFormats.FileDrop == format && 
                !InDragLoop() &&
                !downloaded &&
                canDropIntoExplorer)
            {
                try
                {
                    // The dragged nodes are stored under the type's full name as the format key.
                    object data = base.GetData(typeof(List<UIItemNode>).FullName);
                    if (data is List<UIItemNode> nodes)
                    {
                        foreach (UIItemNode node in nodes)
                        {
                            if (node.Object is IDocument)
                            {
                                IDocument doc = (IDocument)node.Object;
                                // Documents are saved under their name, and releases under the
                                // file name of their full path, both in the temp folder.
                                string path = GetTempFilePath(doc.Name); //document's path
                                if (path == null)
                                    continue;
                                FileSystemManager.SaveLatestReleaseOnFS(doc, path, false);
                                //Sets the last updated date to the document's update date
                                FileHelper.SetSecureLastUpdateDate(path, doc.DateUpdate);
                            }
                            else if (node.Object is IRelease)
                            {
                                IRelease release = (IRelease)node.Object;
                                string path = GetTempFilePath(Path.GetFileName(release.FullPath)); //document's path
                                if (path == null)
                                    continue;
                                FileSystemManager.SaveReleaseOnFS(release, path, false);
                                //Sets the last updated date to the release's create date
                                FileHelper.SetSecureLastUpdateDate(path, release.DateCreate);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are traced rather than thrown, so the shell still receives the file
                    // list.
                    Trace.WriteLine("GetData: " + ex);
                }
                finally
                {
                    // Set even after a failure, so later calls do not try the write again.
                    downloaded = true;
                }
            }
            return result;
        }

        /// <summary>
        /// The shell sets "InShellDragLoop" to nonzero while the drag is still in progress.
        /// </summary>
        private bool InDragLoop()
        {
            object value = base.GetData("InShellDragLoop");
            if (value is int flag)
                return flag != 0;
            if (value is Stream stream)
            {
                byte[] buffer = new byte[4];
                if (stream.CanSeek)
                    stream.Position = 0;
                int read = stream.Read(buffer, 0, buffer.Length);
                if (stream.CanSeek)
                    stream.Position = 0;
                return read == buffer.Length && BitConverter.ToInt32(buffer, 0) != 0;
            }
            return false;
        }

        private static string GetTempFilePath(string fileName)
        {
            // Null tells the caller to skip this item.
            if (string.IsNullOrEmpty(fileName))
                return null;
            string tempFolder = Path.GetFullPath(Path.Combine(SESrv.SEFolderPath, "temp"));
            // The trailing separator stops a sibling folder such as "temp2" from matching the
            // "temp" prefix.
            string prefix = tempFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(tempFolder, fileName));
            // Names that resolve outside the temp folder, such as "..\a.txt" or a rooted path, are
            // rejected, as is a name that resolves to the folder itself.
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || path.Length == prefix.Length)
                return null;
            return path;
        }

        private bool canDropIntoExplorer = false;
        private bool downloaded = false;
        private int nbFileDrop = 0;
    }
}
