/*
 * One row of a file's revision history, read from JSON into its revision number, the modifier's
 * display name, modification time, a readable size and the stored path. WriteFileWithDialog asks
 * for a local file name seeded from that path, fetches this revision's bytes through the file's
 * HomeBoxInfo and writes them out.
 */
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace HomeBox2Client
{
    public class RevisionsInfo : ViewModelBase
    {
        /// <summary>
        /// Splits the last path segment at its last dot: "/docs/report.v2.txt" gives "report.v2"
        /// and ".txt", while a segment without a dot, such as "/docs/README", does not match.
        /// </summary>
        static readonly Regex fileRegex = new Regex(@"([^/]+)(\.[^/]+)$", RegexOptions.Compiled);

        public int RevisionNumber { get; private set; }
        public ReactiveCommand RevertCommand { get; } = new ReactiveCommand();
        public ReactiveCommand DownloadCommand { get; } = new ReactiveCommand();
        public string UpdaterName { get; private set; }
        public DateTime UpdateTime { get; private set; }
        public string FileSize { get; private set; }
        public bool IsNewest { get; set; }

        string path = "";

        public RevisionsInfo(JToken json)
        {

            base.Init(json);
        }

        static readonly int kilo = 1024;

        /// <summary>
        /// GB is the largest unit, so any size of 1024 MB or more is shown in GB.
        /// </summary>
        static readonly string[] units = new[]
        {
            "B",
            "KB",
            "MB",
            "GB",
        };

        protected override void SetParams(JToken json)
        {
            path = json.TryGetValue("path", path);
            RevisionNumber = json.TryGetValue("revisionNumber", RevisionNumber);

            var fn = json.TryGetValue("modifierUserFirstName", "");
            var ln = json.TryGetValue("modifierUserFamilyName", "");
            UpdaterName = ConcatName(fn, ln);

            UpdateTime = json.TryGetValue("modifiedTime", UpdateTime);
            // A missing size becomes 0 and is shown as "0B".
            var fs = json.TryGetValue("fileSize", 0);
            FileSize = convertByteSize(fs);
        }

        public async Task<bool> WriteFileWithDialog(FileInfo fileInfo)
        {
            // An empty path, or a last segment without a dot, fails here before any dialog opens.
            var m = fileRegex.Match(path);
            if (!m.Success)
            {
                //basename、拡張子がみつからないエラー
                return false;
            }

            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = m.Groups[1].Value;
            dlg.DefaultExt = m.Groups[2].Value;
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                // Bytes are fetched only after the user confirms a file name, and on null the
                // chosen file is never opened, so nothing is created on disk.
                var bytes = await fileInfo.HomeBoxInfo.GetFileByRevision(fileInfo, RevisionNumber);
                if(bytes == null)
                {
                    App.ShowMessageBox(Properties.Resources.MsgDownloadFaild);
                    return false;
                }

                using (var stream = dlg.OpenFile())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The loop moves up a unit while the integer quotient is at least 1: 1,500,000 passes 1024
        /// and 1,048,576 but not 1,073,741,824, so it divides by 1,048,576 and "#,0" rounds 1.43 to
        /// "1MB"; 2048 gives "2KB".
        /// </summary>
        static string convertByteSize(int size)
        {
            long denominator = 1;
            long top = kilo;
            string unit = "";
            for (int i = 0; i < units.Length; i++)
            {
                unit = units[i];

                if ((size / top) < 1)
                {
                    break;
                }

                denominator = top;
                top *= kilo;
            }

            return $"{(size / (float)denominator):#,0}{unit}";
        }
    }

}
