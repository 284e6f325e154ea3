/*
 * Backs the notification settings panel of a file or folder. Loaded JSON records are split into
 * role and user entries, each kept both in Notifications for display and in RoleDic or UserDic
 * keyed by id. A user picker dialog reports the checked roles and users, which update known
 * entries or add new ones. Apply asks for confirmation and saves this whole view model through
 * HomeBoxInfo, and Cancel runs the action passed in by the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HomeBox2Client.Properties;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System.IO;
using System.Windows;

namespace HomeBox2Client
{
	/// <summary>
	/// 通知設定用ＶｉｅｗｍＯｄｅｌ
	/// </summary>
	public class NotificationPresenterVM
		: PresenterViewModelBase
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="view">呼び出し元のView</param>
		/// <param name="info">ファイル情報</param>
		public NotificationPresenterVM(NotificationPresenter view, FileInfo info, Action cancelCommand)
			: base(view, info)
		{
			this.cancelCommand = cancelCommand;
		}

		/// <summary>
		/// ユーザ選択表示用コマンドプロパティ
		/// </summary>
		public ReactiveCommand ShowUserPickerCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// 責任分担者情報
		/// </summary>
		public ReactiveCollection<NotificationInfo> Notifications { get; } = new ReactiveCollection<NotificationInfo>();

		/// <summary>
		/// 選択中の責任分担者
		/// </summary>
		public Dictionary<int, RoleNotificationInfo> RoleDic = new Dictionary<int, RoleNotificationInfo>();

		/// <summary>
		///　選択中の個人担当者
		/// </summary>
		public Dictionary<int, UserNotificationInfo> UserDic = new Dictionary<int, UserNotificationInfo>();

		/// <summary>
		/// パラメータをセットするメソッド
		/// </summary>
		/// <param name="json"></param>
		protected override void SetParams(JToken json)
		{
			foreach (var i in json)
			{
				NotificationInfo info;
				// A record with a non-null roleId becomes a role entry; every other record is
				// treated as a user entry.
				if (i["roleId"] != null)
				{
					var r = new RoleNotificationInfo(CanUpdate);
					r.Init(i);
					// Dictionary.Add throws on a repeated id, so two records with the same role id
					// stop the load.
					this.RoleDic.Add(r.Id, r);
					info = r;
				}
				else
				{
					var u = new UserNotificationInfo(CanUpdate);
					u.Init(i);
					this.UserDic.Add(u.Id, u);
					info = u;
				}
				MonitorProperty(info);
				this.Notifications.Add(info);
			}
		}

        
		public override async Task InitAsync()
		{
			this.IsLoading.Value = true;
			this.ShowUserPickerCommand.Subscribe(async _ =>
			{
				var w = new UserPickWindow();
				// These are lazy LINQ queries over Notifications, evaluated whenever the window
				// enumerates them.
				var selected = this.Notifications.Where(n => n is RoleNotificationInfo && n.IsSelected.Value).Select(n => n.Id); /* Previous selected */
				var userSelected = this.Notifications.Where(n => n is UserNotificationInfo && n.IsSelected.Value).Select(n => n.Id); /* Previous selected */
				// The window starts initialising before it is shown and is awaited only after
				// ShowDialog returns, once the dialog has closed.
				var init = w.InitAsync(FileInfo, selected, userSelected);
				w.Applied = (roles, users) => {
					foreach (var role in roles)
					{
						if (RoleDic.ContainsKey(role.Id))
						{ /* selected before */
							var previous= RoleDic[role.Id];
							previous.IsSelected.Value = role.IsChecked.Value;
							if (!previous.IsSelected.Value)
							{ /* Out of Selection */
								// For a loaded entry this only clears IsSelected. For an entry
								// added by an earlier picker run, it reverts the entry and removes
								// it from RoleDic and Notifications.
								previous.DeleteCommand.Execute();
							}
						}
						else
						{ /* no selected before */
							var n = new RoleNotificationInfo(role.Id, true);
							// The starting value is the opposite of the checkbox: a checked role
							// starts false and then becomes true, so the entry's selection differs
							// from its monitored start.
							n.InitIsSelected(!role.IsChecked.Value);
							n.IsSelected.Value = role.IsChecked.Value;
							// Newly added entries remove themselves from the dictionary and the list
							// on delete; loaded entries only clear their selection.
							n.DeleteCommand.Subscribe(obj => onDelete(n));
							n.Name.Value = role.Name;
							this.Notifications.Add(n);
							this.RoleDic.Add(n.Id, n);
							MonitorProperty(n);
						}
					}

					foreach (var user in users)
					{
						if (UserDic.ContainsKey(user.Id))
						{ /* selected before */
							var previous = UserDic[user.Id];
							previous.IsSelected.Value = user.IsChecked.Value;
							if (!previous.IsSelected.Value)
							{ /* Out of Selection */
								previous.DeleteCommand.Execute();
							}
						}
						else
						{ /* no selected before */
							var n = new UserNotificationInfo(user.Id, true);
							n.InitIsSelected(!user.IsChecked.Value);
							n.IsSelected.Value = user.IsChecked.Value;
							n.DeleteCommand.Subscribe(obj => onDelete(n));
							n.Name.Value = user.Name;
							n.IconType.Value = user.IconType.Value;
							this.Notifications.Add(n);
							this.UserDic.Add(n.Id, n);
							MonitorProperty(n);
						}
					}
				};
				w.ShowDialog();
				await init;
			});
			this.Init(await FileInfo.GetNotificationsAsync());
			foreach (var i in this.Notifications)
			{
				i.DeleteCommand.Subscribe(obj =>
				{ /* Test whether it is removed from Notifications collection */
					i.IsSelected.Value = false;
				});
				// Loaded entries start selected, and names are looked up one entry at a time
				// before loading ends.
				i.InitIsSelected(true);
				await i.SetNameAsync(FileInfo); /* initial selected item */
			}
			this.IsLoading.Value = false;
		}

		/// <summary>
		/// 責任分担者設定を保存する。
		/// </summary>
		/// <returns></returns>
		public Task<bool> SaveAsync()
		{
			return FileInfo.HomeBoxInfo.SaveAsync(this);
		}

		protected override async Task<bool> ApplyAction()
		{
			// No dialog appears when nothing has changed; the result is false in that case, or
			// when the answer is not Yes.
			if (this.IsValueChanged &&
				App.ShowYesNoMessageBox(Properties.Resources.MsgNotificationSave) == MessageBoxResult.Yes)
			{
				return await this.SaveAsync();
			}
			return false;
		}
		/// <summary>
		/// キャンセルコマンド実行アクション
		/// </summary>
		private Action cancelCommand;
		protected override void CancelAction() {
			this.cancelCommand();
		}
		/// <summary>
		/// Dictionary.Remove on a missing id returns false rather than throwing.
		/// </summary>
		private void onDelete(RoleNotificationInfo n)
		{
			n.Revert();
			this.RoleDic.Remove(n.Id);
			this.Notifications.Remove(n);
		}
		private void onDelete(UserNotificationInfo n)
		{
			n.Revert();
			this.UserDic.Remove(n.Id);
			this.Notifications.Remove(n);
		}
	}
}
