/*
 * A role's entry among permission entries: it always shows the Role icon, reads its id and name
 * from the server's role keys after the shared fields, and writes its flags, id and name back as a
 * JSON string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reactive.Linq;
using System.Windows;
using Reactive.Bindings;

namespace HomeBox2Client
{
    public class RolePermissionInfo : PermissionInfo
    {

        public RolePermissionInfo() 
            : base()
        {
            IconType.Value = HomeBox2Client.IconType.Role;
        }

        public RolePermissionInfo(int id) : this()
        {
            Id = id;
        }

        protected override void SetParams(JToken json)
        {
            base.SetParams(json);
            // Each key falls back to the current value, so a JSON object without "roleId" or
            // "roleName" leaves Id or Name as they were.
            Id = json.TryGetValue("roleId", Id);
            Name = json.TryGetValue("roleName", Name);
        }

        public override string ToJsonStr()
        {
            JObject json = new JObject();
            json["derived"] = Derived.Value;
            json["canCreate"] = CanCreate.Value;
            json["canRead"] = CanRead.Value;
            json["canUpdate"] = CanUpdate.Value;
            json["canDelete"] = CanDelete.Value;
            json["canAdminister"] = CanAdminister.Value;

            // The name is written under "name", while SetParams reads it from "roleName".
            json["roleId"] = Id;
            json["name"] = Name;

            return json.ToString();
        }
    }
}
