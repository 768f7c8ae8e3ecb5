/*
 * Abstract message-box style dialog that carries its buttons, text, title and WinForms
 * MessageBoxIcon to a subclass's ShowDialog. All four values are fixed at construction and exposed
 * read-only.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalreTix.Client.Commands
{
#region InfoBox

public abstract class InfoBox
{
#region Constructors

protected InfoBox(IList<UIButton> buttons, string message, string title, MessageBoxIcon icon)
{
    // The caller's list reference is stored as given, so later changes to that list show through
    // Buttons.
    this.buttons = buttons;
    this.message = message;
    this.title = title;
    this.icon = icon;
}

#endregion


#region Properties

public IList<UIButton> Buttons
{
    get { return this.buttons; }
}

public string Message
{
    get { return this.message; }
}

public string Title
{
    get { return this.title; }
}

public MessageBoxIcon Icon
{
    get { return this.icon; }
}

#endregion


#region Method

public abstract int ShowDialog(object state);

#endregion


#region Fields

private readonly IList<UIButton> buttons;
private readonly string message;
private readonly string title;
private readonly MessageBoxIcon icon;

#endregion
}

#endregion
}
