using System;
using System.Collections.Generic;

using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;


namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Abstract class able to show column data in the ListView.
    /// </summary>
    public abstract class UIColumn
    {
        /// <summary>
        /// List of UIColumn.
        /// </summary>
        private static readonly Dictionary<UIColumnType, UIColumn> columns;


        /// <summary>
        /// Containt all columns we may use.
        /// must be the same order as UIColumnType enum.
        /// </summary>
        public static readonly string[] DefaultColumnNames =
        {
            "Column.Author", 
            "Column.Availability", 
            "Column.Comment",
            "Column.CreationDate",
            "Column.Date", 
            "Column.delegation_date_end",
            "Column.delegation_date_start",
            "Column.delegation_suppr",
            "Column.delegation_to",
            "Column.Description",
            "Column.Details",
            "Column.DownloadSpeed", 
            "Column.From", 
            "Column.GroupType",
            "Column.ItemType", 
            "Column.Modif", 
            "Column.Msg", 
            "Column.Name", 
            "Column.Peer.Name",
            "Column.Peer.State",
            "Column.Peers", 
            "Column.Progress",
            "Column.Rcv", 
            "Column.Size", 
            "Column.State",
            "Column.To", 
            "Column.UploadSpeed", 
            "Column.Version",
            "Column.SEPath",
            "Title.GroupPane"
        };


        /// <summary>
        /// Initializes the <see cref="UIColumn"/> class.
        /// </summary>
        static UIColumn()
        {
            // Register system column.
            columns = new Dictionary<UIColumnType, UIColumn>();
            DefaultColumn sysColumn;
            // One default column is registered for every value of the enum, so each type always
            // has a column before any custom one can be added.
            foreach (UIColumnType t in Enum.GetValues(typeof(UIColumnType)))
            {
                sysColumn = new DefaultColumn(t);
                AddRegisterColumn(sysColumn);
            }
        }


        /// <summary>
        /// Gets Column Name. Used for column template and by sorter.
        /// </summary>
        public abstract string Name
        {
            get;
        }


        /// <summary>
        /// Gets the column type.
        /// </summary>
        public abstract UIColumnType ColumnType
        {
            get;
        }


        /// <summary>
        /// Add new Column in UIColumns List.
        /// </summary>
        /// <param name="column">UIColumn to add.</param>
        public static void AddRegisterColumn(UIColumn column)
        {
            // The first column registered for a type wins; later ones with the same type are
            // silently ignored, so custom columns cannot replace the defaults registered in the
            // static constructor.
            if (column != null && !columns.ContainsKey(column.ColumnType))
                columns.Add(column.ColumnType, column);
        }


        /// <summary>
        /// Gets registered Column wiht specified type.
        /// </summary>
        /// <param name="columnType">Type of column.</param>
        /// <returns>UIColumn</returns>
        public static UIColumn GetRegisterColumn(UIColumnType columnType)
        {
            UIColumn column = null;
            // Returns null for an unregistered type; callers such as GetColumnText treat a null
            // column as empty text.
            if (columns != null && columns.ContainsKey(columnType))
                column = columns[columnType];

            return column;
        }


        /// <summary>
        /// Gets text for column.
        /// </summary>
        /// <param name="column">Column concerned.</param>
        /// <param name="itemNode">Node item.</param>
        /// <returns>Text to display in column.</returns>
        public static string GetColumnText(UIColumn column, UIItemNode itemNode)
        {
            string text = string.Empty;
            // A null column, null node or null value gives an empty string instead of an
            // exception.
            if (column != null && itemNode != null)
            {
                object value = itemNode.GetColumnValue(column);
                if (value != null)
                {
                    text = column.FormatColumn(value);
                }
            }

            return text;
        }


        /// <summary>
        /// Gets text for column and value.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="column">Column to use to convert value into readable text.</param>
        /// <returns>Text to display in column.</returns>
        public static string GetColumnText(object value, UIColumn column)
        {
            string text = string.Empty;
            if (value != null && column != null)
                text = column.FormatColumn(value);

            return text;
        }


        /// <summary>
        /// Gets value for column.
        /// </summary>
        /// <param name="column">Column concerned.</param>
        /// <param name="itemNode">Node item.</param>
        /// <returns>Value</returns>
        public static object GetColumnValue(UIColumn column, UIItemNode itemNode)
        {
            object obj = null;
            if (column != null && itemNode != null)
            {
                obj = itemNode.GetColumnValue(column);
            }

            return obj;
        }


        /// <summary>
        /// Formats column object in string.
        /// </summary>
        /// <param name="obj">Object to format.</param>
        /// <returns>String formatted.</returns>
        protected abstract string FormatColumn(object obj);
    }


    /// <summary>
    /// Class able to show column data in the ListView.
    /// </summary>
    internal class DefaultColumn : UIColumn
    {
        /// <summary>
        /// Text of the column (eg: Size).
        /// </summary>
        private string columnText;

        /// <summary>
        /// Format decribing how to display the column.
        /// </summary>
        private readonly UIColumnFormat columnFormat;


        /// <summary>
        /// Type of the column, System column.
        /// </summary>
        private readonly UIColumnType columnType;


        /// <summary>
        /// Creates a new instance of the <see cref="DefaultColumn"/> class.
        /// </summary>
        /// <param name="columnType">Type of the column, typically a Name, a Version, a Size, a CreationDate.</param>
        public DefaultColumn(UIColumnType columnType)
        {
            this.columnType = columnType;

            // The enum value picks how values are turned into text; any type not listed here is
            // shown with ToString.
            switch (columnType)
            {
                case UIColumnType.Column_Size:
                    columnFormat = UIColumnFormat.FileSize;
                    break;

                case UIColumnType.Column_CreationDate:
                case UIColumnType.Column_Date:
                case UIColumnType.Column_delegation_date_end:
                case UIColumnType.Column_delegation_date_start:
                    columnFormat = UIColumnFormat.DateFormat;
                    break;

                case UIColumnType.Column_Version:
                    columnFormat = UIColumnFormat.NumericFormat;
                    break;

                default:
                    columnFormat = UIColumnFormat.StringFormat;
                    break;
            }
        }


        /// <summary>
        /// Gets Column Name. Used for column template and by sorter.
        /// </summary>
        public override string Name
        {
            get
            {
                // The localized heading is looked up once and cached; an empty result is looked up
                // again on the next call.
                if (string.IsNullOrEmpty(columnText))
                {
                    // The enum value is used as an index into DefaultColumnNames, so that array
                    // must follow the enum order and length or the lookup returns the wrong
                    // heading or throws.
                    string tag = UIColumn.DefaultColumnNames[(short)ColumnType];
                    columnText = LocalizedString.Get(tag);
                }

                return columnText;
            }
        }


        /// <summary>
        /// Gets the column type.
        /// </summary>
        public override UIColumnType ColumnType
        {
            get
            {
                return columnType;
            }
        }


        /// <summary>
        /// Formats column object in string.
        /// </summary>
        /// <param name="obj">Object to format.</param>
        /// <returns>String formatted.</returns>
        protected override string FormatColumn(object obj)
        {
            string returnString = string.Empty;

            switch (columnFormat)
            {
                case UIColumnFormat.StringFormat:
                case UIColumnFormat.NumericFormat:
                    if (obj != null)
                        returnString = obj.ToString();

                    break;

                case UIColumnFormat.DateFormat:
                    if (obj != null)
                    {
                        // Only DateTime values are shown; any other type in a date column yields
                        // an empty string.
                        if (obj is DateTime)
                        {
                            DateTime dateTimeTmp = (DateTime)obj;
                            // Display only the hour if the file or folder has been updated today
                            returnString = dateTimeTmp.Date == DateTime.UtcNow.Date ? dateTimeTmp.ToLocalTime().ToShortTimeString() : dateTimeTmp.ToLocalTime().ToShortDateString() + " " + dateTimeTmp.ToLocalTime().ToShortTimeString();
                        }
                        else
                        {
                            returnString = string.Empty;
                        }
                    }
                    break;

                case UIColumnFormat.FileSize:
                    // Strings are blanked rather than formatted, so an already formatted size is
                    // not shown.
                    if (obj == null || obj is string)
                        returnString = string.Empty;
                    else
                    {
                        try
                        {
                            // The unboxing cast only accepts a boxed long; an int or other numeric
                            // type throws and the catch leaves the text empty.
                            returnString = FileHelper.GetSizeUFDisplay((long)obj);
                        }
                        catch
                        {
                        }
                    }
                    break;
            }

            // An unrecognised format falls through to an empty string.
            return returnString;
        }
    }
}
