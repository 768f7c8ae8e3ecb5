/*
 * Dialog callback that takes button infos and an aligned message and returns an object result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SEInterfaces.UILogic {
    public delegate object OpenSEDialogBoxCallBack(IList<DialogBoxButtonInfo> buttonInfos, String message, ContentAlignment  messageAlign);
}
