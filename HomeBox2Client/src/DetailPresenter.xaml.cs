/*
 * Hosts the detail panel for a file or folder: InitAsync builds a DetailPresenterVM for the item,
 * makes it the DataContext, then awaits its loading. CancelCommand must be set before InitAsync,
 * because the view model captures it when it is constructed.
 */
using Reactive.Bindings;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace HomeBox2Client
{
   public partial class DetailPresenter : UserControl, IInitByFileInfoAsync, IInitByFolderInfoAsync,
      ICanUpdate
   {
      #region Commands
      /// <summary>
      /// キャンセルコマンド
      /// </summary>
      public Action CancelCommand { get; set; }
      #endregion
      #region Accessors
      /// <summary>
      /// 更新可能
      /// </summary>
      public bool CanUpdate { get; set; }
      #endregion
      public DetailPresenter()
      {
         InitializeComponent();

         // Until InitAsync runs, bindings see a placeholder object exposing only View, set to
         // true.
         DataContext = new { View = new ReactiveProperty<bool>(true) };
      }
      public async Task InitAsync(FileInfo fileInfo)
      {
         var vm = new DetailPresenterVM(this, fileInfo, CancelCommand);
         DataContext = vm;
         await vm.InitAsync();
      }
      public async Task InitAsync(FolderInfo folderInfo)
      {
         var vm = new DetailPresenterVM(this, folderInfo, CancelCommand);
         DataContext = vm;
         await vm.InitAsync();
      }
   }
}
