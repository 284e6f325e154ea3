namespace HomeBox2Client
{
    /// <summary>
    /// The signed-in user's kind, from the server's "userType".
    /// </summary>
    public enum UserType
    {
        User,
        Administrator,
    }
}
