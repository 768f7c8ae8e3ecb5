/*
 * Checks a path and hands back a message through the out parameter along with the verdict.
 */
namespace ZalreTix.Remote.Server
{
    public interface IXPathSelector
    {
        bool IsSEPathValid(string sePath, out string message);
    }
}
