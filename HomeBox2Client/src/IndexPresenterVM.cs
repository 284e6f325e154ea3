using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HomeBox2Client.Properties;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.IO;

namespace HomeBox2Client
{
	// <summary>
	// インデックス写しかえモードでの表示ViewModel
	// </summary>
	public class IndexPresenterVM
		: PresenterViewModelBase
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="view">呼び出し元のView</param>
		/// <param name="info">ファイル情報</param>
		public IndexPresenterVM(IndexPresenter view, FileInfo info, Action cancelCommand)
			: base(view, info)
		{
			// Stored so CancelAction can forward the cancel to the caller; CancelAction invokes it
			// without a null check, so a null action throws on cancel.
			this.cancelCommand = cancelCommand;
			this.IsAdmin.Value = info.HomeBoxInfo.IsAdministrator;
		}

		/// <summary>
		/// インデックス表示用コマンドプロパティ
		/// </summary>
		public ReactiveCommand ShowIndexConfigureCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// インデックス
		/// </summary>
		public ReactiveCollection<IndexInfo> Indices { get; } = new ReactiveCollection<IndexInfo>();

		/// <summary>
		/// 管理者かどうかのフラグ
		/// </summary>
		public ReactiveProperty<bool> IsAdmin { get; } = new ReactiveProperty<bool>();

		/// <summary>
		/// パラメータをセットするメソッド
		/// </summary>
		/// <param name="json"></param>
		protected override void SetParams(JToken json)
		{
			foreach (var i in json)
			{
				// Loaded indices start selected with their baseline recorded, so only later
				// changes count as changed values.
				var n = new IndexInfo(i, this.CanUpdate);
				n.InitIsSelected(true);
				MonitorProperty(n);
				this.Indices.Add(n);
			}
		}

		public override async Task InitAsync()
		{
			this.IsLoading.Value = true;
			this.ShowIndexConfigureCommand.Subscribe(async _ =>
			{
				var w = new IndexConfigureWindow();
				w.Applied = async (indices) => {
					// This is a lazy query over Indices, so Contains below sees items added or
					// removed earlier in the same loop.
					var idList = this.Indices.Select(i => i.Id);
					foreach (var index in indices)
					{
						if (index.CreatedFlag.Value)
						{ /* add */
							var selected = index.IsSelected.Value;
							// Saved with IsSelected false and the chosen selection restored on the
							// copy, so the new item shows a selection change against a false
							// baseline.
							index.IsSelected.Value = false;
							await FileInfo.HomeBoxInfo.SaveAsync(FileInfo, index);
							// Refreshes all indices after the save; the returned value is not used
							// here.
							await FileInfo.GetAllIndicesAsync();
							var n = new IndexInfo(index);
							n.IsSelected.Value = selected;
							MonitorProperty(n);
							this.Indices.Add(n);
						}
						else if (index.DestroyFlag.Value)
						{ /* delete */
							// When the index already has a row in this panel, that row is deleted
							// and removed; otherwise the dialog's own object is.
							var idx = idList.Contains(index.Id)?
								this.Indices.First(i => i.Id == index.Id): /* update previous object */
								index; /* this is the second update */
							await FileInfo.HomeBoxInfo.DeleteAsync(idx);
							// Revert comes before removal so the removed row stops reporting
							// pending changes.
							idx.Revert();
							this.Indices.Remove(idx);
						}
						else if (index.IsValueChanged)
						{ /* update */
							var newer = index;
							if (index.Name.IsValueChanged)
							{
								await FileInfo.HomeBoxInfo.SaveAsync(FileInfo, index);
								if (index.IsSelected.IsValueChanged)
								{ /* if IsSelected will be changed, create new object twice */
									// Flipping before the copy and flipping back after makes the
									// copy's baseline the old selection, so the selection change
									// is still seen as pending.
									index.IsSelected.Value = !index.IsSelected.Value;
									newer = new IndexInfo(index);
									newer.IsSelected.Value = !newer.IsSelected.Value; /* newer pattern at first */
								}
								else
								{
									newer = new IndexInfo(index);
								}
								if (idList.Contains(index.Id))
								{ /* update previous object */
									var updated = this.Indices.First(i => i.Id == index.Id);
									updated.Name.Value = index.Name.Value; /* recovery is done when updated object is removed from this.Indices */
									// With no pending selection change the row is replaced by a
									// fresh copy whose baseline is its current state.
									if (!updated.IsSelected.IsValueChanged)
									{ /* if IsSelected will no change, insert updated object at first */
										var newed = new IndexInfo(updated);
										updated.Revert();
										this.Indices.Remove(updated);
										MonitorProperty(newed);
										this.Indices.Add(newed);
									}
									else
									{ /* if IsSelected will change, create new object twice */
										// Same double flip as above, keeping the selection change
										// pending on the replacement row.
										updated.IsSelected.Value = !updated.IsSelected.Value;
										var newed = new IndexInfo(updated);
										newed.IsSelected.Value = !newed.IsSelected.Value;
										updated.Revert();
										this.Indices.Remove(updated);
										MonitorProperty(newed);
										this.Indices.Add(newed);
									}
								}
							}
							if (idList.Contains(index.Id))
							{ /* override */
								var overrided = this.Indices.First(i => i.Id == index.Id);
								// Skipped when both values are null or empty, so an empty value
								// does not overwrite a null one and mark the row changed.
								if (!string.IsNullOrEmpty(overrided.Value.Value) || !string.IsNullOrEmpty(index.Value.Value)) {
									overrided.Value.Value = index.Value.Value;
								}
								// newer holds the chosen selection; a renamed index's own flag may
								// have been flipped back above.
								overrided.IsSelected.Value = newer.IsSelected.Value;
							}
							else
							{ /* newly prepared */
								MonitorProperty(newer);
								this.Indices.Add(newer);
							}
						}
					}
				};

				//　インデックスをキャッシュから削除
				this.FileInfo.ClearCache();
				// Started before ShowDialog, which blocks until the window closes, and awaited
				// afterwards.
				var init = w.InitAsync(this.FileInfo, this.Indices);
				w.ShowDialog();
				await init;
				
			});
			// Init calls SetParams, which fills Indices, so the loop below covers the indices loaded
			// here and the subscription after it the rows that the configure dialog adds later.
			Init(await FileInfo.GetIndicesAsync());
			foreach (var i in this.Indices)
			{
				i.DeleteCommand.Subscribe(obj =>
				{
					/* Test whether it is removed from Indices collection */
					i.IsSelected.Value = false;
				});
			}
			this.Indices.ObserveAddChanged().Subscribe(i => i.DeleteCommand.Subscribe(obj => i.IsSelected.Value = false));
			this.IsLoading.Value = false;
		}

		protected override async Task<bool> ApplyAction()
		{
			// Stops at the first failed item and returns false; earlier items stay saved.
			foreach (var index in this.ChangedValues)
			{
				var success = true;
				var i = index as IndexInfo;
				if (i.DestroyFlag.Value)
				{
					success = await this.FileInfo.HomeBoxInfo.DeleteAsync(i);
				}
				else
				{
					// A selected index is saved even when unchanged, so every selected entry is
					// written on apply.
					if (i.Name.IsValueChanged ||
						i.Value.IsValueChanged || i.IsSelected.Value || i.CreatedFlag.Value)
					{
						success = await this.FileInfo.HomeBoxInfo.SaveAsync(this.FileInfo, i);
					}
					// Only a change from selected to unselected removes the index from the file.
					if (!i.IsSelected.Value && i.IsSelected.IsValueChanged)
					{
						success = success && await this.FileInfo.HomeBoxInfo.DeleteAsync(this.FileInfo, i);
					}
				}
				if (!success)
				{
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// キャンセルコマンド実行アクション
		/// </summary>
		private Action cancelCommand;
		protected override void CancelAction() {
			this.cancelCommand();
		}
	}
}
