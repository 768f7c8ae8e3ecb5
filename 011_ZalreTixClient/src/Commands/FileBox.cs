/*
 * Abstract file-choice dialog that holds the settings a concrete ShowDialog reads (extension,
 * title, filter, start folder) and the FileName it writes back. The shown terminal and WinForms
 * versions set FileName only on success.
 */
using System;

namespace ZalreTix.Client.Commands
{
#region FileBox

public abstract class FileBox
{
#region Constructors

protected FileBox(string defaultExt, string title)
{
    // An empty string is rejected too, still with ArgumentNullException, so DefaultExt is never
    // empty when subclasses append or compare it.
    if (string.IsNullOrEmpty(defaultExt))
        throw new ArgumentNullException("defaultExt");

    this.defaultExt = defaultExt;
    this.title = title;
}

#endregion


#region Properties

public string Filter
{
    get { return this.filter; }
    set { this.filter = value; }
}

public string FileName
{
    get { return this.fileName; }
    protected set { this.fileName = value; }
}

public string DefaultExt
{
    get { return this.defaultExt; }
}

public string Title
{
    get { return this.title; }
}

public string InitialDirectory
{
    get { return this.initialDir; }
    set { this.initialDir = value; }
}

#endregion

#region Method

public abstract int ShowDialog(object state);

#endregion

#region Fields

/// <summary>
/// Starts as an empty string rather than null, so reading FileName before a successful dialog gives
/// "".
/// </summary>
private string fileName = string.Empty;
private string filter = string.Empty;
private readonly string defaultExt;
private readonly string title;

/// <summary>
/// Null means no start folder; the shown implementations test IsNullOrEmpty before applying it.
/// </summary>
private string initialDir = null;

#endregion
}

#endregion
}
