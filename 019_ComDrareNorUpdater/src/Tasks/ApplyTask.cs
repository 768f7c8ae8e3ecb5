/*
 * Applies one directory level of an extracted update onto the installed files, and can undo it.
 * Within TmpDir combined with relativePath, each '*.new' file replaces its counterpart under
 * BaseDir, after the existing file has been moved to CurrentSaveDir at the same relative path.
 * Each subdirectory is handled by a child ApplyTask whose LogWrite and NextStep events are passed
 * on by this task. processedFilepath records which steps were done for each target file. Rollback
 * undoes the children and then replays those records. Dispose removes the save directory only
 * after a rollback, and only if this task created it.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

using Com.DrareNor.Updater.Utils;
using Com.DrareNor.Updater.Model;
using Com.EltaNex.Common.Localization;

namespace Com.DrareNor.Updater.Tasks
{
    class ApplyTask : ATask
    {
        #region Instance attribute(s)
        /// <summary>
        /// Path of this level relative to both TmpDir and BaseDir; it is empty for the root task.
        /// </summary>
        readonly string relativePath;
        /// <summary>
        /// Child tasks for subdirectories, in the order they were performed; Rollback and Dispose
        /// walk this list backwards.
        /// </summary>
        readonly List<ATask> childTasks = new List<ATask>();
        /// <summary>
        /// Keyed by target path under BaseDir. Dictionary.Add throws on a key already present, so
        /// ApplyChanges runs once per instance.
        /// </summary>
        readonly Dictionary<string, ApplyProcesFlags> processedFilepath = new Dictionary<string, ApplyProcesFlags>();
        /// <summary>
        /// True only when this task created the save subdirectory, so Dispose never deletes a
        /// directory that existed before.
        /// </summary>
        bool saveDirCreated = false;
        bool rolledback = false;
        #endregion

        #region Instance constructor(s)
        public ApplyTask(UpdateInfo ui)
            : this(ui, null)
        { }
        public ApplyTask(UpdateInfo ui, string relPath)
            : base(ui)
        {
            // A null path becomes empty, so Path.Combine returns the root directories unchanged.
            relativePath = relPath ?? String.Empty;
        }
        #endregion
		
		#region ATask Members

        public override void Perform()
        {
            ApplyChanges();
        }
        public override void Rollback()
        {
            // Children are undone first, newest first, so deeper levels are restored before this
            // level's own files.
            for (int aTaskIndex = childTasks.Count-1; aTaskIndex >=0 ; aTaskIndex--)
                childTasks[aTaskIndex].Rollback();
            RollbackChanges();
        }
        
		#endregion

        #region Private helper(s)
        void ApplyChanges()
        {
            string sourceDir = uInfos.TmpDir;
            string dir = Path.Combine(sourceDir, relativePath);
            // When the temp directory for this level is missing, or holds neither '*.new' files
            // nor subdirectories, the method returns before creating any save directory.
            if (!Directory.Exists(dir))
                return;

            string[] files = Directory.GetFiles(dir, "*.new");
            string[] dirs = Directory.GetDirectories(dir);
            if ((files == null || files.Length <= 0) && (dirs == null || dirs.Length <= 0))
                return;

            int fIndex = 0;
            string oldFilepath;
            string oldVersion, updateVersion;

            // Test if update version is too old
            while ((files != null) && (fIndex < files.Length))
            {
                // Strips the 4-character '.new' suffix and maps the temp root to the install root.
                // For example, TmpDir 'C:\tmp', file 'C:\tmp\bin\a.dll.new' and BaseDir 'C:\app'
                // give 'C:\app\bin\a.dll'. Replace changes every occurrence of the TmpDir text,
                // not only the leading one.
                oldFilepath = files[fIndex].Substring(0, files[fIndex].Length - 4).Replace(sourceDir, this.uInfos.BaseDir);
                if (!File.Exists(oldFilepath))
                {
                    Console.Out.WriteLine("{0} not exists !!!", oldFilepath);
                }
                else
                {
                    Console.Out.WriteLine("{0} exists and need to be updated", oldFilepath);
                    oldVersion = VersionHelper.GetVersion(oldFilepath);
                    updateVersion = VersionHelper.GetVersion(files[fIndex]);
                    if (VersionHelper.CompareVersion(updateVersion, oldVersion) < 0
                        && uInfos.CurrentConfiguration == uInfos.ServerConfiguration)
                    {
                        Trace.WriteLine(string.Format("{0} update is too old (update: {1} | existing: {2})", oldFilepath, updateVersion, oldVersion));
                    }
                }

                fIndex++;
            }

            // The save directory mirrors relativePath, so rollback finds a backup at
            // CurrentSaveDir\relativePath\name.
            if (!Directory.Exists(Path.Combine(uInfos.CurrentSaveDir, relativePath)))
            {
                Directory.CreateDirectory(Path.Combine(uInfos.CurrentSaveDir, relativePath));
                saveDirCreated = true;
            }

            for (fIndex = 0; (files != null) && (fIndex < files.Length); fIndex++)
            {
                oldFilepath = files[fIndex].Substring(0, files[fIndex].Length - 4).Replace(sourceDir, this.uInfos.BaseDir);
                // The entry is recorded before any move and its flags are OR-ed in as each step
                // succeeds. If a later step throws, the entry still shows what was done, for
                // example Backuped without Updated.
                this.processedFilepath.Add(oldFilepath, ApplyProcesFlags.None);
                if (File.Exists(oldFilepath))
                {
                    OnLogWrite("\t> " + LocalizedString.Get("file") + " " + relativePath + "\\" + Path.GetFileName(oldFilepath));
                    // The existing file is moved, not copied, into the save directory; SafeMove
                    // appends the file name because the destination is a directory.
                    SafeMove(oldFilepath, Path.Combine(uInfos.CurrentSaveDir, relativePath));
                    this.processedFilepath[oldFilepath] |= ApplyProcesFlags.Backuped;
                }
                else
                {
                    OnLogWrite("\t+ " + LocalizedString.Get("file") + " " + relativePath + "\\" + Path.GetFileName(oldFilepath));
                    // For a new file, its target directory is created first. An empty marker
                    // 'Add_<name>.txt' is then written at the root of CurrentSaveDir, not under
                    // relativePath.
                    Directory.CreateDirectory(Path.GetDirectoryName(oldFilepath));
                    FileStream stream = File.Create(Path.Combine(uInfos.CurrentSaveDir, "Add_" + Path.GetFileName(oldFilepath) + ".txt"));
                    stream.Close();
                    this.processedFilepath[oldFilepath] |= ApplyProcesFlags.Created;
                }
                // The '.new' file itself is moved onto the target path, so it no longer exists in
                // TmpDir.
                SafeMove(files[fIndex], oldFilepath);
                this.processedFilepath[oldFilepath] |= ApplyProcesFlags.Updated;
            }

            if (dirs != null)
                foreach (string aDir in dirs)
                {
                    // Each subdirectory becomes a child at relativePath\name and is performed at
                    // once, so the whole tree is applied depth-first within this call. The
                    // handlers are attached before Perform so that the child's first events reach
                    // this task.
                    ApplyTask at = new ApplyTask(uInfos, Path.Combine(relativePath, Path.GetFileName(aDir)));
                    childTasks.Add(at);
                    at.NextStep += new EventHandler(at_NextStep);
                    at.LogWrite += new EventHandler<TextEventArgs>(at_LogWrite);
                    at.Perform();
                }
        }
        /// <summary>
        /// Created files are deleted; files that were backed up get their saved
        /// copy moved back. A failure on one file is traced and the remaining files are still
        /// processed.
        /// </summary>
        void RollbackChanges()
        {
            foreach (KeyValuePair<string, ApplyProcesFlags> fileInfos in processedFilepath)
            {
                string oriFile = fileInfos.Key;

                // A target carries either Created or Backuped, never both, because the two flags
                // are set in the two branches of one if.
                if ((fileInfos.Value & ApplyProcesFlags.Created) == ApplyProcesFlags.Created)
                {
                    try
                    {
                        OnLogWrite("\t- " + LocalizedString.Get("file") + " " + relativePath + "\\" + Path.GetFileName(oriFile));
                        File.Delete(oriFile);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("!> Fail to rollback [" + oriFile + "] creation: " + e);
                    }
                }
                else if ((fileInfos.Value & ApplyProcesFlags.Backuped) == ApplyProcesFlags.Backuped)
                {
                    OnLogWrite("\t< " + LocalizedString.Get("file") + " " + relativePath + "\\" + Path.GetFileName(oriFile));
                    try
                    {
                        File.Delete(oriFile);
                        // The backup is taken from CurrentSaveDir\relativePath\name, where
                        // ApplyChanges put it. File.Delete does not throw for an absent file, so a
                        // file that was backed up but never replaced is still restored.
                        SafeMove(Path.Combine(Path.Combine(uInfos.CurrentSaveDir, relativePath), Path.GetFileName(oriFile)), oriFile);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("!> Fail to rollback [" + oriFile + "] update: " + e);
                    }
                }
            }
            // Lets Dispose delete the save directory from now on.
            rolledback = true;
        }
		#endregion

        #region IDisposable Members
        override public void Dispose()
        {
            // Backups are kept unless a rollback happened, and a save directory that existed
            // before Perform is left alone. Children are disposed only when both conditions hold.
            if (!rolledback || !saveDirCreated)
                return;

            for (int aTaskIndex = childTasks.Count-1; aTaskIndex >=0 ; aTaskIndex--)
                childTasks[aTaskIndex].Dispose();
            string saveDir = Path.Combine(uInfos.CurrentSaveDir, relativePath);
            try
            {
                if (Directory.Exists(saveDir))
                    Directory.Delete(saveDir, true);
            }
            catch { }
        }
        #endregion
        #region Event(s) handler(s)
        /// <summary>
        /// Child text already ends with its own line break, so it is passed on with newLine false
        /// to avoid doubling it.
        /// </summary>
        void at_LogWrite(object sender, TextEventArgs e)
        {
            OnLogWrite(e.Text, false);
        }
        void at_NextStep(object sender, EventArgs e)
        {
            this.GoNextStep();
        }
        #endregion
        /// <summary>
        /// Move a file (eventually with retry)
        /// </summary>
        /// <param name="sourceFileName">Source file</param>
        /// <param name="destFileName">Destination</param>
        static void SafeMove(string sourceFileName, string destFileName)
        {
            // The default of 4 retries allows up to 5 attempts, with a one-second wait between
            // each.
            SafeMove(sourceFileName, destFileName, 4);
        }
        /// <summary>
        /// Move a file (eventually with retry)
        /// </summary>
        /// <param name="sourceFileName">Source file</param>
        /// <param name="destFileName">Destination</param>
        /// <param name="retry">Number of retry</param>
        static void SafeMove(string sourceFileName, string destFileName, int retry)
        {
            try
            {
                // When the destination is an existing directory, the file keeps its name inside
                // it. Retries pass the already-combined path.
                if (Directory.Exists(destFileName))
                    destFileName = Path.Combine(destFileName, Path.GetFileName(sourceFileName));

                File.Move(sourceFileName, destFileName);
            }
            catch (IOException) // Fail to move the destination file --> try one more time in 1 second
            {
                // Only IOException is retried; other exceptions, such as
                // UnauthorizedAccessException, propagate at once. Once the count reaches zero, the
                // exception is rethrown with its stack intact.
                if (retry <= 0)
                    throw;
                
                // Wait
                System.Threading.Thread.Sleep(1000);

                //retry
                SafeMove(sourceFileName, destFileName, --retry);
            }
        }
    }
}
