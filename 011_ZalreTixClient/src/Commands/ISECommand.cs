using System.Windows.Forms;

namespace ZalreTix.Client.Commands
{
    /// <summary>
    /// Executes an object depends on parameter passed.
    /// </summary>
    public interface ISECommand
    {
        /// <summary>
        /// The parameter type and meaning depend on the implementation.
        /// </summary>
        void Execute(object param);
    }
}
