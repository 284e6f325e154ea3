/*
 * Notification entry for a role. Both constructors set the role icon, the id comes from roleId in
 * a JSON record, and the display name is read from the role record that HomeBoxInfo returns for
 * that id.
 */
using HomeBox2Client.Properties;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.Threading.Tasks;
using System.IO;

namespace HomeBox2Client
{
    /// <summary>
    /// 通知情報モデル
    /// </summary>
    public class RoleNotificationInfo : NotificationInfo {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">責任分担者ＩＤ</param>
        /// <param name="canDelete">破棄可能フラグ</param>
        public RoleNotificationInfo(int id, bool canDelete = false) : base(id, canDelete) {
            this.IconType.Value = HomeBox2Client.IconType.Role;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="canDelete">破棄可能フラグ</param>
        public RoleNotificationInfo(bool canDelete = false) : base(canDelete) {
            this.IconType.Value = HomeBox2Client.IconType.Role;
        }

        /// <summary>
        /// 読み込み後に唯一の責任者の表示名を作成する事を試すメソッド
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        public async override Task SetNameAsync(FileInfo fileInfo)
        {
            var json = await fileInfo.HomeBoxInfo.GetRoleByIdAsync(this.Id);
            TrySetValue(this.Name, json, "name");
        }
        /// <summary>
        /// パラメータをセットするメソッド
        /// </summary>
        /// <param name="json"></param>
        protected override void SetParams(JToken json)
        {
            // The current Id is the default, so a record with no roleId, or one that does not
            // convert to int, keeps the id from the constructor, which is 0 for the constructor
            // that takes no id.
            Id = json.TryGetValue("roleId", Id);
            base.SetParams(json);
        }
    }
}
