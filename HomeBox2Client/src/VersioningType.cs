namespace HomeBox2Client
{
    /// <summary>
    /// How a file keeps its revisions. Disabled comes first, so it is the default value.
    /// </summary>
    public enum VersioningType
    {
        Disabled,
        KeepByNumber,
        KeepByDate,
        KeepAll,
    }
}
