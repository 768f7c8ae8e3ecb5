/*
 * Bit flags that can be combined with |; None is 0, the others are 1, 2 and 4.
 */
using System;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace Com.DrareNor.Updater.Tasks
{
    [Flags]
    enum ApplyProcesFlags
    {
        None = 0,
        Backuped = 1,
        Created = 2,
        Updated = 4
    }

}
