/*
 * Dialog for picking roles and users. A placeholder DataContext reports loading until InitAsync
 * builds a UserPickWindowVM from the preselected ids and loads the top-level roles. Apply hands
 * the changed groups and users to Applied and closes. Cancel sets IsCanceled and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;

namespace HomeBox2Client
{
	/// <summary>
	/// Interaction logic for UserPickWindow.xaml
	/// </summary>
	public partial class UserPickWindow : Window
	{
		public delegate void UserPickerApplied(IEnumerable<PermissionUser> roles, IEnumerable<PermissionUser> users);

		public bool IsCanceled { private set; get; }

		public UserPickWindow.UserPickerApplied Applied { set; get; }

		public UserPickWindow()
		{
			this.DataContext = new { IsLoading = new { Value = true } };
			InitializeComponent();
		}

		public async Task InitAsync(FileInfo info, IEnumerable<int> groupIdList, IEnumerable<int> userIdList)
		{
			var vm = new UserPickWindowVM(info, groupIdList, userIdList);
			vm.IsLoading.Value = true;
			vm.ApplyCommand.Subscribe(_ =>
			{
				// Only entries whose IsValueChanged is true are passed on. The Where queries are
				// lazy, so they are read while Applied runs, before Close.
				this.Applied?.Invoke(vm.Groups.Values.Where(g => g.IsValueChanged), vm.Users.Values.Where(u => u.IsValueChanged));
				this.Close();
			});
			vm.CancelCommand.Subscribe(_ =>
			{
				this.IsCanceled = true;
				this.Close();
			});
			this.DataContext = vm;
			vm.Init( await info.HomeBoxInfo.GetRolesAsync(-1));
			vm.IsLoading.Value = false;
		}

		/// <summary>
		/// Opening a group loads the children of its sub-groups.
		/// </summary>
		private void TreeView_Expanded(object sender, RoutedEventArgs e)
		{
			((e.OriginalSource as TreeViewItem)?.DataContext as PermissionGroup)?.WhenOpenCommand.Execute();
		}
	}
}
