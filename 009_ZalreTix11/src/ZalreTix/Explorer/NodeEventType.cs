/*
 * Labels an item event as either a newly added item or a deletion.
 */
using System.Windows.Forms;

namespace ZalreTix.Explorer
{
    public enum NodeEventType
    {
        NewItem = 0,
        DeleteItem = 1
    }
}
