/*
 * Represents one user's permission entry. SetParams loads the base flags, user id and name parts
 * from JSON and picks an icon from the hidden flag and user type. ToJsonStr writes these back and
 * derives hidden and type from that icon.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reactive.Linq;
using System.Windows;
using Reactive.Bindings;

namespace HomeBox2Client
{
    public class UserPermissionInfo : PermissionInfo
    {
        /// <summary>
        /// Kept separately because Name holds only the joined form and ToJsonStr needs both parts.
        /// </summary>
        string firstName = null;
        string familyName = null;

        public UserPermissionInfo() 
            : base()
        {
        }

        public UserPermissionInfo(int id) : base()
        {
            Id = id;
        }

        private void setName(JToken json)
        {

            // Missing keys yield empty strings.
            firstName = json.TryGetValue("userFirstName", "");
            familyName = json.TryGetValue("userFamilyName", "");

            Name = ViewModelBase.ConcatName(firstName, familyName);


            // Hidden wins over user type; an unrecognised type leaves the icon as it was.
            if (json.TryGetValue("userHidden", false))
                IconType.Value = HomeBox2Client.IconType.HiddenUser;
            else
            {
                string userType = json.TryGetValue("userUserType", "");
                if (userType == "administrator")
                    IconType.Value = HomeBox2Client.IconType.AdminUser;
                else if (userType == "normal")
                    IconType.Value = HomeBox2Client.IconType.User;
            }
        }

        protected override void SetParams(JToken json)
        {
            base.SetParams(json);
            // Keeps the current Id when "userId" is absent.
            Id = json.TryGetValue("userId", Id);
            setName(json);
        }

        public override string ToJsonStr()
        {
            JToken json = new JObject();
            json["derived"] = Derived.Value;
            json["canCreate"] = CanCreate.Value;
            json["canRead"] = CanRead.Value;
            json["canUpdate"] = CanUpdate.Value;
            json["canDelete"] = CanDelete.Value;
            json["canAdminister"] = CanAdminister.Value;

            json["userId"] = Id;

            // These keys differ from the "user"-prefixed keys read in setName.
            json["firstName"] = firstName;
            json["familyName"] = familyName;
            json["hidden"] = this.IconType.Value == HomeBox2Client.IconType.HiddenUser;
            // Every icon except AdminUser, HiddenUser included, is written as "normal".
            json["userType"] = this.IconType.Value == HomeBox2Client.IconType.AdminUser ? "administrator" : "normal";

            return json.ToString(Formatting.None);
        }
    }
}
