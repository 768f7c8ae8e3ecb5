/*
 * Holds one menu entry's data in eight plain properties, each reading and writing its own private
 * field with no checks or conversion.
 */
using System;

namespace ZalreTix1_1
{
  public class MenuData
  {
    private bool alwaysVisible;
    private string icon;
    private string iconExtension;
    private string image;
    private string name;
    /// <summary>
    /// Typed as object, so the tag can hold any value, including null.
    /// </summary>
    private object tag;
    private string text;
    private string version;

    /// <summary>
    /// String here is the same type as the lowercase string used elsewhere.
    /// </summary>
    public String Version
    {
      get { return version; }
      set { version = value; }
    }

    public object Tag
    {
      get { return tag; }
      set { tag = value; }
    }

    /// <summary>
    /// Stays false until set, as a bool field defaults to false.
    /// </summary>
    public bool AlwaysVisible
    {
      get { return alwaysVisible; }
      set { alwaysVisible = value; }
    }

    public string IconExtension
    {
      get { return iconExtension; }
      set { iconExtension = value; }
    }

    public string Icon
    {
      get { return icon; }
      set { icon = value; }
    }

    public string Image
    {
      get { return image; }
      set { image = value; }
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public string Text
    {
      get { return text; }
      set { text = value; }
    }
  }
}
