/*
 * Builds the role tree shown in the picker. SetParams puts each top-level role into Root and
 * fetches its children at once. Groups and Users hold one object per id, so a role or user reached
 * through several parents is shared. Its checked state starts from whether its id is in the
 * preselected lists. Deeper levels load on demand: a subgroup's children are fetched when its
 * parent is opened in the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Reactive.Bindings;
using Newtonsoft.Json.Linq;

namespace HomeBox2Client
{
	public class UserPickWindowVM : ViewModelBase
	{
		FileInfo fileInfo;
		/// <summary>
		/// The lists come in as the presenter's lazy queries, so each Contains call re-reads the
		/// presenter's current rows.
		/// </summary>
		private IEnumerable<int> groupIdList;
		private IEnumerable<int> userIdList;

		public ReactiveCommand ApplyCommand { get; } = new ReactiveCommand();
		public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

		public ReactiveCollection<PermissionUser> Root { get; } = new ReactiveCollection<PermissionUser>() ;
		public Dictionary<int, PermissionGroup> Groups = new Dictionary<int, PermissionGroup>();
		public Dictionary<int, PermissionUser> Users = new Dictionary<int, PermissionUser>();

		public UserPickWindowVM(FileInfo fileInfo, IEnumerable<int> groupIdList, IEnumerable<int> userIdList) : base()
		{
			this.fileInfo = fileInfo;
			this.groupIdList = groupIdList;
			this.userIdList = userIdList;
		}

		protected override void SetParams(JToken json)
		{
			if(json != null)
			{
				foreach (var role in json)
				{
					var group = this.CreateGroupIfNotExist(role);

					this.Root.Add(group);
					// Top-level groups fetch their children immediately, so their subgroups exist
					// before any expansion.
					group.GetChildrenCommand.Execute();
				}
			}
		}

		public PermissionGroup CreateGroupIfNotExist(JToken role)
		{
			PermissionGroup ret;

			// Roles without "roleId" all map to key -1 and share one group.
			int roleId = role.TryGetValue("roleId", -1);
			if ( this.Groups.ContainsKey(roleId) )
			{
				ret = this.Groups[roleId];
			}
			else
			{
				ret = new PermissionGroup(role);
				this.Groups.Add(roleId, ret);
				ret.Init(groupIdList.Contains(roleId));
				this.MonitorProperty(ret);

				// Children are loaded on demand: subgroups and member users are fetched when this
				// command runs.
				// Take(1): a group shared by several parents fetches its children once.
				ret.GetChildrenCommand.Take(1).Subscribe(async _ =>
				{
					var json = await this.fileInfo.HomeBoxInfo.GetRolesAsync(ret.Id);
					if (json != null)
					{
						foreach (JToken roleInGroup in json)
						{
							var group = this.CreateGroupIfNotExist(roleInGroup);

							ret.Children.Add(group);
							bool isFetched = false;
							// Each subgroup loads its own children the first time the parent is
							// opened; isFetched keeps that to one fetch per subgroup.
							ret.WhenOpenCommand.Subscribe(__ =>
							{
								if (isFetched) return;
								group.GetChildrenCommand.Execute();
								isFetched = true;
							});
						}
					}

					// Member users are fetched after subgroups, and CreateUserIfNotExist shares
					// them across groups by id.
					var childUsers = await this.fileInfo.HomeBoxInfo.GetChildUsersOfRoleAsync(ret.Id);
					if (childUsers != null)
					{
						foreach (JToken userInGroup in childUsers)
						{
							PermissionUser user = this.CreateUserIfNotExist(userInGroup);
							ret.AddUser(user);
						}
					}
				});
			}

			return ret;
		}

		public PermissionUser CreateUserIfNotExist(JToken user)
		{
			// Users without "userId" all map to key -1 and share one entry.
			int userId = user.TryGetValue("userId", -1);
			PermissionUser ret;

			if (this.Users.ContainsKey(userId))
			{
				ret = this.Users[userId];
			}
			else
			{
				ret = new PermissionUser(user);
				this.Users.Add(userId, ret);
				ret.Init(userIdList.Contains(userId));
				this.MonitorProperty(ret);
			}
			return ret;
		}
	}
}
