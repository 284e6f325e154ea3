namespace HomeBox2Client
{
    /// <summary>
    /// A view that says whether its user may change what it shows.
    /// </summary>
    public interface ICanUpdate
    {
        bool CanUpdate { get; set; }
    }
}
