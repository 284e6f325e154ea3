/*
 * Base for dialog view models with OK, Apply and Cancel commands, bound to a UserControl view and
 * the FileInfo it edits. Apply runs the subclass's ApplyAction and, if it succeeds, clears the
 * file's cache and re-initializes the view through IInitByFolderInfoAsync or IInitByFileInfoAsync.
 * OK saves only when updates are allowed and something changed, then closes through CancelAction
 * unless the save failed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Reactive.Bindings;

namespace HomeBox2Client
{
    public abstract class PresenterViewModelBase : ViewModelBase
    {
        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ApplyCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public bool CanUpdate
        {
            get { return (bool)this.GetValue(CanUpdateProperty); }
            set { SetValue(CanUpdateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CanUpdate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CanUpdateProperty =
            DependencyProperty.Register("CanUpdate", typeof(bool), typeof(PresenterViewModelBase));

        protected UserControl View;
        public FileInfo FileInfo { get; }

        public PresenterViewModelBase(UserControl view, FileInfo info) 
        {
            this.FileInfo = info;
            this.View = view;

            // CanUpdate is copied only here; a view without ICanUpdate leaves it at the property's
            // default, false, so OK then only closes.
            var cu = view as ICanUpdate;
            if (cu != null)
            {
                CanUpdate = cu.CanUpdate;
            }

            CancelCommand.Subscribe(_ =>
            {
                CancelAction();
            });

            // The Apply handler is picked once, by the runtime type of info, and its cast of View
            // throws InvalidCastException if the view lacks the matching init interface.
            var folderInfo = info as FolderInfo;
            if (folderInfo != null)
            {
                ApplyCommand.Subscribe(async _ =>
                {
                    var b = await ApplyAction();
                    // A false result skips the cache clear and the reload, so the view keeps its
                    // edited values.
                    if (!b)
                    {
                        return;
                    }

                    folderInfo.ClearCache();
                    var inited = (IInitByFolderInfoAsync)View;
                    await inited.InitAsync(folderInfo);
                });
            }
            else
            {
                ApplyCommand.Subscribe(async _ =>
                {
                    var b = await ApplyAction();
                    if (!b)
                    {
                        return;
                    }

                    info.ClearCache();
                    var inited = (IInitByFileInfoAsync)View;
                    await inited.InitAsync(info);
                });
            }

            OkCommand.Subscribe(async _ =>
            {
                // Awaited like Apply, so an exception in the save is not lost.
                await OkAction();
            });
        }

        /// <summary>
        /// Closes without saving when updates are off or nothing changed; otherwise it saves first
        /// and closes only if ApplyAction returns true.
        /// </summary>
        protected async Task OkAction()
        {
            if (CanUpdate)
            {
                var staysOpen = IsValueChanged;
                if (staysOpen)
                {
                    // A failed save returns early and leaves the dialog open.
                    staysOpen = !await ApplyAction();
                }

                if (staysOpen)
                {
                    return;
                }
                CancelAction();
            }
            else
            {
                CancelAction();
            }
        }

        public abstract Task InitAsync();
        /// <summary>
        /// Returns true only on a successful save; false skips the reload after Apply and keeps the
        /// dialog open after OK.
        /// </summary>
        protected abstract Task<bool> ApplyAction();
        protected abstract void CancelAction();

    }
}
