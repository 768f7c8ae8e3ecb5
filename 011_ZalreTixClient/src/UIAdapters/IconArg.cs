namespace ZalreTix.Client.UIAdapters
{
    /// <summary>
    /// Argument of an icon
    /// </summary>
    public class IconArg
    {
        /// <summary>
        /// How the argument is to be read: embedded bitmap, embedded icon,
        /// file extension (like .jpg or .zip) or icon file
        /// </summary>
        private SEIconType iconType;

        /// <summary>
        /// The name of the right icon
        /// </summary>
        private object argument;

        /// <summary>
        /// Create's an equality comparison between obj and "this" instance
        /// since IconArg is a value object (like an immutable string), there is no need to override the "==="
        /// operator
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality compares icon type and argument; a null argument on this instance throws
            // here.
            if (obj == null) return false;
            IconArg ic = obj as IconArg;
            if (ic == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (iconType == ic.IconType
              && argument.Equals(ic.Argument)) return true;
            return false;
        }

        /// <summary>
        /// Defaults to the error bitmap, so an unset icon shows visibly rather than as nothing.
        /// </summary>
        public IconArg()
        {
            IconType = SEIconType.EmbededBitmap;
            Argument = "image.Error";
        }

        /// <summary>
        /// Copies by value, so later changes to the source do not reach this instance.
        /// </summary>
        public void Update(IconArg source)
        {
            IconType = source.iconType;
            Argument = source.Argument;
        }

        /// <summary>
        /// This constructor leaves IconType at the enum's default value.
        /// </summary>
        public IconArg(string argument)
        {
            Argument = argument;
        }

        public SEIconType IconType
        {
            get { return iconType; }
            set { iconType = value; }
        }

        public object Argument
        {
            get { return argument; }
            set { argument = value; }
        }
    }
}
