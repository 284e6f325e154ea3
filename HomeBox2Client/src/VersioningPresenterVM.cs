/*
 * Edits a file's versioning settings and lists its revisions. Four boolean properties act as radio
 * buttons: a flag set true writes its type into VersioningType, and a type change clears all four
 * and raises only the matching one. InitAsync loads the file details, plus revisions when
 * versioning is on, and SetParams records the loaded type and retention counts as the baseline for
 * change tracking. Apply saves when something changed, a revision's revert saves that revision,
 * and deleting old revisions saves Disabled before saving the earlier settings again; each of
 * these reloads the view.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace HomeBox2Client
{
    public class VersioningPresenterVM : PresenterViewModelBase
    {
        public ReactiveProperty<bool> VersioningEnabled { get; }
        public ReactiveCommand DeleteOldRevsCommand { get; } = new ReactiveCommand();
        public MonitoredReactiveProperty<VersioningType> VersioningType { get; } = new MonitoredReactiveProperty<VersioningType>();
        /// <summary>
        /// The defaults of 10 and 3 stay unless the loaded type is the one whose retention key is
        /// read.
        /// </summary>
        public MonitoredReactiveProperty<int> NumberOfKeeps { get; } = new MonitoredReactiveProperty<int>(10);
        public IEnumerable<int> KeepByNumberRange { get; } = Enumerable.Range(1, 100);
        public MonitoredReactiveProperty<int> NumberOfDates { get; } = new MonitoredReactiveProperty<int>(3);
        public IEnumerable<int> KeepByDateRange { get; } = Enumerable.Range(1, 100);
        public ReactiveCollection<RevisionsInfo> Revisions { get; } = new ReactiveCollection<RevisionsInfo>();
        public ReactiveProperty<IEnumerable<RevisionsInfo>> Revs { get; } = new ReactiveProperty<IEnumerable<RevisionsInfo>>();
        public ReactiveProperty<bool> HasOldRevs { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> VersioningDisabled { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> VersioningKeepByNumber { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> VersioningKeepByDate { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> VersioningKeepAll { get; } = new ReactiveProperty<bool>();

        /// <summary>
        /// Maps each versioning type to its boolean flag; onVersioningTypeChanged reads it to pick
        /// the single flag to raise.
        /// </summary>
        Dictionary<VersioningType, ReactiveProperty<bool>> verType2propTable = new
            Dictionary<VersioningType, ReactiveProperty<bool>>();

        Action cancelCommand;

        public VersioningPresenterVM(VersioningPresenter view, FileInfo fileInfo, Action cancelCommand) : base(view, fileInfo)
        {
            this.cancelCommand = cancelCommand;

            // These must run before VersioningType is subscribed below, because a ReactiveProperty
            // replays its current value to a new subscriber and onVersioningTypeChanged throws
            // KeyNotFoundException for a type missing from the table.
            subscribeVersioningType(VersioningDisabled, HomeBox2Client.VersioningType.Disabled);
            subscribeVersioningType(VersioningKeepByNumber, HomeBox2Client.VersioningType.KeepByNumber);
            subscribeVersioningType(VersioningKeepByDate, HomeBox2Client.VersioningType.KeepByDate);
            subscribeVersioningType(VersioningKeepAll, HomeBox2Client.VersioningType.KeepAll);

            VersioningType.Subscribe(onVersioningTypeChanged);
            VersioningEnabled = VersioningDisabled
                .Select(f => !f)
                .ToReactiveProperty(false);
            // Turning versioning on while the type is Disabled selects KeepByNumber, whose flag
            // then sets the type; turning it off raises VersioningDisabled, which sets the type to
            // Disabled.
            VersioningEnabled.Subscribe(f =>
            {
                if (f && VersioningType.Value == HomeBox2Client.VersioningType.Disabled)
                {
                    VersioningKeepByNumber.Value = true;
                }

                VersioningDisabled.Value = !f;
            });

            Revisions.CollectionChanged += (_, __) =>
            {
                HasOldRevs.Value = Revisions.Count() > 1;
                Revs.Value = Revisions.OrderByDescending(r => r.RevisionNumber);
            };
        }

        /// <summary>
        /// A second registration for the same type is ignored, so the first flag stays mapped. Only
        /// true values pass, because clearing a flag must not change the type.
        /// </summary>
        void subscribeVersioningType(ReactiveProperty<bool> prop, VersioningType type)
        {
            if(verType2propTable.ContainsKey(type))
            {
                return;
            }

            verType2propTable.Add(type, prop);
            prop
                .Where(f => f)
                .Subscribe(_ => VersioningType.Value = type);
        }

        /// <summary>
        /// Lowering every flag before raising the target leaves exactly one true. The false writes
        /// are filtered out in subscribeVersioningType, and the target's true writes back the same
        /// type, which ReactiveProperty drops as unchanged, so no loop forms.
        /// </summary>
        void onVersioningTypeChanged(VersioningType type)
        {
            var target = verType2propTable[type];

            foreach(var r in verType2propTable.Values)
            {
                r.Value = false;
            }

            target.Value = true;
        }

        public void Init(JToken details, JToken revisions)
        {
            // Unless both tokens are JSON objects, nothing is loaded and the view model keeps its
            // defaults.
            if(!(details is JObject detailsObj && revisions is JObject revObj))
            {
                return;
            }

            var marged = detailsObj.Marge(revObj);
            Init(marged);
        }

        protected override void SetParams(JToken json)
        {
            // The type is set before MonitorProperty, so the loaded value becomes the baseline
            // rather than counting as an edit.
            VersioningType.Value=  GetVersioningTypeFromJson(json);
            MonitorProperty(VersioningType);

            // Only the retention count that belongs to the loaded type is read from the JSON.
            switch (VersioningType.Value)
            {
                case HomeBox2Client.VersioningType.KeepByNumber:
                    TrySetValue(NumberOfKeeps, json, "revisionRetentionSize");
                    break;

                case HomeBox2Client.VersioningType.KeepByDate:
                    TrySetValue(NumberOfDates, json, "revisionRetentionDuration");
                    break;
            }
            MonitorProperty(NumberOfKeeps);
            MonitorProperty(NumberOfDates);

            // Without a revisions key the list stays empty and no row is marked newest.
            var revs = json["revisions"];
            if (revs == null)
            {
                return;
            }

            // The highest revision number marks the newest row; on a tie the first one seen keeps
            // the mark.
            int maxNum = -1;
            RevisionsInfo newestRev = null;
            foreach(var itm in revs)
            {
                var r = new RevisionsInfo(itm);
                Revisions.Add(r);

                if (maxNum < r.RevisionNumber)
                {
                    maxNum = r.RevisionNumber;
                    newestRev = r;
                }

                // Each download fetches this revision for the dialog's FileInfo.
                r.DownloadCommand.Subscribe(_ => r.WriteFileWithDialog(FileInfo));
            }

            if(newestRev != null)
            {
                newestRev.IsNewest = true;
            }
        }

        /// <summary>
        /// A false or missing revisionControlled gives Disabled; otherwise "size" gives
        /// KeepByNumber, "duration" gives KeepByDate, and any other or missing limit type gives
        /// KeepAll.
        /// </summary>
        public static VersioningType GetVersioningTypeFromJson(JToken json)
        {
            var revisionControlled = json.TryGetValue("revisionControlled", false);
            if (!revisionControlled)
            {
                return HomeBox2Client.VersioningType.Disabled;
            }

            var revisionRetentionLimitType = json.TryGetValue("revisionRetentionLimitType", "");

            switch (revisionRetentionLimitType)
            {
                //バージョン保持数
                case "size":
                    return HomeBox2Client.VersioningType.KeepByNumber;

                //日付指定
                case "duration":
                    return HomeBox2Client.VersioningType.KeepByDate;

                //全部
                default:
                    return HomeBox2Client.VersioningType.KeepAll;
            }
        }

        /// <summary>
        /// Revisions are requested only when the details show versioning on. Revert handlers are
        /// attached after loading, so only the rows loaded here get them.
        /// </summary>
        public override async Task InitAsync()
        {
            IsLoading.Value = true;

            DeleteOldRevsCommand.Subscribe(generateDeleteOldRevsAsync(FileInfo));
            var details = await FileInfo.GetDetailsAsync();

            var versioningType = GetVersioningTypeFromJson(details);
            if (versioningType == HomeBox2Client.VersioningType.Disabled)
            {
                Init(details);
            }
            else
            {
                var revisions = await FileInfo.GetRevisionsAsync();
                Init(details, revisions);
            }

            foreach (var rev in Revisions)
            {
                rev.RevertCommand.Subscribe(async _ =>
                {
                    var result = App.ShowOkCancelMessageBox(Properties.Resources.MsgRevertAgree, Properties.Resources.CaptionReverting);
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    var b = await FileInfo.HomeBoxInfo.SaveAsync(FileInfo, rev);
                    if (!b)
                    {
                        App.ShowMessageBox(Properties.Resources.MsgSaveFailed);
                    }

                    // The reload runs even after a failed save, so the view then shows whatever
                    // InitAsync loads again.
                    FileInfo.ClearCache();
                    await ((VersioningPresenter)View).InitAsync(FileInfo);
                });
            }

            IsLoading.Value = false;
        }

        /// <summary>
        /// Confirms, then restores the loaded settings and switches to Disabled. If that differs
        /// from what was loaded, it saves Disabled and, after a successful save, reverts to the
        /// loaded settings and saves again; when versioning was already off, nothing is saved. It
        /// then reloads the view and disposes this view model.
        /// </summary>
        Action<object> generateDeleteOldRevsAsync(FileInfo fileInfo)
        {
            return async (obj) =>
            {
                var result = App.ShowOkCancelMessageBox(Properties.Resources.MsgDeleteOldFiles, Properties.Resources.CaptionDiscarding);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
                
                IsLoading.Value = true;

                //一度上の記録全て破棄する
                Revert();
                VersioningType.Value = HomeBox2Client.VersioningType.Disabled;

                //記録上の世代を変える場合はいったんディスにしてから
                if (IsValueChanged)
                {
                    var b = await fileInfo.HomeBoxInfo.SaveAsync(this);
                    if (!b)
                    {
                        App.ShowMessageBox(Properties.Resources.MsgSaveFailed);
                    }
                    else
                    {
                        //もう一度全て破棄して再度保存にて、セットしたバージョンが残った世代に記録される
                        Revert();
                        b = await fileInfo.HomeBoxInfo.SaveAsync(this);
                        if (!b)
                        {
                            App.ShowMessageBox(Properties.Resources.MsgSaveFailed);
                        }
                    }
                }


                fileInfo.ClearCache();
                await ((VersioningPresenter)View).InitAsync(fileInfo);

                // After InitAsync the view holds a new view model, so this one releases its
                // monitoring subscriptions.
                Dispose();
            };
        }

        protected override async Task<bool> ApplyAction()
        {
            // Returns false both when nothing changed and when the save fails, so an Apply with no
            // changes skips the reload.
            var b = IsValueChanged;
            if (b)
            {
                b = await FileInfo.HomeBoxInfo.SaveAsync(this);
            }
            return b;
        }

        protected override void CancelAction()
        {
            cancelCommand();
        }
    }
}
