using System.Threading.Tasks;

namespace HomeBox2Client
{
    /// <summary>
    /// A view that loads what it shows for a folder.
    /// </summary>
    public interface IInitByFolderInfoAsync
    {
        Task InitAsync(FolderInfo folderInfo);
    }
}
