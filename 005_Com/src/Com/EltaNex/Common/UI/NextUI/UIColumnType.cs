using Com.EltaNex.Common;
using Com.EltaNex.Applications.Resources;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Column kinds for list views, stored as short; values follow declaration order from zero, so
    /// inserting or reordering members changes the number of every later one.
    /// </summary>
    public enum UIColumnType : short
    {
        Column_Author,
        Column_Availability,
        Column_Comment,
        Column_CreationDate,
        Column_Date,
        Column_delegation_date_end,
        Column_delegation_date_start,
        Column_delegation_suppr,
        Column_delegation_to,
        Column_Description,
        Column_Details,
        Column_DownloadSpeed,
        Column_From,
        Column_GroupType,
        Column_ItemType,
        Column_Modif,
        Column_Msg,
        Column_Name,
        Column_Peer_Name,
        Column_Peer_State,
        Column_Peers,
        Column_Progress,
        Column_Rcv,
        Column_Size,
        Column_State,
        Column_To,
        Column_UploadSpeed,
        Column_Version,
        Column_SEPath,
        Column_Group,
    }
}
