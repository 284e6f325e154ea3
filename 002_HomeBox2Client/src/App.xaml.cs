using Pritetia.Common;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace HomeBox2Client
{
    public partial class App : Application
    {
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
