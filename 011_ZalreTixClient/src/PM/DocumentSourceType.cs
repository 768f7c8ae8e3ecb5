using System.Linq;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// document option type
    /// </summary>
    public enum DocumentSourceType : int
    {
        /// <summary>
        /// none
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// form ZalreTix
        /// </summary>
        ZalreTix = 0x0001,
        /// <summary>
        /// form disk
        /// </summary>
        Disk = 0x0002,
        /// <summary>
        /// merge from ZalreTix and disk
        /// </summary>
        MergeZalreTixDisk = ZalreTix | Disk
    }
}
