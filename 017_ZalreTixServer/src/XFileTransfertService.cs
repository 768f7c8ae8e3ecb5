// -----------------------------------------------------------------------
// File Transfer Service
// -----------------------------------------------------------------------
namespace ZalreTix.Server
{
    using Com.EltaNex.Common.VirtualSpaceService;
    using ZalreTix.Remote.Server;
    using ZalreTix.Server.State;
    using SEInterfaces;

    /// <summary>
    /// Concrete implementation of <see cref="IXFileTransfertService"/> component
    /// </summary>
    public class XFileTransfertService : XBaseService, IXFileTransfertService
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="context">The context.</param>
        public XFileTransfertService(IServerStateContext context)
            : base(context)
        {
        }

        #region IXFileTransfertService Members

        /// <summary>
        /// Gets transfert infos
        /// </summary>
        /// <returns>The infos</returns>
        public TransfertState GetTransfertInfos()
        {
            // Transfer state is read from the core server's virtual-space service and returned as
            // is.
            IVirtualSpaceService coreServerVirtualSpaceService = this.Context.CoreServer.VirtualSpaceService;
            return coreServerVirtualSpaceService.GetTransfertInfos();
        }

        #endregion
    }
}
