/*
 * Tracks Progress objects in one shared list, reached through a process-wide singleton, and keeps
 * a per-thread "current" progress in a ThreadSlot. Creating a progress adds it to the list,
 * subscribes to its ProgressChanged and raises ProgressAdded. A progress is removed, and
 * ProgressRemoved fires, when it reaches Completed, Failed or Cancelled, or when
 * FreeCurrentProgress is called. List changes happen under a lock on the list, and the events are
 * raised outside that lock with the Progress as sender.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Global;

namespace Com.DrareNor.Common.Global
{
    public class ProgressManager
    {
        public event EventHandler ProgressAdded;
        public event EventHandler ProgressRemoved;

        /// <summary>
        /// Every add, remove and contains check in this class locks on this list; the ProgressList
        /// getter returns this same instance.
        /// </summary>
        private readonly List<Progress> prgList = new List<Progress>();
        /// <summary>
        /// Name of the thread-local slot that holds the calling thread's current progress.
        /// </summary>
        private const string PROGRESS_SLOT_KEY = "PrgSlt";

        private void OnProgressAdded(Progress prg)
        {
            if (ProgressAdded != null && prg != null) 
                ProgressAdded(prg, EventArgs.Empty);
        }

        private void OnProgressRemoved(Progress prg)
        {
            if (ProgressRemoved != null && prg != null) 
                ProgressRemoved(prg, EventArgs.Empty);
        }

        private void prg_ProgressChanged(object sender, EventArgs e)
        {
            Progress prg = sender as Progress;
            if (prg == null) return;
            if (prg.State == ProgressState.Failed ||
                prg.State == ProgressState.Completed ||
                prg.State == ProgressState.Cancelled)
            {
                bool removed;
                lock (prgList) removed = prgList.Remove(prg);
                // The event fires only when Remove returned true, so a progress that is already
                // gone does not raise ProgressRemoved twice.
                if (removed) OnProgressRemoved(prg);
            }
        }

        private static readonly ProgressManager pm = new ProgressManager();

        public static ProgressManager Instance
        {
            get
            {
                return ProgressManager.pm;
            }
        }

        public IList<Progress> ProgressList
        {
            get
            {
                return prgList;
            }
        }

        public Progress FindOrCreateProgress()
        {
            return FindOrCreateProgress(false);
        }

        /// <summary>
        /// Returns the thread's current progress if there is one. Otherwise it creates one,
        /// registers it and stores it in this thread's slot, so later calls on the same thread get
        /// it back.
        /// </summary>
        public Progress FindOrCreateProgress(bool canBeCancelled)
        {
            Progress prg = CurrentProgress;
            if (prg == null)
            {
                prg = new Progress();
                prg.CanBeCancelled = true;
                lock (prgList) prgList.Add(prg);
                prg.ProgressChanged += prg_ProgressChanged;
                ThreadSlot.SetData(PROGRESS_SLOT_KEY, prg);
                OnProgressAdded(prg);
            }
            return prg;
        }

        /// <summary>
        /// Unlike FindOrCreateProgress, this leaves the thread slot alone, so the new progress does
        /// not become the thread's current one.
        /// </summary>
        public Progress CreateProgress(bool canBeCancelled)
        {
            Progress prg = new Progress();
            prg.CanBeCancelled = true;
            lock (prgList) prgList.Add(prg);
            prg.ProgressChanged += prg_ProgressChanged;
            OnProgressAdded(prg);
            return prg;
        }

        public Progress CurrentProgress
        {
            get
            {
                object o = ThreadSlot.GetData(PROGRESS_SLOT_KEY);
                if (o != null && o is Progress) return o as Progress;
                else return null;
            }
            set
            {
                // Adds the value to the list if it is missing, but does not subscribe to
                // ProgressChanged or raise ProgressAdded.
                lock (prgList) if (!prgList.Contains(value)) prgList.Add(value);
                ThreadSlot.SetData(PROGRESS_SLOT_KEY, value);
            }
        }

        public void FreeCurrentProgress(Progress prg)
        {
            if (prg == null) return;
            bool removed;
            lock (prgList) removed = prgList.Remove(prg);
            if (removed) OnProgressRemoved(prg);
            // The slot is freed even when prg was not in the list.
            ThreadSlot.FreeData(PROGRESS_SLOT_KEY);
        }
    }
}
