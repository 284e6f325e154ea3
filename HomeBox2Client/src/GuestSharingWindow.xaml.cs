/*
 * Opens a guest-sharing window for the given file paths. Paths that do not exist are dropped, and
 * the window closes itself if no files remain or if more than MaxFileCount remain. Otherwise it
 * sets a GuestSharingVM as DataContext and awaits that view model's InitAsync. Only then does it
 * wire OK to a chain of checks, a save through HomeBoxInfo.SaveAsync and a success dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace HomeBox2Client
{
    public partial class GuestSharingWindow
    {
        /// <summary>
        /// Work is deferred to Loaded so that Close() inside initAsync runs on a window that is
        /// already shown; the setup is awaited so that an exception in it is not lost.
        /// </summary>
        public GuestSharingWindow(IEnumerable<string> filePathList)
        {
            InitializeComponent();
            Loaded += async (_, __) => { await initAsync(filePathList); };
        }

        async Task<bool> initAsync(IEnumerable<string> filePathList)
        {
            // The filter is lazy and drops missing paths without any message, so three paths with
            // one missing leave two FileInfo items.
            var infoList = filePathList   .Select(f => new System.IO.FileInfo(f)).Where(f=>f.Exists);
            return await initAsync(infoList.ToArray());
        }

        public int MaxFileCount { get; } = 50;

        async Task<bool> initAsync(System.IO.FileInfo[] fileInfoList)
        {
            // A list that is empty only after filtering also closes here without a message.
            if (fileInfoList.Count() == 0)
            {
                Close();
                return false;
            }

            // With 51 files the message shows 50 and the window closes, while exactly 50 files
            // pass.
            if(fileInfoList.Count() > MaxFileCount)
            {
                App.ShowMessageBox(Properties.Resources.MsgTooManyFilesSpecified,MaxFileCount);
                Close();
                return false;
            }

            var vm = new GuestSharingVM(fileInfoList);
            DataContext = vm;
            // Cancel is subscribed before the await, but OK is subscribed after it, so pressing OK
            // during initialization does nothing here.
            vm.CancelCommand.Subscribe(_ => Close());

            await vm.InitAsync();

            vm.OkCommand.Subscribe(async _ =>
            {
                // Checks run in this order, and the first one that returns true ends the handler
                // before anything is saved.
                if (vm.ShowMsgIfRequiredFieldIsEmpty()) return;
                if (vm.ShowMsgIfInvalidMailAddress()) return;
                if (vm.ShowMsgIfInvalidPassword()) return;
                if (vm.ShowYesNoIfEmptyPassword()) return;
                if (vm.ShowMsgIfTextExceedsLimit()) return;

                var res = await vm.HomeBoxInfo.SaveAsync(vm);
                // A null result keeps the window open with an error, so the user can retry.
                if (res!=null)
                {
                    if(string.IsNullOrEmpty(vm.SendTo.Value))
                    {
                        new SaveSucceededDialog(
                            res.TryGetValue("shareId",""),
                            vm.WebUIUrlBase,
                            vm.Password.Value ,
                            vm.Expiration.Value.ToString(Properties.Resources.DateDescribeFormat),
                            vm.IsPasswordInEmailBody.Value
                            ).Show();
                    }
                    else
                    {
                        new SaveSucceededDialog(
                            vm.Password.Value ,
                            vm.Expiration.Value.ToString(Properties.Resources.DateDescribeFormat),
                            vm.IsPasswordInEmailBody.Value
                            ).Show();
                    }
                    
                    Close();
                }
                else
                {
                    App.ShowMessageBox(Properties.Resources.MsgFileShareNG);
                }

            });
            return true;
        }
    }
}
