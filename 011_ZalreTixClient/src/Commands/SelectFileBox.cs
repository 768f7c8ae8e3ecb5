/*
 * Adds to FileBox a multiselect flag and the array of chosen file names, which subclasses fill in
 * through the protected field.
 */
using System.Windows.Forms;
namespace ZalreTix.Client.Commands
{
    public abstract class SelectFileBox : FileBox
    {
        private bool multiselect = false;

        protected string[] fileNames = null;

        public SelectFileBox(string defaultExt, string title)
            : base(defaultExt, title)
        {

        }
        public bool Multiselect
        {
            get { return multiselect; }
            set
            {
                multiselect = value;
            }
        }

        /// <summary>
        /// Returns the field itself, which is null until a subclass assigns it.
        /// </summary>
        public string[] FileNames
        {
            get
            {
                return fileNames;
            }
        }

    }
}
