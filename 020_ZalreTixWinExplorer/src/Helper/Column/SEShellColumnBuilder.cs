/*
 * Builds three fixed sets of shell view columns (history, folders and files, groups) and hands
 * them out through one shared instance. Each property builds its array on its first read, keeps it
 * in a field and returns that same array on every later read, so a change a caller makes to a
 * returned column is seen by every later reader. Every column's PropertyIdentifier is an
 * SEShellColumns value cast to int, and all three Name columns share one format identifier. The
 * three properties share no state besides the instance, so they can be read in any order.
 */
using Com.EltaNex.Common.Localization;
using GalleNia.EZNamespaceExtensions;
using System;

namespace ZalreTixWinExplorer.Helper.Column
{
    public class SEShellColumnBuilder
    {
        /// <summary>
        /// Format identifier set only on the three Name columns; every other column leaves its
        /// FormatIdentifier unset.
        /// </summary>
        private static readonly Guid NameFormatIdentifier = new Guid("b725f130-47ef-101a-a5f1-02608c9eebac");

        /// <summary>
        /// The single instance, created by the static constructor and returned by Get.
        /// </summary>
        private static readonly SEShellColumnBuilder instance;
        /// <summary>
        /// Each cache stays null until its property is first read; from then on it holds the built
        /// array for as long as the instance lives.
        /// </summary>
        private ShellColumn[] groupColumns;
        private ShellColumn[] folderFileColumns;
        private ShellColumn[] historyColumns;

        /// <summary>
        /// Runs once, before the class is first used, so Get never returns null.
        /// </summary>
        static SEShellColumnBuilder()
        {
            instance = new SEShellColumnBuilder();
        }
        
        public static SEShellColumnBuilder Get()
        {
            return instance;
        }

        /// <summary>
        /// Private, so no code outside the class can create a second instance; all three caches
        /// start empty.
        /// </summary>
        private SEShellColumnBuilder()
        {
            groupColumns = null;
            folderFileColumns = null;
            historyColumns = null;
        }

        /// <summary>
        /// Seven columns for the history view: name, size, version, progress, date and author show
        /// by default, and only Guid is hidden.
        /// </summary>
        public ShellColumn[] HistoryColumns
        {
            get
            {
                if (historyColumns == null)
                {
                    // The Name header is the literal text "Name" here and in FolderFileColumns,
                    // while GroupColumns looks its header up through LocalizedString.
                    ShellColumn nameColumn = new ShellColumn("Name");
                    nameColumn.FormatIdentifier = NameFormatIdentifier;
                    // Casting the enum gives the number the column carries; for example,
                    // SEShellColumns.Name becomes 10.
                    nameColumn.PropertyIdentifier = (int)SEShellColumns.Name;

                    ShellColumn progressColumn = new ShellColumn(LocalizedString.Get("Column.Progress"));
                    progressColumn.PropertyIdentifier = (int)SEShellColumns.Progress;
                    progressColumn.Format = ShellColumnFormat.Center;
                    progressColumn.Width = 13;

                    ShellColumn sizeColumn = new ShellColumn(LocalizedString.Get("Column.Size"));
                    sizeColumn.PropertyIdentifier = (int)SEShellColumns.ItemSize;
                    // Size and version are typed Double and the dates DateTime, while Name,
                    // Progress, Author and Guid leave DataType unset.
                    sizeColumn.DataType = ShellColumnDataType.Double;
                    sizeColumn.Width = 13;
                    
                    ShellColumn versionColumn = new ShellColumn(LocalizedString.Get("Column.Version"));
                    versionColumn.PropertyIdentifier = (int)SEShellColumns.Version;
                    versionColumn.DataType = ShellColumnDataType.Double;
                    versionColumn.Format = ShellColumnFormat.Center;
                    // Version is the narrowest column at width 3, and the date columns are the
                    // widest at 21.
                    versionColumn.Width = 3;

                    ShellColumn updateDateColumn = new ShellColumn(LocalizedString.Get("Column.Date"));
                    updateDateColumn.PropertyIdentifier = (int)SEShellColumns.UpdateDate;
                    updateDateColumn.Width = 21;
                    updateDateColumn.DataType = ShellColumnDataType.DateTime;

                    ShellColumn authorColumn = new ShellColumn(LocalizedString.Get("Column.Author"));
                    authorColumn.PropertyIdentifier = (int)SEShellColumns.Author;
                    authorColumn.Width = 13;

                    ShellColumn guidColumn = new ShellColumn("Guid");
                    guidColumn.PropertyIdentifier = (int)SEShellColumns.Guid;
                    guidColumn.Width = 13;
                    guidColumn.DefaultVisible = false;

                    // The array order differs from the build order: size and version come before
                    // progress.
                    historyColumns = new ShellColumn[] { nameColumn, sizeColumn, versionColumn, progressColumn, updateDateColumn, authorColumn, guidColumn };
                }
                return historyColumns;
            }
        }

        /// <summary>
        /// Nine columns for folder and file listings: the seven history columns plus item type and
        /// creation date, both hidden by default along with Guid.
        /// </summary>
        public ShellColumn[] FolderFileColumns
        {
            get
            {
                if (folderFileColumns == null)
                {
                    ShellColumn nameColumn = new ShellColumn("Name");
                    nameColumn.FormatIdentifier = NameFormatIdentifier;
                    nameColumn.PropertyIdentifier = (int)SEShellColumns.Name;

                    ShellColumn progressColumn = new ShellColumn(LocalizedString.Get("Column.Progress"));
                    progressColumn.PropertyIdentifier = (int)SEShellColumns.Progress;
                    progressColumn.Format = ShellColumnFormat.Center;
                    progressColumn.Width = 13;

                    ShellColumn sizeColumn = new ShellColumn(LocalizedString.Get("Column.Size"));
                    sizeColumn.PropertyIdentifier = (int)SEShellColumns.ItemSize;
                    sizeColumn.DataType = ShellColumnDataType.Double;
                    sizeColumn.Width = 13;

                    ShellColumn versionColumn = new ShellColumn(LocalizedString.Get("Column.Version"));
                    versionColumn.PropertyIdentifier = (int)SEShellColumns.Version;
                    versionColumn.DataType = ShellColumnDataType.Double;
                    versionColumn.Format = ShellColumnFormat.Center;
                    versionColumn.Width = 3;
                    
                    ShellColumn itemTypeColumn = new ShellColumn(LocalizedString.Get("Column.ItemType"));
                    itemTypeColumn.PropertyIdentifier = (int)SEShellColumns.ItemType;
                    itemTypeColumn.Width = 10;
                    itemTypeColumn.DefaultVisible = false;

                    ShellColumn creationDateColumn = new ShellColumn(LocalizedString.Get("Column.CreationDate"));
                    creationDateColumn.PropertyIdentifier = (int)SEShellColumns.CreationDate;
                    creationDateColumn.Width = 21;
                    creationDateColumn.DataType = ShellColumnDataType.DateTime;
                    creationDateColumn.DefaultVisible = false;

                    ShellColumn updateDateColumn = new ShellColumn(LocalizedString.Get("Column.Date"));
                    updateDateColumn.PropertyIdentifier = (int)SEShellColumns.UpdateDate;
                    updateDateColumn.Width = 21;
                    updateDateColumn.DataType = ShellColumnDataType.DateTime;

                    ShellColumn authorColumn = new ShellColumn(LocalizedString.Get("Column.Author"));
                    authorColumn.PropertyIdentifier = (int)SEShellColumns.Author;
                    authorColumn.Width = 13;

                    ShellColumn guidColumn = new ShellColumn("Guid");
                    guidColumn.PropertyIdentifier = (int)SEShellColumns.Guid;
                    guidColumn.Width = 13;
                    guidColumn.DefaultVisible = false;

                    // Here version comes before size, the reverse of their order in the history
                    // array.
                    folderFileColumns = new ShellColumn[] { nameColumn, versionColumn, sizeColumn, progressColumn, itemTypeColumn, creationDateColumn, updateDateColumn, authorColumn, guidColumn };
                }
                return folderFileColumns;
            }
        }

        /// <summary>
        /// Seven columns for the group view; only the comment column sets a width, and the others
        /// keep ShellColumn's default width.
        /// </summary>
        public ShellColumn[] GroupColumns
        {
            get
            {
                if (groupColumns == null)
                {
                    // Unlike the other two sets, the Name header here comes from LocalizedString.
                    ShellColumn nameColumn = new ShellColumn(LocalizedString.Get("Column.Name"));
                    nameColumn.FormatIdentifier = NameFormatIdentifier;
                    nameColumn.PropertyIdentifier = (int)SEShellColumns.Name;

                    ShellColumn authorColumn = new ShellColumn(LocalizedString.Get("Column.Author"));
                    authorColumn.PropertyIdentifier = (int)SEShellColumns.Author;
                    // Author and group type are the only two columns given the Name categorizer
                    // type.
                    authorColumn.CategorizerType = CategorizerType.Name;

                    ShellColumn creationDateColumn = new ShellColumn(LocalizedString.Get("Column.CreationDate"));
                    creationDateColumn.PropertyIdentifier = (int)SEShellColumns.CreationDate;
                    creationDateColumn.DataType = ShellColumnDataType.DateTime;
                    creationDateColumn.DefaultVisible = false;

                    // This column shows the Description property (32), whatever its variable name
                    // suggests.
                    ShellColumn synchroAddressesColumn = new ShellColumn(LocalizedString.Get("Column.Description"));
                    synchroAddressesColumn.PropertyIdentifier = (int)SEShellColumns.Description;

                    ShellColumn groupTypeColumn = new ShellColumn(LocalizedString.Get("Column.GroupType"));
                    groupTypeColumn.PropertyIdentifier = (int)SEShellColumns.GroupType;
                    groupTypeColumn.CategorizerType = CategorizerType.Name;
                    groupTypeColumn.DefaultVisible = false;

                    ShellColumn updateDateColumn = new ShellColumn(LocalizedString.Get("Column.Date"));
                    updateDateColumn.PropertyIdentifier = (int)SEShellColumns.UpdateDate;
                    updateDateColumn.DataType = ShellColumnDataType.DateTime;
                   
                    ShellColumn commentColumn = new ShellColumn(LocalizedString.Get("Column.Comment"));
                    commentColumn.PropertyIdentifier = (int)SEShellColumns.Comment;
                    commentColumn.Width = 13;

                    // Creation date and group type are hidden by default, and the other five
                    // columns show.
                    groupColumns = new ShellColumn[] { nameColumn, authorColumn, creationDateColumn, synchroAddressesColumn, groupTypeColumn, updateDateColumn, commentColumn };
                } 
                return groupColumns;
            }
        }
    }
}
