// Stand-in for OpenOffice's cli_basetypes: the UNO "any" value, the only type the product uses.
namespace uno
{
    public struct Any
    {
        readonly object value;

        public Any(object value)
        {
            this.value = value;
        }

        public object Value { get { return value; } }
    }
}
