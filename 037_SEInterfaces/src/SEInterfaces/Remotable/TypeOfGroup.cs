namespace SEInterfaces.Remotable
{
    /// <summary>
    /// Explicit values start at one, so zero is not a member.
    /// </summary>
    public enum TypeOfGroup
    {
        /// <summary>
        /// Used as a filter value for GetKnownGroups.
        /// </summary>
        IsMemberOf = 1,
        IsRevoked = 2,
        // names the callers of the other generation use
        ClientServerAndCheckOut = PUBLIC | NOT_PUBLIC,
        // flags 036's RemoteGroupService tests
        PUBLIC = 4,
        NOT_PUBLIC = 8
    }
}
