using System;
using System.Collections.Generic;

namespace ZalreTix.Client.PM.BackGround
{
    /// <summary>
    /// background player interness
    /// </summary>
    public interface IPMBackGroundPlayer : IDisposable
    {
        /// <summary>
        /// Play the collecting 
        /// </summary>
        void Play();
        /// <summary>
        /// background context
        /// </summary>
        PMBackGroundContext Context { get; }
    }
     /// <summary>
    /// data collecting method
    /// </summary>
    /// <param name="worker">worker</param>
    /// <param name="args">paras</param>
    public delegate System.Collections.IList PMDataCollector(PMBackGroundWorker worker, params object[] args);
    /// <summary>
    /// Handles one collected item for the worker and returns an int result to it.
    /// </summary>
    public delegate int PMBackGroundItemHandler(PMBackGroundWorker worker, object item);
}
