/*
 * Holds display data for one shared file: its name, full path and a size text joined from the
 * number and unit that ConvertByteSize fills through ref parameters, plus its own DeleteCommand.
 */
using Reactive.Bindings;
using System.IO;

namespace HomeBox2Client
{
    public class SharedFileInfo
    {
        public string Name { get; }
        public string Size { get; }
        public string FullPath {  get; }
        public ReactiveCommand DeleteCommand { get; } = new ReactiveCommand();

        public SharedFileInfo(System.IO.FileInfo info)
        {
            Name = info.Name;
            FullPath = info.FullName;
            string size = "";
            string unit = "";

            FileInfo.ConvertByteSize(info.Length, ref size, ref unit);
            Size = size + unit;
        }
    }
}
