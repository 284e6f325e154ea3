/*
 * Represents a local file or folder path that may lie on a mapped network drive, and fetches its
 * metadata from a server. The constructor resolves the path to UNC form with WNetGetUniversalName.
 * It takes the host name and the part after "\docs\" from that UNC to pick a HomeBoxInfo and build
 * the escaped server path. It then records whether a file or a directory exists there. InitAsync
 * fills ItemId and the Can* flags from the details. The Get*Async methods load through HomeBoxInfo
 * once and keep each result until ClearCache.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Media;
using IOPath = System.IO.Path;

namespace HomeBox2Client
{
    public class FileInfo
    {
        /// <summary>
        /// Captures the text after the two leading backslashes, up to the first '@' or backslash.
        /// Example: \\srv@SSL\DavWWWRoot\docs\a\b.txt gives host "srv".
        /// </summary>
        private static readonly Regex getHostNameFromUNCRegex = new Regex(@"^\\\\([^@\\]+)", RegexOptions.Compiled);
        private static readonly Regex getFilePathFromUNCRegex = new Regex(@"^\\\\[^@\\]+@SSL(@\d{1,3})?(\\DavWWWRoot)?\\docs\\(?<filePath>.+)$", RegexOptions.Compiled);

        public HomeBoxInfo HomeBoxInfo { get; }
        public string LocalPath { get; }
        public string UNCPath { get; }
        public string FilePath { get; }
        public System.IO.FileSystemInfo File { get; }
        public bool IsFile { get; }
        public bool Exist { get; }
        public bool IsReady { get; private set; }
        public bool IsDefaultFile { get; }
        public int ItemId { get; private set; }

        private FolderInfo parent;
        public FolderInfo Parent
        {
            get
            {
                // Built on first access and then kept. For a file this is the containing
                // directory, and for a folder it is the parent directory. It reads File, so it
                // needs a path that existed when this object was built.
                if (this.parent is null)
                {
                    var parent = this.IsFile
                        ? ((System.IO.FileInfo)this.File).Directory
                        : ((System.IO.DirectoryInfo)this.File).Parent;
                    this.parent = new FolderInfo(parent.FullName);
                }
                return this.parent;
            }
        }

        public Reactive.Bindings.ReactiveProperty<bool> IsLocked { get; } = new Reactive.Bindings.ReactiveProperty<bool>();
        public bool CanRead { get; private set; }
        public bool CanWrite { get; private set; }
        public bool CanAdminister { get; private set; }

        public FileInfo(string path)
        {
            this.LocalPath = path;
            // GetUniversalName gives null for a path that is not on a network drive. The two
            // helpers then return "" for both host and file path.
            this.UNCPath = GetUniversalName(path);
            this.HomeBoxInfo = HomeBoxInfo.GetHomeBoxInfoByHostName(GetHostNameFromUNC(this.UNCPath));
            this.FilePath = EscapeFilePath(GetFilePathFromUNC(this.UNCPath));
            // True when the server path has a single segment: "a.txt" gives true and "a/b.txt"
            // gives false. An empty FilePath also gives true.
            this.IsDefaultFile = !this.FilePath.Contains('/');

            {
                // A file is checked first, then a directory. If neither exists, File stays null
                // and IsFile stays false.
                var fileInfo = new System.IO.FileInfo(path);
                if (fileInfo.Exists)
                {
                    this.File = fileInfo;
                    this.IsFile = true;
                    this.Exist = true;
                    return;
                }
            }
            {
                var dirInfo = new System.IO.DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    this.File = dirInfo;
                    this.IsFile = false;
                    this.Exist = true;
                    return;
                }
            }
            this.Exist = false;
        }

        /// <summary>
        /// Percent-encodes five characters inside each '/'-separated segment, leaving the
        /// separators intact. Example: "x,y/p#1" becomes "x%2cy/p%231".
        /// </summary>
        private static string EscapeFilePath(string filePath)
        {
            var segments = filePath.Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = segments[i].Replace(",", "%2c");
                segments[i] = segments[i].Replace(";", "%3b");
                segments[i] = segments[i].Replace("#", "%23");
                segments[i] = segments[i].Replace("{", "%7b");
                segments[i] = segments[i].Replace("}", "%7d");
            }
            return string.Join("/", segments);
        }

        /// <summary>
        /// For a path that does not exist, this returns true without loading anything, so IsReady
        /// stays false. It returns false when the store info fails to initialize or the details
        /// request fails.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            if (!this.Exist)
                return true;
            if (!await this.HomeBoxInfo.InitAsync())
                return false;

            {
                var data = await this.GetDetailsAsync();
                if (data is null)
                    return false;
                this.ItemId = data.TryGetValue("itemId", this.ItemId);
                var perm = data["accessPermission"];
                this.CanRead = perm.TryGetValue("canRead", this.CanRead);
                this.CanWrite = perm.TryGetValue("canUpdate", this.CanWrite);
                this.CanAdminister = perm.TryGetValue("canAdminister", this.CanAdminister);
            }

            // IsReady becomes true only here, after the details were read, so both early returns
            // above leave it false.
            this.IsReady = true;
            return true;
        }

        /// <summary>
        /// Drops every cached server answer, so the next Get*Async call requests it again. IsLocked
        /// and the values set by InitAsync are not reset.
        /// </summary>
        public virtual void ClearCache()
        {
            this.detailsCache = null;
            this.thumbnailCache = null;
            this.permissionsCache = null;
            this.notificationCache = null;
            this.indicesCache = null;
            this.allIndicesCache = null;
            this.revisionsCache = null;
            this.usersCache = null;
        }

        private JToken detailsCache;
        /// <summary>
        /// A successful answer is kept, with the shell's type name of the local path added as
        /// typeOfFile. IsLocked is refreshed only when details are fetched, so it keeps its old
        /// value until ClearCache.
        /// </summary>
        public async Task<JToken> GetDetailsAsync()
        {
            if (this.detailsCache is null)
            {
                var details = await this.HomeBoxInfo.GetDetailsAsync(this);
                // A failed request gives null, which is not cached.
                if (details is null)
                    return null;
                details["typeOfFile"] = getTypeOfFile(LocalPath);
                this.IsLocked.Value = details.TryGetValue("locked", this.IsLocked.Value);
                this.detailsCache = details;
            }
            return this.detailsCache;
        }

        private ImageSource thumbnailCache;
        /// <summary>
        /// The local shell thumbnail is tried first, and the server is asked only when that gives
        /// null.
        /// </summary>
        public async Task<ImageSource> GetThumbnailAsync()
        {
            if (this.thumbnailCache is null)
            {
                this.thumbnailCache = getIconOfFile(this.LocalPath);
            }
            if (this.thumbnailCache is null)
            {
                this.thumbnailCache = await this.HomeBoxInfo.GetThumbnailAsync(this);
            }
            return this.thumbnailCache;
        }

        /// <summary>
        /// These getters treat null as not loaded. If the wanted field comes back null, the request
        /// is made again on the next call.
        /// </summary>
        private JToken permissionsCache;
        public async Task<JToken> GetPermissionsAsync()
        {
            if (this.permissionsCache is null)
            {
                var data = await this.HomeBoxInfo.GetPermissionsAsync(this);
                this.permissionsCache = data["permissions"];
            }
            return this.permissionsCache;
        }

        private JToken notificationCache;
        public async Task<JToken> GetNotificationsAsync()
        {
            if (this.notificationCache is null)
            {
                var data = await this.HomeBoxInfo.GetNotificationsAsync(this);
                this.notificationCache = data["notifications"];
            }
            return this.notificationCache;
        }

        private JToken indicesCache;
        public async Task<JToken> GetIndicesAsync()
        {
            if (this.indicesCache is null)
            {
                var data = await this.HomeBoxInfo.GetIndicesAsync(this);
                this.indicesCache = data["indexes"];
            }
            return this.indicesCache;
        }

        private JToken allIndicesCache;
        public async Task<JToken> GetAllIndicesAsync()
        {
            if (this.allIndicesCache is null)
            {
                // Calls the overload that takes no file and keeps its indexDefinitions field,
                // unlike GetIndicesAsync, which keeps this item's indexes.
                var data = await this.HomeBoxInfo.GetIndicesAsync();
                this.allIndicesCache = data["indexDefinitions"];
            }
            return this.allIndicesCache;
        }

        private JToken revisionsCache;
        public async Task<JToken> GetRevisionsAsync()
        {
            if (this.revisionsCache is null)
            {
                this.revisionsCache = await this.HomeBoxInfo.GetRevisionsAsync(this);
            }
            return this.revisionsCache;
        }

        private JToken usersCache;
        public async Task<JToken> GetUsersAsync()
        {
            if (this.usersCache is null)
            {
                // The users come from the role whose id GetEveryoneRoleIdAsync returns, so the two
                // calls must run in this order.
                var id = await this.HomeBoxInfo.GetEveryoneRoleIdAsync();
                this.usersCache = await this.HomeBoxInfo.GetChildUsersOfRoleAsync(id);
            }
            return this.usersCache;
        }

        /// <summary>
        /// The finally block runs as soon as the Task is returned, not when it completes.
        /// UsePathToItemId is therefore false only for the part of GetAuditHistoriesAsync that runs
        /// before it first yields; after that, the shared setting is restored.
        /// </summary>
        public Task<JToken> GetAuditHistoriesAsync(int countPerPage, int pageNumber, int operatorUserId, DateTime? operatedTimeFrom, DateTime? operatedTimeTo)
        {
            var savedUsePathToItemId = this.HomeBoxInfo.UsePathToItemId;
            try
            {
                this.HomeBoxInfo.UsePathToItemId = false;
                return this.HomeBoxInfo.GetAuditHistoriesAsync(this, countPerPage, pageNumber, operatorUserId, operatedTimeFrom, operatedTimeTo);
            }
            finally
            {
                this.HomeBoxInfo.UsePathToItemId = savedUsePathToItemId;
            }
        }

        /// <summary>
        /// A null path, as GetUniversalName gives off the mapped drive, matches nothing and gives "".
        /// </summary>
        public static string GetHostNameFromUNC(string unc)
            => getHostNameFromUNCRegex.Match(unc ?? "").Groups[1].Value;
        /// <summary>
        /// Returns "" when the UNC does not match. Backslashes are turned into '/' so the result
        /// uses the separator that EscapeFilePath splits on.
        /// </summary>
        public static string GetFilePathFromUNC(string unc)
            => getFilePathFromUNCRegex.Match(unc ?? "").Groups["filePath"].Value.Replace('\\', '/');

        private static readonly int kilo = 1024;
        private static readonly string[] units = { "B", "KB", "MB", "GB", "TB" };
        /// <summary>
        /// Keeps dividing by 1024 until the next step would give less than one, and returns both
        /// results through the ref arguments. Example: 1536 gives "1.5" and "KB", and 500 gives
        /// "500.0" and "B".
        /// </summary>
        public static void ConvertByteSize(long size, ref string converted, ref string unit)
        {
            long div = 1L;
            long nextDiv = kilo;
            for (int i = 0; i < units.Length; i++)
            {
                unit = units[i];
                if(size / nextDiv < 1L)
                {
                    break;
                }
                div = nextDiv;
                nextDiv *= kilo;
            }
            converted = string.Format("{0:#,0.0}", (float)size / div);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, int uFlags);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            int iIcon;
            int dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        protected static string getTypeOfFile(string path)
        {
            var info = new SHFILEINFO();
            // A zero return from the shell call gives null. Otherwise the type name written into
            // the structure is returned.
            if (SHGetFileInfo(path, 0, ref info, Marshal.SizeOf(info), 1024) == IntPtr.Zero)
                return null;
            return info.szTypeName;
        }

        public static ImageSource getIconOfFile(string path)
        {
            return FileThumbnailExtractor.GetThumbnail(path, 256, 256, ThumbnailType.Any);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct REMOTE_NAME_INFO
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpUniversalName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpConnectionName;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpRemainingPath;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetUniversalName(string lpLocalPath, int dwInfoLevel, IntPtr lpBuffer, ref int lpBufferSize);
        /// <summary>
        /// Allocates a buffer and calls WNetGetUniversalName. On result 234 it frees the buffer and
        /// retries with the size the call wrote back into bufferSize. Any other nonzero result
        /// frees the buffer and throws. On success the caller owns the buffer and must free it with
        /// FreeCoTaskMem.
        /// </summary>
        private static IntPtr getUniversalNameInfo(string localPath, bool remoteInfoLevel = false)
        {
            var buffer = IntPtr.Zero;
            int bufferSize = 256;
            int infolevel = remoteInfoLevel ? 2 : 1;

            int result = 0;
            do
            {
                buffer = Marshal.AllocCoTaskMem(bufferSize);
                result = WNetGetUniversalName(localPath, infolevel, buffer, ref bufferSize);
                if (result == 234)
                    Marshal.FreeCoTaskMem(buffer);
            } while (result == 234);

            if (result != 0)
            {
                Marshal.FreeCoTaskMem(buffer);
                throw new System.ComponentModel.Win32Exception(result);
            }

            return buffer;
        }

        public static string GetUniversalName(string localPath)
        {
            var buffer = IntPtr.Zero;
            try
            {
                buffer = getUniversalNameInfo(localPath);
                // The buffer starts with a pointer to the universal name string, which is copied
                // before finally frees the buffer. A Win32 error gives null instead.
                return Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer));
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return null;
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }
    }
}
