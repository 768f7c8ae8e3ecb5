/*
 * Abstract rename dialog that starts from a full path, a destination XFolder and a document flag.
 * A subclass's ShowDialog reports its result through the protected setters of FileName, FullPath
 * and DestinationFolder. Text and Message are left wholly to the subclass, while IsDocument stays
 * fixed.
 */
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.Commands
{
#region RenameFileBox

public abstract class RenameBox
{
#region Constructors

protected RenameBox(string fullPath, XFolder destinationFolder,bool isDocument)
{
    this.isDocument = isDocument;
    this.fullPath = fullPath;
    this.destinationFolder = destinationFolder;
}

#endregion

#region Properties

public string FullPath
{
    get { return fullPath; }
    protected set { fullPath = value; }
}

public XFolder DestinationFolder
{
    get { return this.destinationFolder; }
    protected set { this.destinationFolder = value; }
}


public abstract string Text { get; set; }
public abstract string Message { get; set; }

public string FileName
{
    get { return fileName; }
    protected set { fileName = value; }
}

public bool IsDocument
{
    get { return isDocument; }
}
#endregion

#region Method

public abstract int ShowDialog(object state);

#endregion

#region Fields

/// <summary>
/// Has no initializer, so FileName is null until a subclass sets it.
/// </summary>
private string fileName;
private string fullPath;

private XFolder destinationFolder;

private readonly bool isDocument;

#endregion
}

#endregion
}
