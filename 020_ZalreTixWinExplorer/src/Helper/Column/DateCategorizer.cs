/*
 * Passes its folder and column straight to the base Categorizer and adds no behavior of its own.
 */
using GalleNia.EZNamespaceExtensions;

namespace ZalreTixWinExplorer.Helper.Column
{
    public class DateCategorizer : Categorizer
    {
        
        public DateCategorizer(NSEFolder parent, ShellColumn column) : base(parent, column)
        {

        }

       
    }
}
