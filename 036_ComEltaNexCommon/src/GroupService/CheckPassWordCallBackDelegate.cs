/*
 * Callback that checks a Credit for a group, returning a bool and a second Credit.
 */
using Com.EltaNex.Common.ToolBox.Security.Cryptography;

namespace Com.EltaNex.Common.GroupService
{
    public delegate bool CheckPassWordCallBackDelegate(
        IGroup group,
        Com.EltaNex.Common.ToolBox.Security.Cryptography.Credit credit,
        out Credit uncryptCredit);
}
