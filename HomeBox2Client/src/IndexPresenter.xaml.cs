/*
 * The indexes tab shows a loading placeholder until InitAsync puts an IndexPresenterVM over this
 * control, the item and the Cancel action; folders are loaded the same way as files.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace HomeBox2Client
{
    /// <summary>
    /// The indexes panel: the item's index values.
    /// </summary>
    public partial class IndexPresenter : UserControl, IInitByFileInfoAsync, IInitByFolderInfoAsync, ICanUpdate
    {
        public Action CancelCommand { get; set; }

        public bool CanUpdate { get; set; }

        public IndexPresenter()
        {
            InitializeComponent();
            // Bindings to IsLoading.Value find true here, so the tab shows as loading before
            // InitAsync runs.
            this.DataContext = new { IsLoading = new { Value = true } };
        }

        public async Task InitAsync(FileInfo info)
        {
            var vm = new IndexPresenterVM(this, info, this.CancelCommand);
            this.DataContext = vm;
            await vm.InitAsync();
        }

        public Task InitAsync(FolderInfo folderInfo)
        {
            return this.InitAsync((FileInfo)folderInfo);
        }
    }
}
