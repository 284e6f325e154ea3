using Newtonsoft.Json.Linq;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.IO;
using HomeBox2Client.Properties;

namespace HomeBox2Client
{
	/// <summary>
	/// 抽象フォルダ情報クラス
	/// </summary>
	public class FolderInfo : FileInfo
	{
		/// <summary>
		/// フォルダサイズのキャッシュ
		/// </summary>
		private long sizeCache = -1;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="path"></param>
		public FolderInfo(String path) : base(path) {}

		/// <summary>
		/// キャッシュされたデータをクリアする
		/// </summary>
		public override void ClearCache() {
			base.ClearCache();
			// -1 marks the cached size as unknown so the next request recomputes it.
			this.sizeCache = -1;
		}

		/// <summary>
		/// 自分以下のファイルサイズを集計する。
		/// </summary>
		/// <returns></returns>
		public async Task<long> GetFolderSizeRecursivlyAsync() {
			// Any negative value triggers a full recursive recount; zero is a valid cached size.
			if (this.sizeCache < 0) {
				var acc = 0L;

				var jsonFolder = await this.HomeBoxInfo.GetItemsAsync(this);
				// A failed listing counts as empty and is not cached, so the next request lists again.
				if (jsonFolder is null) {
					return 0;
				}
				foreach (var item in jsonFolder) {
					if (item.TryGetValue<string>("itemType", "") == "folder") {
						// Child folders are new objects, so their own size caches are not reused
						// between calls.
						var fi = new FolderInfo(this.LocalPath + @"\" + item["name"]);
						await fi.InitAsync();
						acc += await fi.GetFolderSizeRecursivlyAsync();
					} else {
						// Items with no fileSize count as 0; sizes and the running total are longs.
						acc += item.TryGetValue("fileSize", 0L);
					}
				}
				this.sizeCache = acc;
			}
			return this.sizeCache;
		}
	}
}
