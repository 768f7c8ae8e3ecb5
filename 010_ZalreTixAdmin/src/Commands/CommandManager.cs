/*
 * Maps a command name to a new IAdminCommand, returning null for empty or unknown names; the three
 * process-control names all map to ZalreTixCmds, which reads the action name from its own
 * arguments.
 */
namespace ZalreTix.Admin.Commands
{
    internal class CommandManager
    {
        public IAdminCommand GetCommandFromName(string cmdName)
        {
            if (string.IsNullOrEmpty(cmdName))
                return null;

            switch(cmdName)
            {
                case "OpenFirewall":
                    return new OpenFirewallCmd();

                case "WaitFor":
                    return new WaitForCmd();

                case "StartUI":
                case "StopServer":
                case "StartServer":
                    return new ZalreTixCmds();
            }

            return null;
        }
    }
}
