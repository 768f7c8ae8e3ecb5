namespace SEInterfaces.UILogic
{
    /// <summary>
    /// A button offered by a dialog box opened through OpenSEDialogBoxCallBack.
    /// </summary>
    public class DialogBoxButtonInfo
    {
    }
}
