/*
 * Error callback that gets an exception, an unexpected flag and extra string arguments.
 */
using System;

namespace SEInterfaces.UILogic
{
    public delegate void UIErrorTrappedCallBack(Exception ex, bool unexpected, params string[] args);
}
