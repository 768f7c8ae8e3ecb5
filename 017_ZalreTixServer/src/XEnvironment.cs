namespace ZalreTix.Server
{
    using System;
    using System.IO;
    using Com.EltaNex.Common.ToolBox;

    /// <summary>
    /// Global environment
    /// </summary>
    internal class XEnvironment
    {
        /// <summary>
        /// The type
        /// </summary>
        public enum XType
        {
            /// <summary>
            /// Group Type
            /// </summary>
            Group,

            /// <summary>
            /// Folder Type
            /// </summary>
            Folder,

            /// <summary>
            /// Document Type
            /// </summary>
            Document
        }

        /// <summary>
        /// Check the name and path of object
        /// </summary>
        /// <param name="parentFullPath">The full path of the parent</param>
        /// <param name="name">The name of the object</param>
        /// <param name="objectType">The type of object</param>
        public static void CheckNameAndPath(string parentFullPath, string name, XType objectType)
        {
            // Both inputs are normalised before they are checked.
            name = StringUtilities.Genuine(name);
            parentFullPath = StringUtilities.Genuine(parentFullPath);

            // check name
            CheckName(name, objectType);

            // check length
            if (objectType == XType.Document)
            {
                // Constructing FileInfo or DirectoryInfo throws for paths that are too long or
                // malformed; the object itself is discarded.
                new FileInfo(Path.Combine(parentFullPath, name));
            }
            else
            {
                new DirectoryInfo(Path.Combine(parentFullPath, name));
            }
        }

        /// <summary>
        /// Check the specified name for invalid character
        /// </summary>
        /// <param name="name">The name to check</param>
        /// <param name="type">The type of object</param>
        public static void CheckName(string name, XType type)
        {
            name = StringUtilities.Genuine(name);

            if (string.IsNullOrEmpty(name))
            {
                // An empty name is reported as ArgumentNullException, after normalisation.
                throw new ArgumentNullException("name");
            }

            if (!StringUtilities.IsValidFileName(name))
            {
                // The message is a resource key chosen by object type, not display text.
                throw new Exception(GetErrorMessage(type));
            }
        }

        /// <summary>
        /// Get the description error for an invalid type of document
        /// </summary>
        /// <param name="type">The type of error</param>
        /// <returns>The description of the error for a type</returns>
        private static string GetErrorMessage(XType type)
        {
            switch (type)
            {
                case XType.Document:
                    return "Message.document_name_invalid";

                case XType.Folder:
                    return "Message.dir_name_invalid";

                case XType.Group:
                    return "Message.group_name_invalid";

                default:
                    // This branch is reached only by a value outside the declared enum members.
                    return "invalid_name";
            }
        }
    }
}
