/*
 * Formats and sorts the values that item nodes expose per column. GetColumnText asks the node for
 * the raw value, picks a format from the column type through GetColumnFormat, and turns the value
 * into display text with FormatColumn. GetDefaultSorting uses the same format to choose a sort
 * direction. ColumnNames holds the string keys for the columns.
 */
using System;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client;

namespace ZalreTix.Client.UIAdapters
{
    /// <summary>
    /// This class provides services to handle columns in UIAdapters displays.
    /// Services are mostly formatting ones.
    /// </summary>
    public static class SEColumn
    {
        #region PreferredSorting enum

        /// <summary>
        /// Sort direction returned by GetDefaultSorting.
        /// </summary>
        public enum PreferredSorting
        {
            Ascending,
            Descending
        }
        #endregion // PreferredSorting enum

        #region Serialization Columns stuff (ColumnName, ColumnType, ColumnWidth)

        /// <summary>
        /// Fixed string keys for columns. The field is read-only, but its array elements can still
        /// be assigned.
        /// </summary>
        public static readonly string[] ColumnNames =
            new[]
                {
                    "Column.Author", 
                    "Column.Availability",
                    "Column.Comment", // Commentaire
                    "Column.CreationDate", // DateCreation
                    "Column.Date", // Date
                    "Column.delegation_date_end", // FinDelegation
                    "Column.delegation_date_start", // DebutDelegation
                    "Column.delegation_suppr", // Particularite
                    "Column.delegation_to", // DelegueA
                    "Column.Description", // Description
                    "Column.Details",
                    "Column.DownloadSpeed",
                    "Column.From", // De
                    "Column.GroupType", // TypeGroupe
                    "Column.ItemType", // TypeItem
                    "Column.Modif", // DateModif
                    "Column.Msg", // Msg
                    "Column.Name", // "Nom"
                    "Column.Peer.Name", // NomPostePartner
                    "Column.Peer.State", // EtatPostePartner
                    "Column.Peers", // Partenaires
                    "Column.Progress",
                    "Column.Rcv", // DateReception
                    "Column.Size", // Taille
                    "Column.State",
                    "Column.To", // A
                    "Column.UploadSpeed",
                    "Column.Version", // Version
                    "Column.SEPath", //Chemin SE
                    "Title.GroupPane", //Groupe des panes
                    "Column.MessageFrom", // Expediteur
                    "Column.MessageTo", // Destinataire
                    "Column.Certified", // Certificat
                    "Column.Email"
                };

        #endregion // Serialization Columns stuff (ColumnName, ColumnType, ColumnWidth)

        /// <summary>
        /// Returns the best sorting given a Column type. For here, we're taking for granted that, for example, 
        /// a reverse date sorting is always prefered, since it's easier to observe the changes this way.
        /// </summary>
        /// <param name="seColumnType"></param>
        /// <returns></returns>
        public static PreferredSorting GetDefaultSorting(SEColumnType seColumnType)
        {
            // Derives the direction from the column's format. Date and file-size columns start
            // descending, so the latest and largest values come first. Numeric, string and any
            // other format start ascending. For example, Column_Rcv maps to DateFormat and so to
            // Descending.
            switch (GetColumnFormat(seColumnType))
            {
                case SEColumnFormat.DateFormat:
                    return PreferredSorting.Descending;
                case SEColumnFormat.FileSize:
                    return PreferredSorting.Descending;
                case SEColumnFormat.NumericFormat:
                    return PreferredSorting.Ascending;
                case SEColumnFormat.StringFormat:
                    return PreferredSorting.Ascending;
                default:
                    return PreferredSorting.Ascending;
            }
        }

        public static string GetColumnText(SEColumnType column, ISEItemNode itemNode)
        {
            // Returns empty text when the node or its value is null; otherwise the value is
            // formatted according to the column's type.
            string text = string.Empty;
            if (itemNode != null)
            {
                object value = itemNode.GetColmunValue(column);
                if (value != null)
                {
                    var colFormat = GetColumnFormat(column);
                    text = FormatColumn(value, colFormat);
                }
            }
            return text;
        }

        public static object GetColumnValue(SEColumnType column, ISEItemNode itemNode)
        {
            // Returns the raw value without formatting, or null when there is no node.
            object value = null;
            if (itemNode != null)
            {
                value = itemNode.GetColmunValue(column);
            }
            return value;
        }

        private static SEColumnFormat GetColumnFormat(SEColumnType columnType)
        {
            SEColumnFormat result;
            // Only size, the date columns and version get special formats; every other column is
            // treated as a string.
            switch (columnType)
            {
                case SEColumnType.Column_Size:
                    result = SEColumnFormat.FileSize;
                    break;
                case SEColumnType.Column_CreationDate:
                case SEColumnType.Column_Date:
                case SEColumnType.Column_delegation_date_end:
                case SEColumnType.Column_delegation_date_start:
                case SEColumnType.Column_Rcv:
                    result = SEColumnFormat.DateFormat;
                    break;
                case SEColumnType.Column_Version:
                    result = SEColumnFormat.NumericFormat;
                    break;
                default:
                    result = SEColumnFormat.StringFormat;
                    break;
            }
            return result;
        }

        public static string FormatColumn(object obj, SEColumnFormat columnFormat)
        {
            // Returns an empty string for null input and for values whose type does not suit the
            // format.
            string result = string.Empty;
            switch (columnFormat)
            {
                case SEColumnFormat.StringFormat:
                case SEColumnFormat.NumericFormat:
                    if (obj != null) result = obj.ToString();
                    break;
                case SEColumnFormat.DateFormat:
                    if (obj != null)
                    {
                        if (obj is DateTime)
                        {
                            var date = (DateTime) obj;
                            // Dates are converted to local time and shown as a short date, a space
                            // and a short time in the current culture; a value that is not a
                            // DateTime gives empty text.
                            result = date.ToLocalTime().ToShortDateString() + " " + date.ToLocalTime().ToShortTimeString();
                        } else
                            result = string.Empty;
                    }
                    break;
                case SEColumnFormat.FileSize:
                    if (obj == null || obj is string)
                        result = string.Empty;
                    else
                    {
                        try
                        {
                            // The unboxing cast succeeds only for a boxed long. A boxed int such
                            // as 1024 throws InvalidCastException, which the empty catch turns
                            // into empty text.
                            result = FileHelper.GetSizeUFDisplay((long) obj);
                        } catch { } //A value that is not a long leaves the text empty
                    }
                    break;
            }
            return result;
        }

    }
}
