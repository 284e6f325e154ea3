/*
 * Holds the data shown in the detail panel for one file or folder and saves its editable settings.
 * The constructor counts a folder's immediate files and subfolders; InitAsync starts the detail,
 * thumbnail and size loads together, fills properties from the detail JSON and then sets edit
 * permissions. SetParams maps detail JSON onto the bindable properties and registers the three
 * editable flags with MonitorProperty. ApplyAction saves only when IsValueChanged is true, and
 * CancelAction hands off to the cancel action passed in by the view.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace HomeBox2Client
{
   public class DetailPresenterVM : PresenterViewModelBase
   {
      #region Privates
      /// <summary>
      /// Captured from the view at construction and invoked by CancelAction; a null value makes
      /// CancelAction throw a NullReferenceException.
      /// </summary>
      Action cancelCommand;
      #endregion
      #region Properties
      public bool IsFile { get; }
      public int FileCount { get; }
      public int DirectoryCount { get; }
      /// <summary>
      /// 管理者か
      /// </summary>
      public ReactiveProperty<bool> IsAdmin { get; } = new ReactiveProperty<bool>();
      /// <summary>
      /// 変更可能か
      /// </summary>
      public ReactiveProperty<bool> CanUpdateLock { get; } = new ReactiveProperty<bool>();
      public ReactiveProperty<bool> CanUpdateAutoVersioning { get; } = new ReactiveProperty<bool>();
      /// <summary>
      /// ファイルサイズ（単位付き）
      /// </summary>
      public ReactiveProperty<string> UnitedFileSize { get; } = new ReactiveProperty<string>();
      /// <summary>
      /// ファイルサイズ
      /// </summary>
      public ReactiveProperty<string> FileSize { get; } = new ReactiveProperty<string>();
      /// <summary>
      /// ファイル名
      /// </summary>
      public ReactiveProperty<string> Name { get; } = new ReactiveProperty<string>();
      /// <summary>
      /// フォルダのパス
      /// </summary>
      public ReactiveProperty<string> ParentFolderPath { get; } = new ReactiveProperty<string>();
      /// <summary>
      /// ファイルの種別
      /// </summary>
      public ReactiveProperty<string> TypeOfFile { get; } = new ReactiveProperty<string>();
      /// <summary>
      /// 作成者
      /// </summary>
      public ReactiveProperty<string> Auther { get; private set; } = new ReactiveProperty<string>();
      /// <summary>
      /// 作成日時
      /// </summary>
      public ReactiveProperty<DateTime> CreatedTime { get; } = new ReactiveProperty<DateTime>();
      /// <summary>
      /// 更新者
      /// </summary>
      public ReactiveProperty<string> ModifiedUser { get; } = new ReactiveProperty<string>();
      /// <summary>
      /// 更新日時
      /// </summary>
      public ReactiveProperty<DateTime> ModifiedTime { get; } = new ReactiveProperty<DateTime>();
      /// <summary>
      /// サムネイル
      /// </summary>
      public ReactiveProperty<ImageSource> ThumbnailImage { get; } = new ReactiveProperty<ImageSource>();
      #region Monitored
      /// <summary>
      /// Notification, IsLocked and IsAutoVersioning are the only properties SetParams passes to
      /// MonitorProperty.
      /// </summary>
      public MonitoredReactiveProperty<bool> Notification { get; } = new MonitoredReactiveProperty<bool>();
      public MonitoredReactiveProperty<bool> IsLocked { get; } = new MonitoredReactiveProperty<bool>();
      public MonitoredReactiveProperty<bool> IsAutoVersioning { get; } = new MonitoredReactiveProperty<bool>();
      #endregion
      #endregion
      public DetailPresenterVM(DetailPresenter view, FileInfo info, Action cancelCommand) : base(view, info)
      {
         this.cancelCommand = cancelCommand;

         IsFile = info.IsFile;
         if (!IsFile) {
            // Both counts cover only the folder's direct children, not nested ones, and stay 0 for
            // a file.
            FileCount = Directory.GetFiles(info.File.FullName).Count();
            DirectoryCount = Directory.GetDirectories(info.File.FullName).Count();
         }
      }
      public override async Task InitAsync()
      {
         IsLoading.Value = true;
         // All three tasks start before any await, so they run at the same time; for a file,
         // setFileSize requests the details a second time.
         var initTask = FileInfo.GetDetailsAsync();
         var thumbTask = FileInfo.GetThumbnailAsync();
         var sizeTask = setFileSize();

         // Only details and thumbnail are awaited here, so the loading flag clears before the size
         // text is filled; a failure in the size task surfaces at the await below.
         await Task.WhenAll(initTask, thumbTask);
         Init(initTask.Result);
         ThumbnailImage.Value = thumbTask.Result;
         IsLoading.Value = false;

         await sizeTask;

         // Permissions are set only after the size task finishes; lock and auto-versioning become
         // editable for an administrator or when the item reports CanAdminister.
         IsAdmin.Value = FileInfo.HomeBoxInfo.IsAdministrator;
         CanUpdateLock.Value = IsAdmin.Value || FileInfo.CanAdminister;
         CanUpdateAutoVersioning.Value = IsAdmin.Value || FileInfo.CanAdminister;
      }
      /// <summary>
      /// 保存
      /// </summary>
      /// <returns></returns>
      public Task<bool> SaveAsync()
      {
         return FileInfo.HomeBoxInfo.SaveAsync(this);
      }
      async Task setFileSize()
      {
         long fileSize = 0;
         if (FileInfo is FolderInfo) {
            fileSize = await (FileInfo as FolderInfo).GetFolderSizeRecursivlyAsync();
         }
         else {
            var info = await FileInfo.GetDetailsAsync();
            fileSize = info.TryGetValue("fileSize", 0L);
         }

         // For 1234567 bytes this gives "(1,234,567 " followed by the byte label and ")", using
         // the group separator of the current culture.
         FileSize.Value = string.Format("({0:#,0} {1})", fileSize, Properties.Resources.LabelDetailByte);
         string byteSize = "";
         string sizeUnit = "";
         // ConvertByteSize fills the number text and unit through the ref arguments;
         // UnitedFileSize then prefixes a file-size label for files or a total-size label for
         // folders.
         FileInfo.ConvertByteSize(fileSize, ref byteSize, ref sizeUnit);
         UnitedFileSize.Value = string.Format("{0} {1}{2}",
            IsFile ? Properties.Resources.LabelDetailFileSize : Properties.Resources.LabelDetailTotalSize, 
            byteSize, 
            sizeUnit);
      }
      protected override async Task<bool> ApplyAction()
      {
         // With no change recorded, the method returns false without calling SaveAsync.
         bool isOk = IsValueChanged;
         if (isOk) {
            isOk = await SaveAsync();
         }
         return isOk;
      }
      protected override void CancelAction()
      {
         cancelCommand();
      }
      protected override void SetParams(JToken json)
      {
         // 名前
         Name.Value = json.TryGetValue("name", Name.Value);
         // パス
         var parentFolder = json.TryGetValue("parentFolderPath", ParentFolderPath.Value);
         // Ensures a trailing slash: "docs/a" becomes "docs/a/", "docs/" stays unchanged, and null
         // or empty is stored as is.
         if (!string.IsNullOrEmpty(parentFolder) && !parentFolder.EndsWith("/")) {
            parentFolder += "/";
         }
         ParentFolderPath.Value = parentFolder;
         // ファイルの種別
         TypeOfFile.Value = json.TryGetValue("typeOfFile", TypeOfFile.Value);
         // 作成者
         var firstName = json.TryGetValue("creatorUserFirstName", "");
         // Missing name parts fall back to an empty string before ConcatName joins them.
         var famName = json.TryGetValue("creatorUserFamilyName", "");
         Auther.Value = ConcatName(firstName, famName);
         // 作成日時
         CreatedTime.Value = json.TryGetValue("createdTime", CreatedTime.Value);
         // 更新者
         var mFirstName = json.TryGetValue("modifierUserFirstName", "");
         var mFamName = json.TryGetValue("modifierUserFamilyName", "");
         ModifiedUser.Value = ConcatName(mFirstName, mFamName);
         // 更新日時
         ModifiedTime.Value = json.TryGetValue("modifiedTime", ModifiedTime.Value);
         // 更新通知
         Notification.Value = json.TryGetValue("notification", Notification.Value);
         // Each monitored flag is assigned its loaded value first and then registered.
         MonitorProperty(Notification);
         // ロック
         IsLocked.Value = json.TryGetValue("locked", IsLocked.Value);
         MonitorProperty(IsLocked);
         // 自動バージョニング
         IsAutoVersioning.Value = json.TryGetValue("autoRevision", IsAutoVersioning.Value);
         MonitorProperty(IsAutoVersioning);
      }
      /// <summary>
      /// 保存ダイアログ
      /// </summary>
      /// <param name="fileName"></param>
      /// <param name="extension"></param>
      public void ShowSaveFileDialog(string fileName, string extension)
      {
         // The dialog adds DefaultExt when the user types a name with no extension.
         var dialog = new SaveFileDialog() {
            FileName = fileName,
            DefaultExt = extension,
         };

         dialog.ShowDialog();
      }
   }
}
