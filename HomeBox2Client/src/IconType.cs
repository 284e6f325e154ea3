namespace HomeBox2Client
{
    /// <summary>
    /// The kind of a role or user entry; the JSON helpers match these names exactly.
    /// </summary>
    public enum IconType
    {
        Role,
        User,
        AdminUser,
        HiddenUser,
    }
}
