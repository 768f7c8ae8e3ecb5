/*
 * Declares a class whose only member is an empty public constructor.
 */
namespace ZalreTix.Client.PM
{
    public class PMGroupActionManager
    {
        public PMGroupActionManager()
        {
        }
    }
}
