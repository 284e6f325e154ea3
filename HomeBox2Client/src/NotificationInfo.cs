/*
 * Base for a file's notification entries. Each entry holds a role or user id, an icon, a display
 * name, a selection, and three monitored flags for notifying on creation, update and deletion.
 * Subclasses read their own id field from a JSON record and then call this SetParams for the three
 * flags. They also implement SetNameAsync to look up the display name.
 */
using HomeBox2Client.Properties;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System.Threading.Tasks;
using System.IO;
namespace HomeBox2Client
{
    public abstract class NotificationInfo : ViewModelBase
    {
        /// <summary>
        /// 通知情報のＩＤ
        /// </summary>
        public int Id { get; protected set; }

        /// <summary>
        /// アイコン
        /// </summary>
        public ReactiveProperty<IconType> IconType { get; } = new ReactiveProperty<IconType>();

		/// <summary>
		/// 選択する
		/// </summary>
		public MonitoredReactiveProperty<bool> IsSelected { get; } = new MonitoredReactiveProperty<bool>();
        /// <summary>
        /// Giving the selection its value before monitoring lets callers set a starting value and
        /// then a different current one, as the picker's Applied handler does.
        /// </summary>
        public void InitIsSelected(bool isSelected) {
            this.IsSelected.Value = isSelected;
            MonitorProperty(this.IsSelected);
        }

        /// <summary>
        /// 名前
        /// </summary>
        public ReactiveProperty<string> Name { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// 破棄可能フラグ
        /// </summary>
        public bool CanDelete { get; }

        /// <summary>
        /// 誰かがタップしたら実行するコマンド
        /// </summary>
        public ReactiveCommand DeleteCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 登録有り通知
        /// </summary>
        public MonitoredReactiveProperty<bool> WhenCreated { get; } = new MonitoredReactiveProperty<bool>();

        /// <summary>
        /// 更新有り通知
        /// </summary>
        public MonitoredReactiveProperty<bool> WhenUpdated { get; } = new MonitoredReactiveProperty<bool>();

        /// <summary>
        /// 削除有り通知
        /// </summary>
        public MonitoredReactiveProperty<bool> WhenDeleted { get; } = new MonitoredReactiveProperty<bool>();

        /// <summary>
        /// Leaves Id at 0 and the three flags unmonitored until SetParams runs on a JSON record.
        /// </summary>
        public NotificationInfo(bool canDelete)
        {
            this.CanDelete = canDelete;
        }

        public NotificationInfo(int id, bool canDelete)
        {
            this.Id = id;
            this.CanDelete = canDelete;
            // Entries made from an id alone start with all three flags false and monitored,
            // because no record supplies them.
            this.WhenCreated.Value = false;
            this.WhenUpdated.Value = false;
            this.WhenDeleted.Value = false;
            MonitorProperty(this.WhenCreated);
            MonitorProperty(this.WhenUpdated);
            MonitorProperty(this.WhenDeleted);
        }

        protected override void SetParams(JToken json)
        {
            TrySetValue(this.WhenCreated, json, "whenCreated");
            MonitorProperty(this.WhenCreated);
            TrySetValue(this.WhenUpdated, json, "whenUpdated");
            MonitorProperty(this.WhenUpdated);
            TrySetValue(this.WhenDeleted, json, "whenDeleted");
            MonitorProperty(this.WhenDeleted);
        }
        public abstract Task SetNameAsync(FileInfo fileInfo);
    }
}
