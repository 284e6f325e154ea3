/*
 * A role node built from JSON that gathers users and nested groups in an observable Children
 * collection, with its id, name, sort order and parent role id read from the role keys.
 */
using Newtonsoft.Json.Linq;
using Reactive.Bindings;

namespace HomeBox2Client
{
    public class PermissionGroup : PermissionUser
    {
        public ReactiveCollection<PermissionUser> Children { get; } = new ReactiveCollection<PermissionUser>();
        public ReactiveCommand GetChildrenCommand { get; } = new ReactiveCommand();
        public ReactiveCommand WhenOpenCommand { get; } = new ReactiveCommand();

        public int ParentId { get; private set; } = -1;

        public PermissionGroup(JToken json) : base(json)
        {
            IconType.Value = HomeBox2Client.IconType.Role;
        }

        protected override void SetParams(JToken json)
        {
            Id = json.TryGetValue("roleId", Id);
            Name = json.TryGetValue("name", Name);
            SortOrder = json.TryGetValue("sortOrder", SortOrder);
            // Stays -1 when the JSON has no parentRoleId, because the current value is passed in
            // as the fallback.
            ParentId = json.TryGetValue("parentRoleId", ParentId);
        }

        public void AddUser(PermissionUser user)
        {
            Children.Add(user);
        }

    }
}
