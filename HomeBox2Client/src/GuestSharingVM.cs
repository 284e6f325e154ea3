/*
 * Holds the state of a guest-sharing form for a set of files and checks it before a save. The
 * constructor wraps each file, wires OK so that it is enabled only while files remain, and reads
 * limits and flags from an INI file under the first file's path root, keeping built-in defaults
 * for anything absent. InitAsync must run after construction to fill in the user name, default
 * message and expiry from HomeBoxInfo. Each ShowMsg or ShowYesNo method shows a dialog and returns
 * true when the save must stop, so a caller can run them one after another.
 */
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace HomeBox2Client
{
    public partial class GuestSharingVM : ViewModelBase
    {
        public ReactiveProperty<string> SendTo { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Text { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<bool> IsTextEnabled { get; }
        public ReactiveProperty<DateTime> Expiration { get; } = new ReactiveProperty<DateTime>();
        public ReactiveProperty<string> Password { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<bool> IsPasswordInEmailBody { get; } = new ReactiveProperty<bool>();
        public ReactiveCollection<SharedFileInfo> Files { get; } = new ReactiveCollection<SharedFileInfo>();
        /// <summary>
        /// Set once in the constructor and then only changed through its Value by onChangedFiles;
        /// OkCommand's can-execute state follows it.
        /// </summary>
        public ReactiveProperty<bool> IsOkEnabled { get; set; }

        public bool DoesNeedEmailAddress { get; }
        public bool DoesNeedPassword { get; }

        public Uri WebUIUrlBase { get; }
        public string HostName { get; }
        public HomeBoxInfo HomeBoxInfo { get; }
        public string UserName { get; private set; }
        /// <summary>
        /// Captured once at construction, so it does not move forward if the window stays open past
        /// midnight.
        /// </summary>
        public DateTime Today { get; }
        /// <summary>
        /// Midnight of Today plus ExpirationMaxDays, e.g. 30 days by default.
        /// </summary>
        public DateTime ExpirationMax { get; }

        public ReactiveCommand OkCommand { get; }
        public ReactiveCommand CancelCommand { get; }

        public int PasswordPolicyMin { get; }
        public int PasswordPolicyMax { get; }
        public int MaxEmailAddresses { get; }
        public int MaxTextLength { get; }

        /// <summary>
        /// The settings come from the share-config.ini in a .settings folder one folder below the
        /// files' drive root (see readShareConfig); a missing key keeps its default.
        /// </summary>
        public GuestSharingVM(System.IO.FileInfo[] files)
        {
            foreach (var file in files)
            {
                var shared = new SharedFileInfo(file);
                // Removing an item raises CollectionChanged, which re-evaluates IsOkEnabled
                // through onChangedFiles.
                shared.DeleteCommand.Subscribe(_ => Files.Remove(shared));
                Files.Add(shared);
            }
            // The handler is attached after the loop, so the initial adds do not fire it and the
            // starting value is set here instead.
            IsOkEnabled = new ReactiveProperty<bool>(Files.Count != 0);
            Files.CollectionChanged += onChangedFiles;
            OkCommand = IsOkEnabled.ToReactiveCommand();
            CancelCommand = new ReactiveCommand();
            // Text is enabled only while SendTo holds a non-empty string, and each change also
            // runs onChangedIsSendTo.
            IsTextEnabled = SendTo.Select(s => !string.IsNullOrEmpty(s)).ToReactiveProperty();
            IsTextEnabled.Subscribe(onChangedIsSendTo);

            // files[0] is read here, so the array must contain at least one file.
            HostName = FileInfo.GetHostNameFromUNC(FileInfo.GetUniversalName(files[0].FullName));
            HomeBoxInfo = HomeBoxInfo.GetHomeBoxInfoByHostName(HostName);

            var config = new Dictionary<string, string>();
            // Keys and values are trimmed, and a later duplicate key overwrites an earlier one,
            // e.g. " MaxTextLength = 500 " stores "MaxTextLength" → "500".
            foreach (var pair in readShareConfig(getRootPath(files[0].FullName)))
            {
                config[pair.Key.Trim()] = pair.Value.Trim();
            }
            // A missing or unparsable value keeps the default, e.g. "MaxTextLength=abc" gives
            // 1000.
            int number(string key, int defaultValue) => config.TryGetValue(key, out var v) && int.TryParse(v, out var n) ? n : defaultValue;
            // Only a value bool.TryParse reads as true turns a flag on, e.g. "true" or "True";
            // "1", "yes" or a missing key leave it false.
            bool flag(string key) => config.TryGetValue(key, out var v) && bool.TryParse(v, out var f) && f;

            PasswordPolicyMin = number("PasswordPolicyMin", 8);
            PasswordPolicyMax = number("PasswordPolicyMax", 32);
            MaxEmailAddresses = number("MaxEmailAddresses", 10);
            MaxTextLength = number("MaxTextLength", 1000);
            DoesNeedEmailAddress = flag("DoesNeedEmailAddress");
            DoesNeedPassword = flag("DoesNeedPassword");
            Today = DateTime.Today;
            ExpirationMax = Today.AddDays(number("ExpirationMaxDays", 30));
            // A configured value that is not an absolute URI makes the Uri constructor throw.
            WebUIUrlBase = new Uri(config.TryGetValue("WebUIUrlBase", out var url) ? url : $"https://{HostName}/");
        }

        public async Task InitAsync()
        {
            await HomeBoxInfo.InitAsync();
            // UserName is only available after HomeBoxInfo.InitAsync completes, and the default
            // message is formatted with it.
            UserName = HomeBoxInfo.UserName;
            Text.Value = string.Format(Properties.Resources.GuestDefaultShareMessage, UserName);
            // The default expiry is three days from now, keeping the current time of day.
            Expiration.Value = DateTime.Now + TimeSpan.FromDays(3);
        }

        string getRequiredEmptyFieldsName()
        {
            var emptyFieldNames = new List<string>();

            if (DoesNeedEmailAddress && string.IsNullOrEmpty(SendTo.Value)) emptyFieldNames.Add(Properties.Resources.LabelFieldEmail);
            if (DoesNeedPassword && string.IsNullOrEmpty(Password.Value)) emptyFieldNames.Add(Properties.Resources.LabelFieldPassword);

            // An empty string tells ShowMsgIfRequiredFieldIsEmpty that nothing is missing.
            if (emptyFieldNames.Count() == 0) return "";

            // Names are joined one per line, e.g. "Email\nPassword" when both are missing.
            return emptyFieldNames.Aggregate((a, b) => a + "\n" + b);
        }

        public bool ShowMsgIfRequiredFieldIsEmpty()
        {
            var requiredField = getRequiredEmptyFieldsName();

            if (!string.IsNullOrEmpty(requiredField))
            {
                App.ShowMessageBox(Properties.Resources.MsgRequiredFiled, requiredField);
                return true;
            }
            else
            {
                return false;
            }
        }

        string getInvalidMailAddresses()
        {
            var wrongmailAddressList = new List<string>();
            // Called only when SendTo.Value is non-empty; empty pieces, e.g. from a trailing
            // comma, are skipped rather than reported.
            foreach(var mailAddressOrg in SendTo.Value.Split(','))
            {
                var mailAddress = mailAddressOrg.Trim();
                if (string.IsNullOrEmpty(mailAddress)) continue;

                try
                {
                    // The MailAddress constructor throws FormatException for a string it cannot
                    // parse as an address; only that case is collected here.
                    new MailAddress(mailAddress);
                }
                catch(FormatException)
                {
                    wrongmailAddressList.Add(mailAddress);
                }
            }
            if (wrongmailAddressList.Count() == 0) return "";
            // Bad addresses are joined with commas, e.g. "foo,bar@" for two rejected entries.
            return wrongmailAddressList.Aggregate((a, b) => a + "," + b);
        }

        public bool ShowMsgIfInvalidMailAddress()
        {
            var wrongmailAddress = "";
            
            if(!string.IsNullOrEmpty(SendTo.Value))
            {
                var emailAddressCount = SendTo.Value.Split(',').Length;
                // With the default limit of 10, eleven comma-separated entries show the too-many
                // message and skip the format check.
                if (emailAddressCount > MaxEmailAddresses)
                {
                    App.ShowMessageBox(Properties.Resources.MsgTooManyEmailAddresses, MaxEmailAddresses);
                    return true;
                }
                else
                {
                    wrongmailAddress = getInvalidMailAddresses();
                    
   
                    if (!string.IsNullOrEmpty(wrongmailAddress))
                    {
                        App.ShowMessageBox(Properties.Resources.MsgInvalidEmail, wrongmailAddress);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any character outside ASCII letters and digits makes the password invalid.
        /// </summary>
        static readonly Regex invalidPasswordRegex = new Regex("[^a-zA-Z0-9]", RegexOptions.Compiled);
        public bool ShowMsgIfInvalidPassword()
        {
            if (!string.IsNullOrEmpty(Password.Value))
            {
                // The character check comes before the length checks, so a short password with a
                // symbol reports the symbol.
                if (invalidPasswordRegex.IsMatch(Password.Value))
                {
                    App.ShowMessageBox(Properties.Resources.MsgPasswordContainsInvalidCharacter);
                    return true;
                }

                // With the default minimum of 8, a six-character "abc123" is reported as too
                // short.
                if (Password.Value.Length < PasswordPolicyMin)
                {
                    App.ShowMessageBox(Properties.Resources.MsgPasswordIsTooShort, PasswordPolicyMin);
                    return true;
                }

                // An empty password skips all three checks; ShowYesNoIfEmptyPassword handles that
                // case.
                if (PasswordPolicyMax < Password.Value.Length)
                {
                    App.ShowMessageBox(Properties.Resources.MsgPasswordIsTooLong, PasswordPolicyMax);
                    return true;
                }
            }

            return false;
        }

        public bool ShowMsgIfTextExceedsLimit()
        {
            // Text.Value must not be null here; InitAsync sets a default message before OK can be
            // handled.
            if(Text.Value.Length> MaxTextLength)
            {
                App.ShowMessageBox(Properties.Resources.MsgTooLongTexts, MaxTextLength);
                return true;
            }

            return false;
        }

        public bool ShowYesNoIfEmptyPassword()
        {
            var answeredNo = false;
            // A null or empty password both count as empty here.
            if (string.IsNullOrEmpty(Password.Value))
            {
                // Returns true, which stops the save, only when the user answers No; Yes continues
                // with no password.
                answeredNo = App.ShowYesNoMessageBox(Properties.Resources.MsgEmptyPassword) == MessageBoxResult.No;
            }
            return answeredNo;
        }

        /// <summary>
        /// Takes nothing from the JSON token; this view model's settings come from the INI file.
        /// </summary>
        protected override void SetParams(JToken json)
        {
        }

        /// <summary>
        /// The value needs at least one character and the key may not be empty, so lines such as
        /// "Key=" or "=x" are dropped; surrounding spaces are kept and trimmed by the constructor.
        /// </summary>
        static readonly Regex iniRegex = new Regex("(^[^=]+)[=:](.+)$", RegexOptions.Compiled);
        static IEnumerable<KeyValuePair<string, string>> readShareConfig(string rootPath)
        {
            return readIniFile(Path.Combine(rootPath, "Canon", ".settings", "share-config.ini"));
        }

        static IEnumerable<KeyValuePair<string, string>> readIniFile(string path)
        {
            var fi = new System.IO.FileInfo(path);
            // A missing file yields no pairs, so every setting keeps its default.
            if (!fi.Exists) return Enumerable.Empty<KeyValuePair<string, string>>();

            // Code page 932 is Shift-JIS; a byte sequence it cannot decode becomes a replacement
            // character.
            var shiftJIS = System.Text.Encoding.GetEncoding(932);

            // Lines starting with "#" or "!" are comments; a key ends at the first "=" or ":",
            // e.g. "a=b:c" gives key "a" and value "b:c". The query is lazy, so the file is read
            // when enumerated.
            return
                File.ReadLines(path, shiftJIS)
                .Where(l => !l.StartsWith("#") && !l.StartsWith("!"))
                .Select(l => iniRegex.Match(l))
                .Where(m => m.Success)
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value));
        }

        static string getRootPath(string path)
        {
            // Path.GetPathRoot gives "X:\" for "X:\dir\file.txt" and "\\server\share" for a UNC
            // path such as "\\server\share\dir\file.txt".
            return Path.GetPathRoot(path);
        }

        /// <summary>
        /// Receives IsTextEnabled; when the recipient field is cleared, the password-in-body option
        /// is reset so it cannot stay on without any addresses.
        /// </summary>
        void onChangedIsSendTo(bool f)
        {
            if (!f)
            {
                IsPasswordInEmailBody.Value = false;
            }
        }

        void onChangedFiles(object _, NotifyCollectionChangedEventArgs __)
        {
            // OK stays enabled only while at least one file remains in the list.
            IsOkEnabled.Value = Files.Count != 0;
        }
    }
}
