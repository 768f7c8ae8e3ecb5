namespace ZalreTix.Client
{
    /// <summary>
    /// Command encapsulating a client request
    /// </summary>
    public interface IZalreTixCommand
    {
        /// <summary>
        /// Executes the command
        /// </summary>
        void Execute();
    }
}
