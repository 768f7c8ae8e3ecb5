/*
 * Admin command contract; each command receives its arguments as an untyped state object.
 */
namespace ZalreTix.Admin.Commands
{
    internal interface IAdminCommand
    {
        void Execute(object state);
    }
}
