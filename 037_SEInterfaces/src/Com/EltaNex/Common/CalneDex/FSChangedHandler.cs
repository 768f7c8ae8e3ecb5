/*
 * Callback type for FSChanged, receiving the changed object and its arguments.
 */
namespace Com.EltaNex.Common.CalneDex
{
    public delegate void FSChangedHandler(IFSChangable sender, FSChangedArgs args);
}
