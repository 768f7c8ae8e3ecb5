/*
 * Enumerates steps with fixed values: None 0, Download 1, Update 2, StartApplication 3.
 */
using System.Security;
using System.Windows.Forms;

using Com.EltaNex.Common.Localization;
using Com.DrareNor.Updater.Utils;

namespace Com.DrareNor.Updater.Forms
{
    enum UpdateSteps
    {
        None = 0,
        Download = 1,
        Update = 2,
        StartApplication = 3,

    }
}
