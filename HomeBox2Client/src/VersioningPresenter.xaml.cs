/*
 * Code-behind for the versioning dialog: it shows a placeholder loading state until InitAsync
 * swaps in a VersioningPresenterVM for the file, and a double-click on a grid row downloads that
 * row's revision.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HomeBox2Client
{
    public partial class VersioningPresenter : UserControl, IInitByFileInfoAsync, ICanUpdate
    {
        public Action CancelCommand { get; set; }
        public bool CanUpdate { get; set; }

        public VersioningPresenter()
        {
            InitializeComponent();
            // This anonymous object mimics IsLoading.Value, so loading bindings show busy before a
            // view model exists.
            this.DataContext = new { IsLoading = new { Value = true } };
        }

        public async Task InitAsync(FileInfo fileInfo)
        {
            // A new view model is built on every call; CancelCommand must be assigned first, since
            // the view model keeps the delegate and invokes it on Cancel.
            var vm = new VersioningPresenterVM(this, fileInfo, CancelCommand);
            this.DataContext = vm;
            await vm.InitAsync();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var el = e.MouseDevice.DirectlyOver as FrameworkElement;
            if(el == null)
            {
                return;
            }

            // Only elements whose DataContext is a RevisionsInfo start a download; headers and
            // blank space are ignored.
            var r = el.DataContext as RevisionsInfo;
            if(r == null)
            {
                return;
            }

            r.DownloadCommand.Execute();
        }
    }
}
