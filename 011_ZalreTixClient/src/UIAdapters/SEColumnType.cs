/*
 * Identifies the columns an item list can show, one value per column kind.
 */
namespace ZalreTix.Client.UIAdapters
{
    public enum SEColumnType
    {
        /// <summary>
        /// No member sets an explicit value, so each takes its position counting from zero:
        /// Column_Author is 0 and Column_Email is 33. Inserting a name shifts every later value.
        /// </summary>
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
        Column_MessageFrom,
        Column_MessageTo,
        Column_Certified,
        Column_Email
    }
}
