/*
 * Gives the shape of a handler called by method name, taking named inputs and returning named
 * outputs through an out dictionary.
 */
namespace SEInterfaces.Remotable
{
    using System.Collections.Generic;

    public enum RemoteMethodName
    {
        Toto
    }

    public delegate void RemoteMethodHandleDelegate(RemoteMethodName methodeName, Dictionary<string, object> input, out Dictionary<string, object> output);
}
