/*
 * Holds the view-model for one permission row: a role or user id, a name, selection and visibility
 * state, and six boolean permission flags. SetParams fills each flag from its JSON key and then
 * passes it to MonitorProperty. It then subscribes to Derived so that a true value reverts the
 * five Can* flags. Create chooses the concrete row type from the JSON and initializes it.
 * CopyPermissionsFrom copies only the flags; identity and display state stay untouched.
 */
using System;
using System.Windows;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using Reactive.Bindings;

namespace HomeBox2Client
{
	public abstract class PermissionInfo : ViewModelBase
	{
		public int Id { get; protected set; }
		public string Name { set; get; }

		public ReactiveProperty<bool> ShouldBeShown { set; get; } = new ReactiveProperty<bool>( true, ReactivePropertyMode.Default );
		public ReactiveCommand DeleteCommand { get; } = new ReactiveCommand();
		public ReactiveProperty<bool> IsEnabledDeleteCommand { get; } = new ReactiveProperty<bool>( true, ReactivePropertyMode.Default);

		public MonitoredReactiveProperty<bool> IsSelected { get; } = new MonitoredReactiveProperty<bool>();

		public ReactiveProperty<IconType> IconType { get; } = new ReactiveProperty<IconType>();
		public MonitoredReactiveProperty<bool> Derived { get; } = new MonitoredReactiveProperty<bool>();
		public MonitoredReactiveProperty<bool> CanCreate { get; } = new MonitoredReactiveProperty<bool>();
		public MonitoredReactiveProperty<bool> CanRead { get; } = new MonitoredReactiveProperty<bool>();
		public MonitoredReactiveProperty<bool> CanUpdate { get; } = new MonitoredReactiveProperty<bool>();
		public MonitoredReactiveProperty<bool> CanDelete { get; } = new MonitoredReactiveProperty<bool>();
		public MonitoredReactiveProperty<bool> CanAdminister { get; } = new MonitoredReactiveProperty<bool>();

		protected PermissionInfo()
		{
		}

		protected override void SetParams(JToken json)
		{
			// Every flag gets its value before MonitorProperty is called on it, and InitIsSelected
			// keeps the same order for IsSelected.
			TrySetValue(this.Derived, json, "derived");
			this.MonitorProperty(this.Derived);

			TrySetValue(this.CanCreate, json, "canCreate");
			this.MonitorProperty(this.CanCreate);

			TrySetValue(this.CanRead, json, "canRead");
			this.MonitorProperty(this.CanRead);

			TrySetValue(this.CanUpdate, json, "canUpdate");
			this.MonitorProperty(this.CanUpdate);

			TrySetValue(this.CanDelete, json, "canDelete");
			this.MonitorProperty(this.CanDelete);

			TrySetValue(this.CanAdminister, json, "canAdminister");
			this.MonitorProperty(this.CanAdminister);

			// The subscription is made after all five Can* flags are monitored, so any true
			// emitted by Derived reverts each of them.
			this.Derived.Subscribe((f)=> {
				if( f )
				{
					this.CanCreate.Revert();
					this.CanRead.Revert();
					this.CanUpdate.Revert();
					this.CanDelete.Revert();
					this.CanAdminister.Revert();
				}
			});
		}

		public void CopyPermissionsFrom(PermissionInfo permissionInfo)
		{
			// Derived is copied first. If it becomes true, the subscription above reverts the Can*
			// flags, and the lines below then overwrite them with the source's values.
			this.Derived.Value = permissionInfo.Derived.Value;
			this.CanAdminister.Value = permissionInfo.CanAdminister.Value;
			this.CanCreate.Value = permissionInfo.CanCreate.Value;
			this.CanDelete.Value = permissionInfo.CanDelete.Value;
			this.CanRead.Value = permissionInfo.CanRead.Value;
			this.CanUpdate.Value = permissionInfo.CanUpdate.Value;
		}

		public void InitIsSelected(bool isSelected)
		{
			this.IsSelected.Value = isSelected;
			this.MonitorProperty(this.IsSelected);
		}

		public abstract string ToJsonStr();

		/// <summary>
		/// The presence of a "roleId" key alone picks RolePermissionInfo; every other token becomes
		/// a UserPermissionInfo.
		/// </summary>
		public static PermissionInfo Create(JToken json)
		{
			if( json["roleId"] != null )
			{
				var role = new RolePermissionInfo();
				role.Init(json);
				return role;
			}
			else
			{
				var user = new UserPermissionInfo();
				user.Init(json);
				return user;
			}
		}
	}
}
