/*
 * Abstract text-input prompt whose title, message and optional buttons are fixed at construction.
 * MaxLength defaults to 255 and is settable, and a subclass's ShowDialog exposes the typed value
 * through InputText.
 */
using System.Collections.Generic;

namespace ZalreTix.Client.Commands
{
#region PromptMessage

public abstract class PromptMessage
{
#region Constructors

public PromptMessage(string title, string message, IList<UIButton> btns)
{
    this.title = title;
    this.message = message;
    // When btns is null the readonly field is never assigned, so Buttons returns null.
    if (btns != null)
        this.buttons = btns;
}

#endregion


#region Properties

public int MaxLength
{
    get { return this.maxLength; }
    set { this.maxLength = value; }
}

public IList<UIButton> Buttons
{
    get { return this.buttons; }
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

public abstract string InputText { get; }

#endregion

#region Fields

private int maxLength = 255;
private readonly string title;
private readonly string message;
private readonly IList<UIButton> buttons;

#endregion
}

#endregion
}
