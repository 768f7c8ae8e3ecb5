using System.IO;

using SEInterfaces;

namespace ZalreTix.Remote.Server
{
	/// <summary>
    /// File transfert service.
	/// </summary>
	public interface IXFileTransfertService
    {
        /// <summary>
        /// Gets the transfert infos.
        /// </summary>
        /// <returns>The transfert informations.</returns>
        TransfertState GetTransfertInfos();
    }
}
