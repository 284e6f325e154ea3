using Pritetia.Common;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace HomeBox2Client
{
    public partial class App : Application
    {
        /// <summary>
        /// Followed by paths, opens the guest-sharing window on them.
        /// </summary>
        public const string ShareOption = "--share";

        /// <summary>
        /// "--share" and paths open the guest-sharing window; one path opens its property window;
        /// with no path, as at sign-in ("--startup"), there is nothing to show.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The elevated relaunch that StartupShortcut makes only changes the startup setting.
            if (StartupShortcut.ParseArgsForShortcut(e.Args))
            {
                Shutdown();
                return;
            }
            Locale.SetupLocale();

            if (e.Args.FirstOrDefault() == ShareOption)
            {
                new GuestSharingWindow(e.Args.Skip(1)).Show();
                return;
            }
            var path = e.Args.FirstOrDefault(a => a != "--startup");
            if (path == null)
            {
                Shutdown();
                return;
            }
            await showPropertiesAsync(path);
        }

        /// <summary>
        /// A window whose tabs are the item's presenters; each one's Cancel closes it.
        /// </summary>
        private async Task showPropertiesAsync(string path)
        {
            var info = Directory.Exists(path) ? new FolderInfo(path) : new FileInfo(path);
            if (!info.Exist || !await info.InitAsync())
            {
                ShowMessageBox(info.Exist ? HomeBox2Client.Properties.Resources.MsgConnectionFailed : HomeBox2Client.Properties.Resources.MsgPathNotFound, path);
                Shutdown();
                return;
            }
            var isAdministrator = info.HomeBoxInfo.IsAdministrator;
            var canWrite = info.CanWrite || isAdministrator;
            var canAdminister = info.CanAdminister || isAdministrator;

            var tabs = new TabControl();
            var window = new Window { Title = info.File.Name, Content = tabs, Width = 560, Height = 600 };
            void add(string header, ICanUpdate presenter, bool canUpdate)
            {
                presenter.CanUpdate = canUpdate;
                tabs.Items.Add(new TabItem { Header = header, Content = presenter });
            }
            add("Details", new DetailPresenter { CancelCommand = window.Close }, canWrite || canAdminister);
            add("Permissions", new PermissionPresenter { CancelCommand = window.Close }, canAdminister);
            add("Notifications", new NotificationPresenter { CancelCommand = window.Close }, canAdminister);
            add("Indexes", new IndexPresenter { CancelCommand = window.Close }, canWrite);
            if (info.IsFile)
            {
                add("Versions", new VersioningPresenter { CancelCommand = window.Close }, canWrite);
            }
            window.Show();

            await Task.WhenAll(tabs.Items.Cast<TabItem>().Select(tab => info is FolderInfo folder
                ? ((IInitByFolderInfoAsync)tab.Content).InitAsync(folder)
                : ((IInitByFileInfoAsync)tab.Content).InitAsync(info)));
        }

        /// <summary>
        /// The program's settings: HomeBox2Client.ini in the program's configuration folder.
        /// </summary>
        public static string IniFilePath => Path.Combine(Hb2Config.AppConfigFolder, "HomeBox2Client.ini");

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// A value of the ini file; a missing file, section or key gives "".
        /// </summary>
        public static string ReadIniFile(string section, string key)
        {
            var value = new StringBuilder(2048);
            GetPrivateProfileString(section, key, "", value, value.Capacity, IniFilePath);
            return value.ToString();
        }

        public static MessageBoxResult ShowMessageBox(string format, params object[] args)
        {
            return MessageBox.Show(string.Format(format, args));
        }

        public static MessageBoxResult ShowYesNoMessageBox(string message)
        {
            return MessageBox.Show(message, "", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static MessageBoxResult ShowOkCancelMessageBox(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }
    }
}
