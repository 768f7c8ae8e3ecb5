/*
 * Builds and caches three fixed sets of ShellColumn definitions: one for history entries, one for
 * folders and files, and one for groups. A single instance is created by the static constructor
 * and returned by Get. That instance holds one field per set. Each property getter fills its field
 * on the first read and returns that same array on every later read. Columns that describe the
 * same kind of data use the same PropertyIdentifier in every set: 10 for the name, 30 for the
 * author, 34 for the date, and so on.
 */
using System;
using GalleNia.EZNamespaceExtensions;

namespace ZalreTix.NSExtension.Helper.Column
{
    public class SEShellColumnBuilder
    {
        public static SEShellColumnBuilder Get()
        {
            return instance;
        }

        /// <summary>
        /// Assigned once by the static constructor and never reassigned, so every call to Get
        /// returns this one object.
        /// </summary>
        private static readonly SEShellColumnBuilder instance;
        
        /// <summary>
        /// Null means the set has not been built yet; each getter tests for null and builds its
        /// array on demand.
        /// </summary>
        private ShellColumn[] groupColumns;
        private ShellColumn[] folderFileColumns;
        private ShellColumn[] historyColumns;

        /// <summary>
        /// The runtime runs this before Get is first used, so Get never returns null.
        /// </summary>
        static SEShellColumnBuilder()
        {
            instance = new SEShellColumnBuilder();
        }

        /// <summary>
        /// Private so that only the static constructor can create an instance; the explicit nulls
        /// leave all three sets to be built lazily.
        /// </summary>
        private SEShellColumnBuilder()
        {
            groupColumns        = null;
            folderFileColumns   = null;
            historyColumns      = null;
        }

        #region Consts
        #region Columns

        public ShellColumn[] HistoryColumns
        {
            get
            {
                // The array is built only on the first read. Later reads return the same
                // reference, so a change a caller makes to an element or a slot is seen by every
                // later caller.
                if (historyColumns == null)
                {
                    // This header is the literal "Name" rather than a localized string, unlike the
                    // group set's name column. Only the name columns set FormatIdentifier, and all
                    // three use the same value.
                    var nameCol = new ShellColumn("Name")
                    {
                        FormatIdentifier = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC"),
                        PropertyIdentifier = 10
                    };

                    // LocalizedString.Get runs only while the array is being built, so the header
                    // text depends on the language in effect at the first read and stays fixed
                    // afterwards.
                    var progressCol = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Progress"))
                    {
                        PropertyIdentifier = 40,
                        Format = ShellColumnFormat.Center,
                        Width = 13
                    };

                    var sizeCol = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Size"))
                    {
                        PropertyIdentifier = 36,
                        DataType = ShellColumnDataType.Integer,
                        Width = 13
                    };

                    // Holds integer data, centred, in the narrowest width of this set (3).
                    var versionCol  = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Version"))
                    {
                        PropertyIdentifier = 38,
                        DataType = ShellColumnDataType.Integer,
                        Format = ShellColumnFormat.Center,
                        Width = 3
                    };

                    var dateCol     = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Date"))
                    {
                        PropertyIdentifier = 34,
                        Width = 21,
                        DataType = ShellColumnDataType.DateAndTime
                    };

                    var authorCol   = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Author"))
                    {
                        PropertyIdentifier = 30,
                        Width = 13
                    };

                    // The header is literal rather than localized, and DefaultVisible is false.
                    var guidCol     = new ShellColumn("Guid")
                    {
                        PropertyIdentifier = 39,
                        Width = 13,
                        DefaultVisible = false
                    };

                    // The array order differs from the declaration order above. The indices are
                    // name 0, size 1, version 2, progress 3, date 4, author 5, guid 6, so progress
                    // is declared second but sits at index 3.
                    historyColumns = new []
                        {
                            nameCol,
                            sizeCol,
                            versionCol,
                            progressCol,
                            dateCol,
                            authorCol,
                            guidCol
                        };
                }

                return historyColumns;
            }
        }
        
        public ShellColumn[] FolderFileColumns
        {
            get
            {
                if (folderFileColumns == null)
                {
                    var nameCol = new ShellColumn("Name")
                    {
                        FormatIdentifier = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC"),
                        PropertyIdentifier = 10
                    };

                    var progressCol = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Progress"))
                    {
                        PropertyIdentifier = 40,
                        Format = ShellColumnFormat.Center,
                        Width = 13
                    };

                    var sizeCol     = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Size"))
                    {
                        PropertyIdentifier = 36,
                        DataType = ShellColumnDataType.Integer,
                        Width = 13
                    };

                    // Same settings as the history version column, but this set puts version
                    // before size.
                    var versionCol  = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Version"))
                    {
                        PropertyIdentifier = 38,
                        DataType = ShellColumnDataType.Integer,
                        Format = ShellColumnFormat.Center,
                        Width = 3
                    };

                    // Not in the history set; together with the creation date below, it makes this
                    // set two columns longer, with both extra columns hidden by default.
                    var typeCol     = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.ItemType"))
                    {
                        PropertyIdentifier = 35,
                        Width = 10,
                        DefaultVisible = false
                    };

                    var cdateCol    = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.CreationDate"))
                    {
                        PropertyIdentifier = 31,
                        Width = 21,
                        DataType = ShellColumnDataType.DateAndTime,
                        DefaultVisible = false
                    };

                    var dateCol     = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Date"))
                    {
                        PropertyIdentifier = 34,
                        Width = 21,
                        DataType = ShellColumnDataType.DateAndTime
                    };

                    var authorCol   = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Author"))
                    {
                        PropertyIdentifier = 30,
                        Width = 13
                    };

                    var guidCol     = new ShellColumn("Guid")
                    {
                        PropertyIdentifier = 39,
                        Width = 13,
                        DefaultVisible = false
                    };

                    // The indices are name 0, version 1, size 2, progress 3, type 4, cdate 5, date
                    // 6, author 7, guid 8. Version and size are swapped relative to the history
                    // set, so index-based code cannot share positions between the two sets.
                    folderFileColumns = new []
                        {
                            nameCol,
                            versionCol,
                            sizeCol,
                            progressCol,
                            typeCol,
                            cdateCol,
                            dateCol,
                            authorCol,
                            guidCol
                        };
                }

                return folderFileColumns;
            }
        }

        public ShellColumn[] GroupColumns
        {
            get
            {
                if (groupColumns == null)
                {
                    // Unlike the other two sets, this name header comes from the "Column.Name"
                    // localized string.
                    var nameCol     = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Name"))
                    {
                        FormatIdentifier = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC"),
                        PropertyIdentifier = 10
                    };

                    // Author and group type are the only columns in this file given a
                    // CategorizerType, here String. Most columns in this set leave Width unset.
                    var authorCol   = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Author"))
                    {
                        PropertyIdentifier = 30,
                        CategorizerType = CategorizerType.String
                    };

                    // Same identifier (31) and data type as the folder/file creation date, and
                    // likewise hidden by default, but with no explicit width.
                    var cdateCol    = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.CreationDate"))
                    {
                        PropertyIdentifier = 31,
                        DataType = ShellColumnDataType.DateAndTime,
                        DefaultVisible = false
                    };

                    var descCol     = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Description"))
                    {
                        PropertyIdentifier = 32
                    };

                    var grouptypeCol = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.GroupType"))
                    {
                        PropertyIdentifier = 33,
                        CategorizerType = CategorizerType.String,
                        DefaultVisible = false
                    };

                    var dateCol     = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Date"))
                    {
                        PropertyIdentifier = 34,
                        DataType = ShellColumnDataType.DateAndTime
                    };

                    var commentCol  = new ShellColumn(Com.EltaNex.Common.Localization.LocalizedString.Get("Column.Comment"))
                    {
                        PropertyIdentifier = 37,
                        Width = 13
                    };
                    // Here the array follows the declaration order, which puts the identifiers in
                    // ascending order: 10, 30, 31, 32, 33, 34, 37.
                    groupColumns = new []
                        {
                            nameCol,
                            authorCol,
                            cdateCol,
                            descCol,
                            grouptypeCol,
                            dateCol,
                            commentCol
                        };
                }

                // Returns the cached group set, so every caller shares one array instance.
                return groupColumns;
            }
        }
        #endregion
        #endregion
    }
}
