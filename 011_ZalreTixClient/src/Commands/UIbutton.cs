/*
 * Describes one dialog button by its image name, text, default flag, size and enabled state, and
 * offers static preset buttons. Each preset getter builds a new instance on every read. Setting
 * Width or Enabled on one result therefore never affects another caller or dialog. Of all the
 * presets, only ButtonOK and ButtonCancel name an image.
 */
namespace ZalreTix.Client.Commands
{
public class UIButton
{
#region Constructors

/// <summary>
/// Creates a button that is not the default.
/// </summary>
public UIButton(string imageName, string text)
    : this(imageName, text, false)
{
}

/// <summary>
/// IsDefault, ImageName and Text are fixed here; only Width, Height and Enabled can change
/// afterwards.
/// </summary>
public UIButton(string imageName, string text, bool isDefault)
{
    this.imageName = imageName;
    this.text = text;
    this.isDefault = isDefault;
}

#endregion


/// <summary>
/// This preset and the ones through ActivateLicense use no image and keep the default 105×24 size,
/// except ButtonOK and ButtonCancel, which name an image.
/// </summary>
public static UIButton ButtonUndoAll
{
    get
    {
        var result = new UIButton(string.Empty, "Button.UndoAll");
        return result;
    }
}

public static UIButton ButtonSyncLater
{
    get
    {
        var result = new UIButton(string.Empty, "Button.SyncLater");
        return result;
    }
}

public static UIButton ButtonSyncNow
{
    get
    {
        var result = new UIButton(string.Empty, "Button.SyncNow");
        return result;
    }
}

public static UIButton ButtonOK
{
    get
    {
        var result = new UIButton("image.OK", "Button.OK");
        return result;
    }
}

public static UIButton YesAndArchive
{
    get
    {
        var result = new UIButton(string.Empty, "Button.YesAndArchive");
        return result;
    }
}

public static UIButton ButtonReadOnly
{
    get
    {
        // The text here is "Button.Readonly" with a lower-case o, unlike the property name.
        var result = new UIButton(string.Empty, "Button.Readonly");
        return result;
    }
}

public static UIButton ButtonWrite
{
    get
    {
        var result = new UIButton(string.Empty, "Button.Write");
        return result;
    }
}

public static UIButton ButtonCheckout
{
    get
    {
        var result = new UIButton(string.Empty, "Button.Checkout");
        return result;
    }
}

public static UIButton ButtonCancel
{
    get
    {
        var result = new UIButton("image.Cancel", "Button.Cancel");
        return result;
    }
}

/// <summary>
/// Same Text as ButtonCancel but with an empty image name; both keep the default size.
/// </summary>
public static UIButton ButtonCancel0
{
    get
    {
        var result = new UIButton(string.Empty, "Button.Cancel");
        return result;
    }
}

public static UIButton ButtonUpgrade
{
    get
    {
        var result = new UIButton(string.Empty, "Button.Upgrade");
        return result;
    }
}

public static UIButton ActivateLicense
{
    get
    {
        var result = new UIButton(string.Empty, "Button.ActivateLicense");
        return result;
    }
}

/// <summary>
/// Narrow variant: Width is 60 instead of 105, Height stays 24 and there is no image. The same
/// holds for ButtonSkip, ButtonSkipAll, ButtonStop, ButtonYesAll and ButtonNo0.
/// </summary>
public static UIButton ButtonYes0
{
    get
    {
        var result = new UIButton("", "Button.Yes")
                     {
                         Width = 60
                     };
        return result;
    }
}

public static UIButton ButtonSkip
{
    get
    {
        var result = new UIButton("", "Button.Skip")
                     {
                         Width = 60
                     };
        return result;
    }
}

public static UIButton ButtonSkipAll
{
    get
    {
        var result = new UIButton("", "Button.SkipAll")
                     {
                         Width = 60
                     };
        return result;
    }
}

public static UIButton ButtonStop
{
    get
    {
        // The text is "Button.FindStop", not "Button.Stop".
        var result = new UIButton("", "Button.FindStop")
                     {
                         Width = 60
                     };
        return result;
    }
}

public static UIButton ButtonYesAll
{
    get
    {
        // The text is "Button.YesForAll".
        var result = new UIButton("", "Button.YesForAll")
                     {
                         Width = 60
                     };
        return result;
    }
}

/// <summary>
/// Default-size preset with no image, like ButtonClose below it.
/// </summary>
public static UIButton ButtonConinue
{
    get
    {
        var result = new UIButton("", "Button.Continue");
        return result;
    }
}
public static UIButton ButtonClose
{
    get
    {
        var result = new UIButton("", "Button.Close");
        return result;
    }
}

public static UIButton ButtonNo0
{
    get
    {
        var result = new UIButton("", "Button.No")
                     {
                         Width = 60
                     };
        return result;
    }
}


#region Properties

/// <summary>
/// Defaults to 105; the narrow presets set 60 through an object initializer after the constructor
/// runs.
/// </summary>
public int Width
{
    get { return this.width; }
    set { this.width = value; }
}

/// <summary>
/// Defaults to 24, and no preset changes it.
/// </summary>
public int Height
{
    get { return this.height; }
    set { this.height = value; }
}

public bool IsDefault
{
    get { return this.isDefault; }
}

public string ImageName
{
    get { return this.imageName; }
}

public string Text
{
    get { return this.text; }
}

/// <summary>
/// Starts true; each instance has its own value, so disabling one preset button leaves other
/// dialogs untouched.
/// </summary>
public bool Enabled
{
    get { return this.enabled; }
    set { this.enabled = value; }
}

#endregion


#region Fields
private bool enabled = true;
private int height = 24;
private int width = 105;
private readonly bool isDefault;
private readonly string imageName;
private readonly string text;

#endregion
}
}
