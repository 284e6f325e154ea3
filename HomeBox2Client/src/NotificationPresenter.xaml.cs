using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace HomeBox2Client
{
	/// <summary>
	/// NotificationPresenter.xaml の相互作用ロジック
	/// </summary>
	public partial class NotificationPresenter : UserControl, IInitByFileInfoAsync, IInitByFolderInfoAsync, ICanUpdate
	{
		/// <summary>
		/// キャンセルボタン押下時のアクション
		/// </summary>
		public System.Action CancelCommand { get; set; }

		/// <summary>
		/// 更新可能フラグ
		/// </summary>
		public bool CanUpdate { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NotificationPresenter()
		{
			// A placeholder context so bindings to CanClose.Value work before the real view model
			// is assigned.
			this.DataContext = new { CanClose = new { Value = true } };
			this.InitializeComponent();
		}
		/// <summary>
		/// ファイル用初期化メソッド
		/// </summary>
		/// <param name="info">ファイル情報</param>
		/// <returns></returns>
		public async Task InitAsync(FileInfo info)
		{
			var vm = new NotificationPresenterVM(this, info, CancelCommand);
			this.DataContext = vm;
			await vm.InitAsync();
		}

		/// <summary>
		/// Folder用初期化メソッド
		/// </summary>
		/// <param name="folderInfo">フォルダ情報</param>
		/// <returns></returns>
		public Task InitAsync(FolderInfo folderInfo)
		{
			// A FolderInfo is a FileInfo, so folders use the same notification loading.
			return this.InitAsync((FileInfo)folderInfo);
		}
	}
}
