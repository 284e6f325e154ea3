/*
 * Notification entry for a user. The id comes from userId, and SetNameAsync builds the display
 * name and icon from the user record that HomeBoxInfo returns.
 */
using HomeBox2Client.Properties;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.Threading.Tasks;
using System.IO;
namespace HomeBox2Client
{
    public class UserNotificationInfo : NotificationInfo
    {
        public UserNotificationInfo(bool canDelete = false) : base(canDelete) { }
        public UserNotificationInfo(int id, bool canDelete = false) : base(id, canDelete) { }
        public async override Task SetNameAsync(FileInfo fileInfo)
        {
            var json = await fileInfo.HomeBoxInfo.GetUserByIdAsync(this.Id);
            // Missing name parts read as empty strings before being joined.
            var firstName = json.TryGetValue("firstName", "");
            var familyName = json.TryGetValue("familyName", "");
            this.Name.Value = ConcatName(firstName, familyName);
            // A hidden user gets the hidden icon regardless of userType.
            var isHidden = json.TryGetValue("hidden", false);
            if (isHidden)
            {
                this.IconType.Value = HomeBox2Client.IconType.HiddenUser;
            }
            else
            {
                var userType = json.TryGetValue("userType", "");
                // A userType other than administrator or normal, including a missing one, leaves
                // the icon as it was.
                if (userType == "administrator")
                {
                    this.IconType.Value = HomeBox2Client.IconType.AdminUser;
                }
                else if (userType == "normal")
                {
                    this.IconType.Value = HomeBox2Client.IconType.User;
                }

            }
        }
        /// <summary>
        /// パラメータをセットするメソッド
        /// </summary>
        /// <param name="json"></param>
        protected override void SetParams(JToken json)
        {
            // Keeps the constructor's id when userId is missing or is not an int.
            Id = json.TryGetValue("userId", Id);
            base.SetParams(json);
        }
    }
}
