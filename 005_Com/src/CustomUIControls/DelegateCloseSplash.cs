/*
 * Delegate with no parameters and no return value, used as a callback signature.
 */
namespace CustomUIControls
{
    public delegate void DelegateCloseSplash();
}
