/*
 * Brings the main window forward through ShowMainForm on the SESrv passed to the constructor. The
 * constructor rejects null, so Execute always has an instance to call.
 */
using System;
using ZalreTix.Client.Commands;

namespace ZalreTix.Commands.Static
{
    /// <summary>
    /// Show main window if it is hidden
    /// </summary>
    internal class ShowMainWindowCmd : ISECommand
    {
        #region Constructors (1) 

        public ShowMainWindowCmd(SESrv seSrv)
        {
            if (seSrv == null) throw new ArgumentNullException("seSrv");
            this.seSrv = seSrv;
        }

        #endregion Constructors

        #region Methods (1) 

        // Public Methods (1) 

        public void Execute(object param)
        {
            seSrv.ShowMainForm();
        }

        #endregion Methods

        #region Fields (1)

        readonly SESrv seSrv;

        #endregion Fields
    }
}
