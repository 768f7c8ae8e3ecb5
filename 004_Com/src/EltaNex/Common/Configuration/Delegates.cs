/*
 * Signature for state-change notifications from configuration plugins, carrying a
 * StateChangedArgs.
 */
using System;

namespace Com.EltaNex.Common.Configuration
{
    public delegate void StateChangedHandler(Object sender, StateChangedArgs args);
}
