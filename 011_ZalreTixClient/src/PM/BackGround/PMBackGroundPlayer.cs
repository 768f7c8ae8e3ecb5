/*
 * Runs a list of background workers one after another. MakeList attaches each non-null worker to a
 * new player and subscribes to its AfterHandleItems event. Play links each worker to the next
 * through its NEXT_BGW context entry and starts only the first, and each later worker starts when
 * its predecessor raises AfterHandleItems.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Global;

namespace ZalreTix.Client.PM.BackGround
{
    class PMBackGroundPlayer : IPMBackGroundPlayer
    {
        private readonly IList<PMBackGroundWorker> workers = new List<PMBackGroundWorker>();
        private readonly PMBackGroundContext context = new PMBackGroundContext();

        #region IPMBackGroundPlayer Members...

        public PMBackGroundContext Context
        {
            get { return context; }
        }

        public void Play()
        {
            if (workers.Count > 0)
            {
                // For archive then destroy, this sets archive's NEXT_BGW to destroy; the last
                // worker gets no entry, so the chain ends there.
                for (int i = 0; i < workers.Count - 1; i++)
                {
                    workers[i].Context["NEXT_BGW"] = workers[i + 1];
                }

                workers[0].Start();
            }
        }

        #endregion

        private static void PMBackGroundPlayer_AfterHandleItems(object sender, EventArgs e)
        {
            var worker = sender as PMBackGroundWorker;
            if (worker != null)
            {
                // A null entry stops the chain, including one cleared after the user declined to
                // continue past an item error.
                var nextWorker = worker.Context["NEXT_BGW"] as PMBackGroundWorker;
                if (nextWorker != null)
                {
                    nextWorker.Start();
                }
            }
        }

        public static IPMBackGroundPlayer MakeList(params PMBackGroundWorker[] workers)
        {
            var player = new PMBackGroundPlayer();
            if (workers != null)
            {
                foreach (var worker in workers)
                {
                    if (worker != null)
                    {
                        worker.Player = player;
                        player.workers.Add(worker);

                        worker.AfterHandleItems += PMBackGroundPlayer_AfterHandleItems;
                    }
                }
            }

            return player;
        }

        /// <summary>
        /// Only detaches the chaining handler; the workers themselves are not disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var w in workers)
                w.AfterHandleItems -= PMBackGroundPlayer_AfterHandleItems;
        }
    }
}
