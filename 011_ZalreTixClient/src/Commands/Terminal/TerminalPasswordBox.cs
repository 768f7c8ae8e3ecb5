using System;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.Commands.Terminal
{
    class TerminalPasswordBox : PasswordBox
    {
        /// <summary>
        /// Reads the password from the console input and reports 0.
        /// </summary>
        public override int ShowDialog(object state)
        {
            Password = Console.ReadLine();
            return 0;
        }

        public override int ShowNewPasswordDialog(object state)
        {
            return ShowDialog(state);
        }
    }
}
