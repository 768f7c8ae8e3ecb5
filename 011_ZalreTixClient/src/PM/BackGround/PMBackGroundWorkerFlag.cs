/*
 * Keeps a static, locked registry of background workers and gives each one its own progress
 * display. OnRegister adds a worker once, creates a Progress, stores it in the worker's PROGRESS
 * context entry and subscribes to the worker's events. The user's cancel, pause and continue on
 * that progress are mapped back to the worker by searching the registry. Worker events drive the
 * progress: collected data sets its range, and each handled item advances it and may ask whether
 * to go on after an error. AfterHandleItems unregisters the worker and completes the progress.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Global;
using Com.DrareNor.Common.Global;

namespace ZalreTix.Client.PM.BackGround
{
    internal class PMBackGroundWorkerFlag
    {
        private static readonly List<PMBackGroundWorker> m_lists = new List<PMBackGroundWorker>();

        internal static void OnRegister(PMBackGroundWorker worker)
        {
            if (worker != null)
            {
                lock (m_lists)
                {
                    // A worker already in the list is ignored, so registering it twice creates no
                    // second progress and no duplicate handlers.
                    if (!m_lists.Contains(worker))
                    {
                        m_lists.Add(worker);

                        var prg = ProgressManager.Instance.CreateProgress(true);

                        prg.ProgressTitle = worker.Title;
                        // Min stays at -1 until DataCollected sets the range 0 to the item count;
                        // if no items arrive, it is left at -1.
                        prg.Min = -1;
                        prg.ProgressCancel += prg_ProgressCancel;
                        prg.ProgressPaused += prg_ProgressPaused;
                        prg.ProgressContinue += prg_ProgressContinue;
                        prg.Start(worker.CollectTitle);

                        // GetWorker relies on this entry to match a progress back to its worker.
                        worker.Context["PROGRESS"] = prg;
                        worker.Abort += worker_Abort;
                        worker.AfterHandleItems += worker_AfterHandleItems;
                        worker.BeforeHandleItems += worker_BeforeHandleItems;
                        worker.DataCollected += worker_DataCollected;
                        worker.HandleItemComplete += worker_HandleItemComplete;
                        worker.PrepareError += worker_PrepareError;
                    }
                }
            }
        }

        internal static void OnUnRegister(PMBackGroundWorker sender)
        {
            UnRegister(sender);
        }

        private static Progress GetAssociatedProgress(PMBackGroundWorker worker)
        {
            Progress prg = null;
            if (worker != null)
                prg = worker.Context["PROGRESS"] as Progress;

            return prg;
        }

        private static void SetComplete(PMBackGroundWorker worker, string text)
        {
            if (worker != null)
            {
                var prg = GetAssociatedProgress(worker);
                if (prg != null)
                {
                    prg.Complete(text);
                    // Only the cancel handler is detached here. Pause and continue stay
                    // subscribed, but once the worker is out of the registry GetWorker returns
                    // null and they do nothing.
                    prg.ProgressCancel -= prg_ProgressCancel;
                    ProgressManager.Instance.FreeCurrentProgress(prg);
                }
            }
        }

        private static void UnRegister(PMBackGroundWorker worker)
        {
            if (worker != null)
            {
                // Removal happens under the lock, while completing the progress and detaching
                // events run outside it.
                lock (m_lists)
                {
                    if (m_lists.Contains(worker))
                        m_lists.Remove(worker);
                }

                SetComplete(worker, "*********");

                worker.Abort -= worker_Abort;
                worker.AfterHandleItems -= worker_AfterHandleItems;
                worker.BeforeHandleItems -= worker_BeforeHandleItems;
                worker.DataCollected -= worker_DataCollected;
                worker.HandleItemComplete -= worker_HandleItemComplete;
                worker.PrepareError -= worker_PrepareError;
            }
        }

        /// <summary>
        /// Continue, pause and cancel from the progress find the owning worker and forward the
        /// request; any exception is shown rather than propagated.
        /// </summary>
        private static void prg_ProgressContinue(object sender, EventArgs e)
        {
            try
            {
                var prg = sender as Progress;
                if (prg != null)
                {
                    var worker = GetWorker(prg);
                    if (worker != null)
                        worker.Continue();
                }
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex);
            }
        }

        private static void prg_ProgressPaused(object sender, EventArgs e)
        {
            try
            {
                var prg = sender as Progress;
                if (prg != null)
                {
                    var worker = GetWorker(prg);
                    if (worker != null)
                        worker.Pause();
                }
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex);
            }
        }

        /// <summary>
        /// Linear search by reference equality of the stored progress; returns null when no
        /// registered worker owns prg.
        /// </summary>
        private static PMBackGroundWorker GetWorker(Progress prg)
        {
            PMBackGroundWorker worker;
            lock (m_lists)
            {
                worker = m_lists.Find(delegate(PMBackGroundWorker item)
                                          {
                                              var p = GetAssociatedProgress(item);
                                              return p == prg;
                                          });
            }

            return worker;
        }

        private static void prg_ProgressCancel(object sender, EventArgs e)
        {
            try
            {
                var prg = sender as Progress;
                if (prg != null)
                {
                    var worker = GetWorker(prg);
                    if (worker != null)
                        worker.Stop();
                }
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex);
            }
        }

        #region worker Events...

        /// <summary>
        /// Shows the error and stops the worker instead of letting it go on.
        /// </summary>
        private static void worker_PrepareError(object sender, PMBackGroundPrepareErrorArgs e)
        {
            PMZalreTix.Root.PromptFactory.ShowError(e.Error, false);
            var worker = sender as PMBackGroundWorker;
            if (worker != null)
                worker.Stop();
        }

        private static void worker_HandleItemComplete(object sender, PMBackGroundItemHandleArgs e)
        {
            try
            {
                var worker = sender as PMBackGroundWorker;
                if (worker != null)
                {
                    // The text gives items proceeded over the total, then the progress percentage,
                    // for example 3/10 after the third of ten items.
                    var prg = GetAssociatedProgress(worker);
                    if (prg != null)
                        prg.Next(String.Format("{0}/{1} ({2}%)", worker.ItemsProceeded, worker.Items.Count,
                                               prg.Percentage));

                    // On an item error the user chooses. Button 0 goes on with the next item; any
                    // other answer cancels the worker and clears NEXT_BGW, so the player does not
                    // start the following worker.
                    if (e.Error != null)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Error);

                        var msg = String.Format("Erreur : {0}.\n\nVoulez-vous continuer ?", e.Error.Message);
                        var btn = PMZalreTix.Root.PromptFactory.AskConfirm(msg, null);
                        if (btn == 0)
                        {//OUI
                            e.Cancel = false;
                        }
                        else
                        {//NON
                            worker.Context["NEXT_BGW"] = null;
                            e.Cancel = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure inside this handler also cancels the worker, but NEXT_BGW is left as
                // it was.
                PMZalreTix.Root.PromptFactory.ShowError(ex, true);
                e.Cancel = true;
            }
        }

        private static void worker_DataCollected(object sender, PMDataCollectedEventArgs e)
        {
            var worker = sender as PMBackGroundWorker;
            // A null or empty item list leaves the progress range untouched.
            if (worker != null && e.Items != null && e.Items.Count > 0)
            {
                var prg = GetAssociatedProgress(worker);
                if (prg != null)
                {
                    prg.Min = 0;
                    prg.Max = e.Items.Count;
                }
            }
        }

        private static void worker_BeforeHandleItems(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ends the worker's registration and progress once all items are handled.
        /// PMBackGroundPlayer listens to the same event to start the next worker.
        /// </summary>
        private static void worker_AfterHandleItems(object sender, EventArgs e)
        {
            var worker = sender as PMBackGroundWorker;
            if (worker != null)
                UnRegister(worker);
        }

        private static void worker_Abort(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
