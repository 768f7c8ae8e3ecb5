using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.Commands.Terminal
{
    class TerminalPasswordBox : PasswordBox
    {
        /// <summary>
        /// Never reads input; it always sets the same fixed password and reports 0.
        /// </summary>
        public override int ShowDialog(object state)
        {
            Password = "test";
            return 0;
        }

        public override int ShowNewPasswordDialog(object state)
        {
            return ShowDialog(state);
        }
    }
}
