/*
 * Console version of the save box. It reads a file name, adds or checks the extension against
 * DefaultExt, and asks for confirmation. Only after that does it store FileName; it returns 0 for
 * OK and 1 otherwise.
 */
using System;
using System.IO;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Client.Commands
{
internal class TerminalSaveBox : FileBox
{
#region Constructors

public TerminalSaveBox(string defaultExt, string title)
    : base(defaultExt, title)
{
}

#endregion


#region Method

#region FileBox Members

public override int ShowDialog(object state)
{
    Console.Write("[{0}] Enter file name:",
                  LocalizedString.Get("Title.Archive"));
    string value = Console.ReadLine();
    string ext = Path.GetExtension(value);
    // With DefaultExt ".zip", "report" becomes "report.zip", "report.ZIP" is kept as typed, and
    // "report.txt" throws.
    if (string.IsNullOrEmpty(ext))
    {
        value += DefaultExt;
    }
    else if (!ext.Equals(DefaultExt, StringComparison.InvariantCultureIgnoreCase))
        throw new Exception("Invalid extension");

    Console.Write("Confirm (y/n) ?");
    // Only "y" or "Y" confirms; any other answer returns 1 and leaves FileName unchanged.
    if (Console.ReadLine().Equals("Y", StringComparison.InvariantCultureIgnoreCase))
    {
        this.FileName = value;
        return 0; //OK
    }

    return 1;
}

#endregion

#endregion
}
}
