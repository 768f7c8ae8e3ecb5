namespace CeLib.SQLServer
{
    /// <summary>
    /// Action asked of a service through ServiceProcessHelper.ExecuteAction.
    /// </summary>
    public enum ServiceAction
    {
        START
    }
}
