/*
 * Shows the permissions of a file or folder. Until InitAsync runs, a placeholder DataContext
 * reports loading; InitAsync then swaps in a PermissionPresenterVM and awaits its load.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace HomeBox2Client
{
	/// <summary>
	/// Interaction logic for PermissionPresenter.xaml
	/// </summary>
	public partial class PermissionPresenter : UserControl, IInitByFileInfoAsync, IInitByFolderInfoAsync, ICanUpdate
	{
		public Action CancelCommand { get; set; }

		public bool CanUpdate { get; set; }

		public PermissionPresenter()
		{
			InitializeComponent();
			this.DataContext = new { IsLoading = new { Value = true } };
		}

		public async Task InitAsync(FileInfo info)
		{
			// The create column is shown only for folders.
			this.createColumn.Visibility = info.IsFile ? Visibility.Collapsed : Visibility.Visible;
			// The view-model receives CancelCommand's current value, so it must be set before
			// InitAsync.
			var vm = new PermissionPresenterVM(this, info, this.CancelCommand, this.dataGrid);
			this.DataContext = vm;
			await vm.InitAsync();
		}

		public Task InitAsync(FolderInfo folderInfo)
		{
			return this.InitAsync((FileInfo)folderInfo);
		}
	}
}
