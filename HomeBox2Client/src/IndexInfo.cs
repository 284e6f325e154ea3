/*
 * Holds one attribute entry of a file as reactive properties: its definition id, name, value,
 * selection, and the destroy and created flags. An entry is built either from a JSON record or by
 * copying another entry. Each monitored property gets its starting value before it is passed to
 * MonitorProperty. IndexPresenterVM keeps these entries in its Indices list and saves or deletes
 * each one through HomeBoxInfo according to these flags.
 */
using HomeBox2Client.Properties;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;

namespace HomeBox2Client
{
    // <summary>
    /// 属性情報クラス
    /// </summary>
    public class IndexInfo : ViewModelBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="json">属性データ</param>
        /// <param name="canDelete">削除可能フラグ</param>
        public IndexInfo(JToken json, bool canDelete, bool destroyFlag = false)
        {
            this.CanDelete = canDelete;
            this.DestroyFlag.Value = destroyFlag;
            MonitorProperty(this.DestroyFlag);
            this.Init(json);
        }
            
        // copy constructor
        public IndexInfo(IndexInfo info)
        {
            // Only CanDelete, Id, Name, Value and IsSelected are copied. DestroyFlag and
            // CreatedFlag are monitored at false, and NameBeforeUpdate and CanUpdate keep their
            // defaults.
            this.CanDelete = info.CanDelete;
            MonitorProperty(this.DestroyFlag);

            this.Id = info.Id;
            this.Name.Value = info.Name.Value;
            MonitorProperty(Name);
            this.Value.Value = info.Value.Value;
            MonitorProperty(Value);

            this.InitIsSelected(info.IsSelected.Value);

        }

        /// <summary>
        /// 属性モデルＩＤ
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 更新前の属性名
        /// </summary>
        public string NameBeforeUpdate { get; set; }

        /// <summary>
        /// 削除可能フラグ
        /// </summary>
        public bool CanDelete { get; }

        /// <summary>
        /// 破棄判定フラグ
        /// </summary>
        public MonitoredReactiveProperty<bool> DestroyFlag { get; } = new MonitoredReactiveProperty<bool>();

        /// <summary>
        /// 誰かがタップしたら実行するコマンド
        /// </summary>
        public ReactiveCommand DeleteCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 更新フラグ
        /// </summary>
        public bool CanUpdate { get; set; } = true;

        public MonitoredReactiveProperty<bool> CreatedFlag { get; } = new MonitoredReactiveProperty<bool>();

        /// <summary>
        /// CreatedFlag is set to false before it is monitored and to true afterwards, so its value
        /// ends up different from the one it held when MonitorProperty was called.
        /// </summary>
        public void TurnOnCreatedFlag() {
            this.CreatedFlag.Value = false;
            MonitorProperty(this.CreatedFlag);
            this.CreatedFlag.Value = true;
        }

        public void InitIsSelected(bool isSelected) {
            IsSelected.Value = isSelected;
            MonitorProperty(IsSelected);
        }

        public MonitoredReactiveProperty<bool> IsSelected { get; } = new MonitoredReactiveProperty<bool>();

        public MonitoredReactiveProperty<string> Name { get; } = new MonitoredReactiveProperty<string>();

        public MonitoredReactiveProperty<string> Value { get; } = new MonitoredReactiveProperty<string>();


		/// <summary>
		/// パラメータをセットするメソッド
		/// </summary>
		/// <param name="json"></param>
		protected override void SetParams(JToken json)
        {
            // A record without indexDefinitionId, or with one that does not convert to int, gives
            // Id 0, because this TryGetValue overload returns the default on any failure.
            this.Id = json.TryGetValue("indexDefinitionId", 0);
            TrySetValue(this.Name, json, "name");
            MonitorProperty(this.Name);
            TrySetValue(this.Value, json, "value");
            MonitorProperty(this.Value);
        }
	}
}
