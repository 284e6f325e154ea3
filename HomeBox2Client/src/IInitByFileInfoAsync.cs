using System.Threading.Tasks;

namespace HomeBox2Client
{
    /// <summary>
    /// A view that loads what it shows for a file.
    /// </summary>
    public interface IInitByFileInfoAsync
    {
        Task InitAsync(FileInfo fileInfo);
    }
}
