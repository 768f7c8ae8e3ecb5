namespace ZalreTix.Client.Windows
{
    /// <summary>
    /// The client's dialogs: a form that can flash in the task bar (005's FlashForm).
    /// </summary>
    public class FlashableWindow : CustomUIControls.FlashForm
    {
    }
}
