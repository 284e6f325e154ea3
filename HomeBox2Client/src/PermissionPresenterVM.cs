/*
 * Drives the permission grid. InitAsync loads the item's rows and marks rows also found on the
 * parent as not deletable. It then selects every row, hides some rows, and wires each loaded row's
 * delete. Rows live in Permissions and are also indexed by id in RoleDic or UserDic. Every row
 * added to Permissions gets hooks that copy an edit of one flag onto the grid's selected rows. The
 * user picker adds, reselects or deletes rows through onPickerApplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using System.Reactive.Linq;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;

namespace HomeBox2Client
{
	public class PermissionPresenterVM : PresenterViewModelBase
	{
		private delegate ReactiveProperty<bool> PermissionPropertyAccessor(PermissionInfo info);
		private delegate void Updater(bool toValue);
		private delegate void HookUpdaterToPermissionInfo(PermissionInfo info);

		private Action cancelCommand;

		public IEnumerable<PermissionInfo> PermissionsBeforeApply { set; get; }

		public ReactiveCommand ShowUserPickerCommand { get; } = new ReactiveCommand() ;

		public ReactiveCollection<PermissionInfo> Permissions { set; get; } = new ReactiveCollection<PermissionInfo>();
		/// <summary>
		/// Ids are unique per dictionary; Add throws if a role or user id appears twice.
		/// </summary>
		public Dictionary<int, PermissionInfo> RoleDic { get; } = new Dictionary<int, PermissionInfo>();
		public Dictionary<int, PermissionInfo> UserDic { get; } = new Dictionary<int, PermissionInfo>();

		/// <summary>
		/// Builds the bulk setter for one flag. It writes the new value to that flag on each
		/// selected grid item that is a PermissionInfo. Derived is always written; a Can* flag is
		/// written only on rows whose Derived is false. Example: CanRead is set true with rows A
		/// (Derived false) and B (Derived true) selected; only A's CanRead is written.
		/// </summary>
		private Updater makePermissionPropertyUpdaterForSelectedRecords(DataGrid dataGrid, PermissionPropertyAccessor accessor)
		{
			return new Updater(f =>
			{
				foreach (object selectedItem in dataGrid.SelectedItems)
				{
					PermissionInfo p = selectedItem as PermissionInfo;
					if (p != null)
					{
						// Comparing references tells whether this updater serves Derived itself.
						if (accessor(p) == p.Derived || p.Derived.Value == false)
						{
							accessor(p).Value = f;
						}
					}
				}
			});
		}

		public PermissionPresenterVM(PermissionPresenter view, FileInfo info, Action cancelCommand, DataGrid dataGrid) : base(view, info)
		{
			this.cancelCommand = cancelCommand;

			// Each hook subscribes one flag of a row to its bulk updater, so editing that flag on
			// any row propagates to the selection; the value sent on subscribing is skipped.
			Func<PermissionPropertyAccessor, HookUpdaterToPermissionInfo> makeHook = accessor =>
			  {
				  Updater updater = makePermissionPropertyUpdaterForSelectedRecords(dataGrid, accessor);
				  return new HookUpdaterToPermissionInfo(p => accessor(p).Skip(1).Subscribe(updater.Invoke));
			  };

			HookUpdaterToPermissionInfo[] hooks = new[]
			{
				makeHook(p => p.Derived),
				makeHook(p => p.CanCreate),
				makeHook(p => p.CanRead),
				makeHook(p => p.CanUpdate),
				makeHook(p => p.CanDelete),
				makeHook(p => p.CanAdminister)
			};
			// Rows added before or after InitAsync, including picker-created ones, all get the six
			// hooks.
			Permissions.CollectionChanged += (_, e) =>
			{
				if (e.NewItems != null)
				{
					foreach (PermissionInfo newItem in e.NewItems)
					{
						foreach (HookUpdaterToPermissionInfo hook in hooks)
						{
							hook(newItem);
						}
					}
				}
			};
		}

		protected override void SetParams(JToken json)
		{
			foreach (JToken elm in json)
			{
				var permissionInfo = PermissionInfo.Create(elm);
				this.AddPermission(permissionInfo);
			}
		}

		/// <summary>
		/// Rows that are not RolePermissionInfo go to UserDic.
		/// </summary>
		private void AddPermission(PermissionInfo permission)
		{
			this.Permissions.Add(permission);
			this.MonitorProperty(permission);
			if (permission is RolePermissionInfo)
			{
				this.RoleDic.Add(permission.Id, permission);
			}
			else
			{
				this.UserDic.Add(permission.Id, permission);
			}
		}

		/// <summary>
		/// Handles one changed picker entry. For a known id, IsSelected and ShouldBeShown follow
		/// the checkbox, and an uncheck also executes DeleteCommand. For an unknown id, a new row
		/// is created. Example: user 7 checked in the picker and missing from UserDic gets a new
		/// row whose IsSelected is monitored at false and then set to true. The row is then added
		/// to Permissions and UserDic.
		/// </summary>
		private Action<PermissionUser> makeAppliedSub(Dictionary<int, PermissionInfo> dic, Func<int, PermissionInfo> constructor)
		{
			return perm =>
			{
				if (dic.ContainsKey(perm.Id))
				{
					var permissionInfo = dic[perm.Id];
					permissionInfo.IsSelected.Value = permissionInfo.ShouldBeShown.Value = perm.IsChecked.Value;
					if (!permissionInfo.IsSelected.Value)
					{
						permissionInfo.DeleteCommand.Execute();
					}
				}
				else
				{
					var permissionInfo = constructor(perm.Id);
					permissionInfo.InitIsSelected(!perm.IsChecked.Value);
					permissionInfo.IsSelected.Value = perm.IsChecked.Value;
					// Only picker-created rows delete through onDelete; loaded rows are wired in
					// InitAsync.
					permissionInfo.DeleteCommand.Subscribe(obj=>this.onDelete( permissionInfo));
					permissionInfo.Name = perm.Name;
					permissionInfo.IconType.Value = perm.IconType.Value;

					this.Permissions.Add(permissionInfo);
					dic.Add(permissionInfo.Id, permissionInfo);

					this.MonitorProperty(permissionInfo);
				}
			};
		}

		private void onPickerApplied(IEnumerable<PermissionUser> roles, IEnumerable<PermissionUser> users)
		{
			var roleSub = this.makeAppliedSub(this.RoleDic, id => new RolePermissionInfo(id));
			var userSub = this.makeAppliedSub(this.UserDic, id => new UserPermissionInfo(id));

			foreach (var role in roles)
			{
				roleSub(role);
			}

			foreach (var user in users)
			{
				userSub(user);
			}
		}

		/// <summary>
		/// Only rows that are selected and shown are passed to the picker as preselected ids.
		/// </summary>
		bool isSelectedRolePermission(PermissionInfo p)
		{
			return p is RolePermissionInfo && p.IsSelected.Value == true && p.ShouldBeShown.Value == true;
		}

		bool isSelectedUserPermission(PermissionInfo p)
		{
			return p is UserPermissionInfo && p.IsSelected.Value == true && p.ShouldBeShown.Value == true;
		}

		/// <summary>
		/// The parent's cache is cleared before fetching. Create runs lazily, when InitAsync
		/// enumerates the result.
		/// </summary>
		private async Task<IEnumerable<PermissionInfo>> getPermissionsWhichContainedInParent()
		{
			this.FileInfo.Parent.ClearCache();
			var json = await this.FileInfo.Parent.GetPermissionsAsync();
			return json.Select( json_ => PermissionInfo.Create(json_) );
		}

		public override async Task InitAsync()
		{
			this.IsLoading.Value = true;
			this.ShowUserPickerCommand.Subscribe(async _ =>
			{
				var window = new UserPickWindow();
				window.Applied = onPickerApplied;
				// ShowDialog blocks until the window closes, so the window's InitAsync is started
				// first and its task awaited afterwards.
				Task initTask = window.InitAsync(this.FileInfo, Permissions.Where(this.isSelectedRolePermission).Select(p => p.Id), Permissions.Where(this.isSelectedUserPermission).Select(p => p.Id));
				window.ShowDialog();
				await initTask;
			});
			this.Init(await this.FileInfo.GetPermissionsAsync());

			foreach (var permissionInfo in await this.getPermissionsWhichContainedInParent())
			{
				var dic = (permissionInfo is RolePermissionInfo? this.RoleDic: this.UserDic );
				// Every parent entry is looked up by id here; the indexer throws if this item
				// lacks that role or user.
				dic[permissionInfo.Id].IsEnabledDeleteCommand.Value = false;
			}

			foreach (PermissionInfo p in this.Permissions)
			{
				p.InitIsSelected(true);

				if (!this.FileInfo.HomeBoxInfo.IsAdministrator)
				{
					// Non-administrators do not see hidden-user rows.
					p.ShouldBeShown.Value = p.IconType.Value != HomeBox2Client.IconType.HiddenUser;
				}

				// A shown row that is derived and has all five Can* flags false is hidden too.
				if (p.ShouldBeShown.Value && p.Derived.Value && !p.CanAdminister.Value && !p.CanCreate.Value && !p.CanDelete.Value && !p.CanRead.Value && !p.CanUpdate.Value)
				{
					p.ShouldBeShown.Value = false;
				}

				// Deleting a loaded row only clears IsSelected; the row stays in Permissions and
				// its dictionary.
				p.DeleteCommand.Subscribe(obj =>
				{
					p.IsSelected.Value = false;
				});
			}

			this.IsLoading.Value = false;
		}

		public Task<bool> SaveAsync()
		{
			return this.FileInfo.HomeBoxInfo.SaveAsync(this);
		}

		protected async override Task<bool> ApplyAction()
		{
			// Without changes no prompt appears; SaveAsync runs only after a Yes.
			return this.IsValueChanged && App.ShowYesNoMessageBox( Properties.Resources.MsgPermissionSave ) == MessageBoxResult.Yes && await this.SaveAsync();
		}

		protected override void CancelAction()
		{
			cancelCommand();
		}

		/// <summary>
		/// Reverts the row, then drops it from its dictionary and from Permissions.
		/// </summary>
		private void onDelete(PermissionInfo p)
		{
			p.Revert();
			
			if (p is RolePermissionInfo)
			{
				this.RoleDic.Remove(p.Id);
			}
			else
			{
				this.UserDic.Remove(p.Id);
			}

			this.Permissions.Remove(p);
		}
	}
}
