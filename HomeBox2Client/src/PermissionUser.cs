/*
 * Describes one user entry in the picker. The constructor reads the id, name and icon type from
 * JSON, and Init(bool) sets IsChecked and then monitors it.
 */
using System.Reactive;

using Reactive.Bindings;

using Newtonsoft.Json.Linq;

using System.Windows;

namespace HomeBox2Client
{
	public class PermissionUser : ViewModelBase
	{
		public string Name { get; protected set; }
		public int Id { get; protected set; }
		public int SortOrder { get; protected set; }

		public ReactiveProperty<IconType> IconType { get; } = new ReactiveProperty<IconType>();

		public MonitoredReactiveProperty<bool> IsChecked { get; } = new MonitoredReactiveProperty<bool>();

		public PermissionUser(JToken json)
		{
			base.Init(json);
		}

		public void Init(bool isChecked)
		{
			this.IsChecked.Value = isChecked;
			this.MonitorProperty(this.IsChecked);
		}

		protected override void SetParams(JToken json)
		{
			// A missing "userId" leaves Id at its current value.
			this.Id = json.TryGetValue("userId", this.Id);
			string firstName = json.TryGetValue("firstName", "");
			string familyName = json.TryGetValue("familyName", "");
			this.Name = ConcatName(firstName, familyName);

			// The hidden flag takes precedence over userType. A userType other than the two
			// handled values leaves IconType unchanged.
			if(json.TryGetValue("hidden", false))
			{
				this.IconType.Value = HomeBox2Client.IconType.HiddenUser;
			}
			else 
			{
				string userType = json.TryGetValue("userType", "");
				if( userType == "administrator")
				{
					this.IconType.Value = HomeBox2Client.IconType.AdminUser;
				}
				else if( userType == "normal")
				{
					this.IconType.Value = HomeBox2Client.IconType.User;
				}
			}
		}
	}
}
