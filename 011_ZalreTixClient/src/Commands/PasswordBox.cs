/*
 * Abstract password dialog with two entry modes, ShowDialog and ShowNewPasswordDialog. The value
 * typed in is exchanged through the read-write Password property.
 */
namespace ZalreTix.Client.Commands
{
#region PasswordBox

public abstract class PasswordBox
{
#region Constructors

protected PasswordBox()
{
}

#endregion

#region Properties

public string Password { get; set; }
public PromptFactory Prompt { get; set; }

public virtual string Message { get; set; }

#endregion

#region Method

public abstract int ShowDialog(object state);
public abstract int ShowNewPasswordDialog(object state);

#endregion
}

#endregion
}
