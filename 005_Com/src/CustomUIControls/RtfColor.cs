/*
 * Enumerates sixteen named colors, numbered from zero in declaration order, from Black to White.
 */
namespace CustomUIControls
{
    public enum RtfColor
    {
        Black,
        Maroon,
        Green,
        Olive,
        Navy,
        Purple,
        Teal,
        Gray,
        Silver,
        Red,
        Lime,
        Yellow,
        Blue,
        Fuchsia,
        Aqua,
        White
    }
}
