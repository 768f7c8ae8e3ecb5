/*
 * Abstract base for a keyed question dialog. The constructor fixes the key, title and message as
 * read-only values. Each subclass supplies ShowDialog, and the meaning of its int result is left
 * to that subclass.
 */
namespace ZalreTix.Client.Commands
{
#region AskBox

public abstract class AskBox
{
#region Constructors

protected AskBox(string key, string title, string message)
{
    this.key = key;
    this.title = title;
    this.message = message;
}

#endregion


#region Properties

public string Key
{
    get { return this.key; }
}

public string Title
{
    get { return this.title; }
}

public string Message
{
    get { return this.message; }
}

#endregion


#region Method

public abstract int ShowDialog(object state);

#endregion


#region Fields

private readonly string key;
private readonly string title;
private readonly string message;

#endregion
}

#endregion
}
