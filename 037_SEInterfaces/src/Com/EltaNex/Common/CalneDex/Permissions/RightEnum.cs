namespace Com.EltaNex.Common.CalneDex.Permissions
{
    /// <summary>
    /// Rights checked on shared objects; ChangeRight governs editing the rights themselves.
    /// </summary>
    public enum RightEnum { Read, Write, Delete, ChangeRight }
}
