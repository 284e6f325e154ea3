/*
 * Gives the client one cached object per host key for talking to an HTTP web API whose root comes
 * from an INI setting, and turns view-model edits into the form requests that API accepts.
 * GetHomeBoxInfoByHostName creates or returns the instance, and InitAsync fills UserId and
 * PortalId from the current user; until it succeeds, the ${userId} and ${portalId} placeholders in
 * URL templates expand to 0. Each request method picks a template, expands it with the private
 * format helpers into a path relative to WebApiRoot, and hands the absolute Uri to the shared
 * HttpRequestManager. UsePathToItemId chooses between templates that address an item by path, with
 * the action after a ':' segment, and templates built from its item id. Most SaveAsync overloads
 * use IsValueChanged flags to decide which requests to send, and those that send several requests
 * stop at the first failure.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace HomeBox2Client {
    public class HomeBoxInfo {
        /// <summary>
        /// Always ends with '/', which the constructor ensures, so the relative paths built by
        /// format resolve beneath it rather than replacing its last segment.
        /// </summary>
        public Uri WebApiRoot { get; }

        /// <summary>
        /// UserId, UserName, PortalId and UserType keep their defaults until InitAsync succeeds;
        /// UserId and PortalId are what the ${userId} and ${portalId} placeholders expand to.
        /// </summary>
        public int UserId { get; private set; }
        public string UserName { get; private set; }

        public int PortalId { get; private set; }

        public UserType UserType { get; private set; }
        /// <summary>
        /// True only when InitAsync read the exact string "administrator"; GetChildUsersOfRoleAsync
        /// uses it to ask for hidden users as well.
        /// </summary>
        public bool IsAdministrator => UserType == UserType.Administrator;

        /// <summary>
        /// Set to true only by a successful InitAsync and never reset in this class, so later
        /// InitAsync calls return at once without a request.
        /// </summary>
        public bool IsReady { get; private set; }

        /// <summary>
        /// True selects templates with ${path} and a ':action' segment, false selects templates
        /// with ${itemId}. Most methods read it on each call, so a change applies to the next
        /// request; the DetailPresenterVM and IndexInfo saves read it once per call.
        /// </summary>
        public bool UsePathToItemId { get; set; } = true;
        /// <summary>
        /// Private, so instances come only from GetHomeBoxInfoByHostName. Reads the API root from
        /// the HOST section's AutoUpload key and an optional timeout in seconds from the FAddOn
        /// section's TimeOut key.
        /// </summary>
        private HomeBoxInfo(string webDavHost) {
            var webApiRoot = App.ReadIniFile("HOST", "AutoUpload");
            // Without the trailing slash, resolving a relative path would replace the root's last
            // segment: a root ending in /api plus "currentUser" would lose /api. An empty setting
            // makes Last() throw InvalidOperationException.
            if (webApiRoot.Last() != '/') {
                webApiRoot += '/';
            }
            WebApiRoot = new Uri(webApiRoot);
            http = new HttpRequestManager(WebApiRoot);
            var timeout = App.ReadIniFile("FAddOn", "TimeOut");
            // -1 stays when the value does not parse, and it and any other value at or below zero
            // are ignored, so the HttpRequestManager keeps its own default timeout; "30" sets 30
            // seconds, while "abc" or "0" change nothing.
            double timeoutInSeconds = -1;
            try {
                timeoutInSeconds = Double.Parse(timeout);
            } catch (FormatException) { }
            if (timeoutInSeconds > 0) {
                http.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
            }
        }

        /// <summary>
        /// One manager per instance, used by every request method; its timeout is fixed once in the
        /// constructor.
        /// </summary>
        private HttpRequestManager http;
        /// <summary>
        /// Maps each host key to its single instance; entries are never removed, so IsReady, the
        /// user fields and UsePathToItemId persist for the life of the process.
        /// </summary>
        private static Dictionary<string, HomeBoxInfo> homeboxDic = new Dictionary<string, HomeBoxInfo>();
        /// <summary>
        /// Returns the cached instance for the key, or constructs, stores and returns a new one;
        /// repeated calls with the same key share all state. A null key makes the Dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public static HomeBoxInfo GetHomeBoxInfoByHostName(string webDavHost) {
            if (homeboxDic.ContainsKey(webDavHost)) {
                return homeboxDic[webDavHost];
            }
            var homebox = new HomeBoxInfo(webDavHost);
            homeboxDic[webDavHost] = homebox;
            return homebox;
        }

        /// <summary>
        /// Fetches /currentUser and copies its fields. A null response returns false and leaves
        /// IsReady false, so a later call tries again; once ready, calls return true with no
        /// request.
        /// </summary>
        public async Task<bool> InitAsync() {
            if (IsReady) {
                return true;
            }
            var json = await GetUserInfoAsync();
            if (json == null) {
                return false;
            }
            // A missing userId or portalId keeps the current value, 0 on a first run, instead of
            // failing; missing name parts become empty strings before ConcatName joins them.
            UserId = json.TryGetValue<int>("userId", UserId);
            PortalId = json.TryGetValue<int>("portalId", PortalId);
            var first = json.TryGetValue<string>("firstName", "");
            var family = json.TryGetValue<string>("familyName", "");
            UserName = ViewModelBase.ConcatName(first, family);
            var u = json.TryGetValue<string>("userType", "");
            // Only the exact lowercase "administrator" gives Administrator; any other value, or a
            // missing field, gives User.
            UserType = u == "administrator" ? UserType.Administrator : UserType.User;

            IsReady = true;
            return IsReady;
        }

        /// <summary>
        /// Expands ${userId} and ${portalId}, drops one leading '/', then runs String.Format with
        /// args. Dropping the slash makes the path relative, so with a root ending in /api/ the
        /// template "/currentUser" becomes "currentUser" and resolves under /api/. As String.Format
        /// runs last, any '{' or '}' left after expansion is parsed as a format item.
        /// </summary>
        private string format(string format, params object[] args) {
            // userId, portalId は固有値なので文字列として添付
            var path = format.Replace("${userId}", UserId.ToString())
                .Replace("${portalId}", PortalId.ToString());
            if (path.StartsWith("/")) {
                path = path.Substring(1);   // 1文字削除
            }
            return String.Format(path, args);
        }
        /// <summary>
        /// Replaces ${path} with FilePath and ${itemId} with ItemId before the user and portal
        /// pass, so one template may mix all four placeholders;
        /// "/repository/0/file/${itemId}/thumbnail" with ItemId 42 becomes
        /// "repository/0/file/42/thumbnail".
        /// </summary>
        private string format(FileInfo fileInfo, string format, params object[] args) {
            var path = format.Replace("${path}", fileInfo.FilePath)
                .Replace("${itemId}", fileInfo.ItemId.ToString());
            return this.format(path, args);
        }

        /// <summary>
        /// Each request kind has three overloads: the Uri form forwards to HttpRequestManager, and
        /// the template and FileInfo forms expand the template, fill {0}-style items from args, and
        /// resolve against WebApiRoot.
        /// </summary>
        public Task<JToken> GetJsonAsync(Uri uri) {
            return http.GetJsonAsync(uri);
        }
        public Task<JToken> GetJsonAsync(string format, params object[] args) {
            var path = this.format(format, args);
            return GetJsonAsync(new Uri(WebApiRoot, path));
        }
        public Task<JToken> GetJsonAsync(FileInfo fileInfo, string format, params object[] args) {
            var path = this.format(fileInfo, format, args);
            return GetJsonAsync(new Uri(WebApiRoot, path));
        }

        public Task<ImageSource> GetImageAsync(Uri uri) {
            return http.GetImageAsync(uri);
        }
        public Task<ImageSource> GetImageAsync(string format, params object[] args) {
            var path = this.format(format, args);
            return GetImageAsync(new Uri(WebApiRoot, path));
        }
        public Task<ImageSource> GetImageAsync(FileInfo fileInfo, string format, params object[] args) {
            var path = this.format(fileInfo, format, args);
            return GetImageAsync(new Uri(WebApiRoot, path));
        }

        public Task<byte[]> GetByteArrayAsync(Uri uri) {
            return http.GetByteArrayAsync(uri);
        }
        public Task<byte[]> GetByteArrayAsync(string format, params object[] args) {
            var path = this.format(format, args);
            return GetByteArrayAsync(new Uri(WebApiRoot, path));
        }
        public Task<byte[]> GetByteArrayAsync(FileInfo fileInfo, string format, params object[] args) {
            var path = this.format(fileInfo, format, args);
            return GetByteArrayAsync(new Uri(WebApiRoot, path));
        }

        /// <summary>
        /// Post results come back as JToken, while PUT and DELETE below report only success as
        /// bool.
        /// </summary>
        public Task<JToken> PostAsync(Uri uri, IEnumerable<KeyValuePair<string, string>> nameValueCollection) {
            return http.PostAsync(uri, nameValueCollection);
        }
        public Task<JToken> PostAsync(IEnumerable<KeyValuePair<string, string>> nameValueCollection, string format, params object[] args) {
            var path = this.format(format, args);
            return PostAsync(new Uri(WebApiRoot, path), nameValueCollection);
        }
        public Task<JToken> PostAsync(FileInfo fileInfo, IEnumerable<KeyValuePair<string, string>> nameValueCollection, string format, params object[] args) {
            var path = this.format(fileInfo, format, args);
            return PostAsync(new Uri(WebApiRoot, path), nameValueCollection);
        }

        public Task<bool> PutFormAsync(Uri uri, IEnumerable<KeyValuePair<string, string>> nameValueCollection) {
            return http.PutAsync(uri, nameValueCollection);
        }
        public Task<bool> PutFormAsync(IEnumerable<KeyValuePair<string, string>> nameValueCollection, string format, params object[] args) {
            var path = this.format(format, args);
            return PutFormAsync(new Uri(WebApiRoot, path), nameValueCollection);
        }
        public Task<bool> PutFormAsync(FileInfo fileInfo, IEnumerable<KeyValuePair<string, string>> nameValueCollection, string format, params object[] args) {
            var path = this.format(fileInfo, format, args);
            return PutFormAsync(new Uri(WebApiRoot, path), nameValueCollection);
        }

        public Task<bool> DeleteAsync(Uri uri, IEnumerable<KeyValuePair<string, string>> nameValueCollection) {
            return http.DeleteAsync(uri, nameValueCollection);
        }
        public Task<bool> DeleteAsync(IEnumerable<KeyValuePair<string, string>> nameValueCollection, string format, params object[] args) {
            var path = this.format(format, args);
            return DeleteAsync(new Uri(WebApiRoot, path), nameValueCollection);
        }
        public Task<bool> DeleteAsync(FileInfo fileInfo, IEnumerable<KeyValuePair<string, string>> nameValueCollection, string format, params object[] args) {
            var path = this.format(fileInfo, format, args);
            return DeleteAsync(new Uri(WebApiRoot, path), nameValueCollection);
        }

        /// <summary>
        /// Sends a delete with no form body; the permission, notification and index delete
        /// overloads further down end here with the entry's id as {0}.
        /// </summary>
        public Task<bool> DeleteAsync(FileInfo fileInfo, string format, params object[] args) {
            var path = this.format(fileInfo, format, args);
            return DeleteAsync(new Uri(WebApiRoot, path), null);
        }

        /// <summary>
        /// The template has no user or portal placeholder, which lets InitAsync call it before
        /// those values are known.
        /// </summary>
        public Task<JToken> GetUserInfoAsync() {
            return GetJsonAsync("/currentUser");
        }


        /// <summary>
        /// Uses the path-based template whatever UsePathToItemId says.
        /// </summary>
        public async Task<JToken> GetDetailsAsync(FileInfo fileInfo) {
            var format = (fileInfo.IsFile)
                ? "/repository/0/file/path/${path}"
                : "/repository/0/folder/path/${path}";
            return await GetJsonAsync(fileInfo, format);
        }

        /// <summary>
        /// Like the getters that follow, picks one of four templates: IsFile chooses file or
        /// folder, UsePathToItemId chooses path or item id; a folder with the flag off gives
        /// "/repository/0/folder/${itemId}/thumbnail".
        /// </summary>
        public async Task<ImageSource> GetThumbnailAsync(FileInfo fileInfo) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:thumbnail" : "/repository/0/file/${itemId}/thumbnail")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:thumbnail" : "/repository/0/folder/${itemId}/thumbnail");
            return await GetImageAsync(fileInfo, format);
        }

        /// <summary>
        /// The "?extended=true" query holds no braces, so String.Format leaves it unchanged.
        /// </summary>
        public async Task<JToken> GetPermissionsAsync(FileInfo fileInfo) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:permissions?extended=true" : "/repository/0/file/${itemId}/permissions?extended=true")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:permissions?extended=true" : "/repository/0/folder/${itemId}/permissions?extended=true");
            return await GetJsonAsync(fileInfo, format);
        }

        public async Task<JToken> GetNotificationsAsync(FileInfo fileInfo) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:notifications" : "/repository/0/file/${itemId}/notifications")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:notifications" : "/repository/0/folder/${itemId}/notifications");
            return await GetJsonAsync(fileInfo, format);
        }

        /// <summary>
        /// Reads the index values set on one item; the parameterless overload below lists all index
        /// definitions instead.
        /// </summary>
        public async Task<JToken> GetIndicesAsync(FileInfo fileInfo) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:indexes" : "/repository/0/file/${itemId}/indexes")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:indexes" : "/repository/0/folder/${itemId}/indexes");
            return await GetJsonAsync(fileInfo, format);
        }

        public Task<JToken> GetIndicesAsync() {
            return GetJsonAsync("/indexDefinitions");
        }

        /// <summary>
        /// Saves the detail pane in order: lock, then the current user's notification, then folder
        /// auto-revision. Each step runs only when its value changed, and a failed step stops the
        /// later ones; the last result is returned.
        /// </summary>
        public async Task<bool> SaveAsync(DetailPresenterVM vm) {
            var result = true;
            // Read once, so every request of this save uses the same addressing form even if the
            // flag changes meanwhile.
            var usePathToItemId = UsePathToItemId;

            // lock
            if (vm.IsLocked.IsValueChanged) {
                // Locking applies only to files; for a folder no request is sent and result stays
                // true.
                var list = new List<KeyValuePair<string, string>>() {
                    { "locked", vm.IsLocked.Value },
                };
                var format = (usePathToItemId) ? "/repository/0/file/path/${path}" : "/repository/0/file/${itemId}";
                if (vm.FileInfo.IsFile) {
                    result = await PutFormAsync(vm.FileInfo, list, format);
                }
            }

            if (result && vm.Notification.IsValueChanged) {
                // ${userId} places the current user's id in the URL, so this changes only that
                // user's subscription.
                var format = (vm.FileInfo.IsFile)
                    ? ((usePathToItemId) ? "/repository/0/file/path/${path}/:notification/user/${userId}" : "/repository/0/file/${itemId}/notification/user/${userId}")
                    : ((usePathToItemId) ? "/repository/0/folder/path/${path}/:notification/user/${userId}" : "/repository/0/folder/${itemId}/notification/user/${userId}");
                if (vm.Notification.Value) {
                    // Subscribing turns on all three events at once; unsubscribing deletes the
                    // subscription instead of sending false flags.
                    var list = new List<KeyValuePair<string, string>>() {
                        { "whenCreated", "true" },
                        { "whenUpdated", "true" },
                        { "whenDeleted", "true" },
                    };
                    result = await PutFormAsync(vm.FileInfo, list, format);
                } else {
                    result = await DeleteAsync(vm.FileInfo, null, format);
                }
            }

            // autoRevision for folder
            if (result && vm.IsAutoVersioning.IsValueChanged) {
                // Only folders get the autoRevision request; a file skips it and keeps the earlier
                // result.
                var list = new List<KeyValuePair<string, string>>() {
                    { "autoRevision", vm.IsAutoVersioning.Value },
                };
                var format = (usePathToItemId) ? "/repository/0/folder/path/${path}" : "/repository/0/folder/${itemId}";
                if (!vm.FileInfo.IsFile) {
                    result = result && await PutFormAsync(vm.FileInfo, list, format);
                }
            }

            return result;
        }
        /// <summary>
        /// Puts one role's explicit permissions on the item, with role.Id filling {0}; when
        /// generateNameValueCollection finds nothing to send it returns true with no request.
        /// </summary>
        public async Task<bool> SaveAsync(FileInfo fileInfo, RolePermissionInfo role) {
            var list = generateNameValueCollection(role, fileInfo.IsFile);
            if (list.Count() == 0) {
                return true;
            }
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:permission/role/{0}" : "/repository/0/file/${itemId}/permission/role/{0}")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:permission/role/{0}" : "/repository/0/folder/${itemId}/permission/role/{0}");
            return await PutFormAsync(fileInfo, list, format, role.Id);

        }
        /// <summary>
        /// Same as the role overload, addressed by user.Id under /permission/user/.
        /// </summary>
        public async Task<bool> SaveAsync(FileInfo fileInfo, UserPermissionInfo user) {
            var list = generateNameValueCollection(user, fileInfo.IsFile);
            if (list.Count() == 0) {
                return true;
            }
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:permission/user/{0}" : "/repository/0/file/${itemId}/permission/user/{0}")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:permission/user/{0}" : "/repository/0/folder/${itemId}/permission/user/{0}");
            return await PutFormAsync(fileInfo, list, format, user.Id);
        }

        /// <summary>
        /// Builds the permission form. It returns empty only when no flag changed and the entry is
        /// not selected; canCreate counts only for folders. SaveAsync(PermissionPresenterVM) calls
        /// the save overloads only for selected entries, so from there this check never returns
        /// empty.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> generateNameValueCollection(PermissionInfo info, bool isFile) {
            // 変更がないなら何もしない
            if (!info.Derived.IsValueChanged
                && !info.CanRead.IsValueChanged
                && !info.CanUpdate.IsValueChanged
                && !info.CanDelete.IsValueChanged
                && !info.CanAdminister.IsValueChanged
                && !info.IsSelected.Value
                && (isFile || !info.CanCreate.IsValueChanged)
                ) {
                return Enumerable.Empty<KeyValuePair<string, string>>();
            }
            // Switching derived on sends only derived=true, leaving the explicit flags out.
            if (info.Derived.IsValueChanged && info.Derived.Value) {
                var list = new List<KeyValuePair<string, string>>() {
                    { "derived", "true" },
                };
                return list;
            }
            // Otherwise all flags go out with derived=false; a folder whose CanRead changed sends
            // six pairs, a file five, as files have no canCreate.
            if (isFile) {
                var list = new List<KeyValuePair<string, string>>() {
                    { "derived", "false" },
                    { "canRead", info.CanRead.Value },
                    { "canUpdate", info.CanUpdate.Value },
                    { "canDelete", info.CanDelete.Value },
                    { "canAdminister", info.CanAdminister.Value },
                };
                return list;
            } else {
                var list = new List<KeyValuePair<string, string>>() {
                    { "derived", "false" },
                    { "canRead", info.CanRead.Value },
                    { "canUpdate", info.CanUpdate.Value },
                    { "canDelete", info.CanDelete.Value },
                    { "canAdminister", info.CanAdminister.Value },
                    { "canCreate", info.CanCreate.Value },
                };
                return list;
            }
        }

        /// <summary>
        /// Removes the role's permission entry from the item through the bodyless delete; the user
        /// overload below does the same by user.Id.
        /// </summary>
        public Task<bool> DeleteAsync(FileInfo fileInfo, RolePermissionInfo role) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:permission/role/{0}" : "/repository/0/file/${itemId}/permission/role/{0}")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:permission/role/{0}" : "/repository/0/folder/${itemId}/permission/role/{0}");
            return DeleteAsync(fileInfo, format, role.Id);
        }
        public Task<bool> DeleteAsync(FileInfo fileInfo, UserPermissionInfo user) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:permission/user/{0}" : "/repository/0/file/${itemId}/permission/user/{0}")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:permission/user/{0}" : "/repository/0/folder/${itemId}/permission/user/{0}");
            return DeleteAsync(fileInfo, format, user.Id);
        }
        /// <summary>
        /// Walks the permission list: unchanged entries are skipped, selected ones are saved and
        /// unselected ones deleted. The first failure returns false, and earlier requests already
        /// sent are not undone.
        /// </summary>
        public async Task<bool> SaveAsync(PermissionPresenterVM vm) {
            foreach (var info in vm.Permissions) {
                if (!info.IsValueChanged) {
                    continue;
                }
                // Stays false for an entry that is neither a role nor a user permission, which
                // ends the loop with false.
                var success = false;
                if (info is RolePermissionInfo) {
                    if (info.IsSelected.Value) {
                        success = await SaveAsync(vm.FileInfo, (RolePermissionInfo)info);
                    } else {
                        success = await DeleteAsync(vm.FileInfo, (RolePermissionInfo)info);
                    }
                } else if (info is UserPermissionInfo) {
                    if (info.IsSelected.Value) {
                        success = await SaveAsync(vm.FileInfo, (UserPermissionInfo)info);
                    } else {
                        success = await DeleteAsync(vm.FileInfo, (UserPermissionInfo)info);
                    }
                }
                if (!success) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Puts a role's notification flags on the item; unlike permission saves, it always sends
        /// the request.
        /// </summary>
        public Task<bool> SaveAsync(FileInfo fileInfo, RoleNotificationInfo role) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:notification/role/{0}" : "/repository/0/file/${itemId}/notification/role/{0}")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:notification/role/{0}" : "/repository/0/folder/${itemId}/notification/role/{0}");
            var list = generateNameValueCollection(role);
            return PutFormAsync(fileInfo, list, format, role.Id);
        }
        public Task<bool> SaveAsync(FileInfo fileInfo, UserNotificationInfo user) {
            var list = generateNameValueCollection(user);
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:notification/user/{0}" : "/repository/0/file/${itemId}/notification/user/{0}")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:notification/user/{0}" : "/repository/0/folder/${itemId}/notification/user/{0}");
            return PutFormAsync(fileInfo, list, format, user.Id);
        }

        /// <summary>
        /// Always sends all three event flags with their current values, changed or not.
        /// </summary>
        protected IEnumerable<KeyValuePair<string, string>> generateNameValueCollection(NotificationInfo info) {
            var list = new List<KeyValuePair<string, string>>() {
                { "whenCreated", info.WhenCreated.Value },
                { "whenUpdated", info.WhenUpdated.Value },
                { "whenDeleted", info.WhenDeleted.Value },
            };
            return list;
        }

        /// <summary>
        /// Removes the role's notification entry through the bodyless delete; the user overload
        /// below does the same by user.Id.
        /// </summary>
        public Task<bool> DeleteAsync(FileInfo fileInfo, RoleNotificationInfo role) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:notification/role/{0}" : "/repository/0/file/${itemId}/notification/role/{0}")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:notification/role/{0}" : "/repository/0/folder/${itemId}/notification/role/{0}");
            return DeleteAsync(fileInfo, format, role.Id);
        }
        public Task<bool> DeleteAsync(FileInfo fileInfo, UserNotificationInfo user) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:notification/user/{0}" : "/repository/0/file/${itemId}/notification/user/{0}")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:notification/user/{0}" : "/repository/0/folder/${itemId}/notification/user/{0}");
            return DeleteAsync(fileInfo, format, user.Id);
        }

        /// <summary>
        /// Unlike the permission save, there is no IsValueChanged check: every entry is saved or
        /// deleted by its IsSelected value, and an entry of another type or a failed request
        /// returns false.
        /// </summary>
        public async Task<bool> SaveAsync(NotificationPresenterVM vm) {
            foreach (var info in vm.Notifications) {
                var success = false;
                if (info is RoleNotificationInfo) {
                    if (info.IsSelected.Value) {
                        success = await SaveAsync(vm.FileInfo, (RoleNotificationInfo)info);
                    } else {
                        success = await DeleteAsync(vm.FileInfo, (RoleNotificationInfo)info);
                    }
                } else if (info is UserNotificationInfo) {
                    if (info.IsSelected.Value) {
                        success = await SaveAsync(vm.FileInfo, (UserNotificationInfo)info);
                    } else {
                        success = await DeleteAsync(vm.FileInfo, (UserNotificationInfo)info);
                    }
                }
                if (!success) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Saves one index on an item. A new index is first created by POST to /indexDefinition and
        /// then saved again through a fresh IndexInfo built from the response; an existing one may
        /// be renamed and have its value set.
        /// </summary>
        public async Task<bool> SaveAsync(FileInfo fileInfo, IndexInfo index) {
            bool isSuccess = true;
            string format;
            var usePathToItemId = UsePathToItemId;
            if (index.CreatedFlag.Value) {
                var list = new List<KeyValuePair<string, string>>() {
                    { "name", index.Name.Value },
                };
                // A null response means the definition was not created, so nothing else is tried.
                var result = await PostAsync(list, "/indexDefinition");
                if (result == null) {
                    return false;
                }

                if (index.Name.IsValueChanged || index.Value.IsValueChanged || index.IsSelected.IsValueChanged) {
                    // Only the name and value are copied from the edited index; the new id comes
                    // from the POST response.
                    var newIndex = new IndexInfo(result, true, false);
                    newIndex.Name.Value = index.Name.Value;
                    newIndex.Value.Value = index.Value.Value;
                    if (index.IsSelected.IsValueChanged) {
                        // Starting from the opposite of the wanted selection makes the next
                        // assignment a change, so the recursive save sees the selection as edited.
                        newIndex.InitIsSelected(!index.IsSelected.Value);
                        newIndex.IsSelected.Value = index.IsSelected.Value;
                    }
                    isSuccess = await SaveAsync(fileInfo, newIndex);
                    if (isSuccess) {
                        // The id is written back only on success, so the caller's index learns the
                        // server id of the new definition.
                        index.Id = newIndex.Id;
                    }
                    return isSuccess;
                } else {
                    // Nothing was edited beyond creation, so the POST alone is enough.
                    return true;
                }
            } else {
                if (index.Name.IsValueChanged) {
                    // The rename targets the shared definition, not the item, and runs before the
                    // value request.
                    isSuccess = isSuccess && await PutFormAsync(new List<KeyValuePair<string, string>>() {
                            { "name", index.Name.Value },
                        },
                        "/indexDefinition/{0}", index.Id);
                }
                // The value is sent when it changed and the rename did not fail, or when the index
                // was newly selected; isSuccess && before the await skips the request if an
                // earlier one failed.
                if ((isSuccess && index.Value.IsValueChanged) || (index.IsSelected.IsValueChanged && index.IsSelected.Value)) {
                    format = (fileInfo.IsFile)
                        ? ((usePathToItemId) ? "/repository/0/file/path/${path}/:index/{0}" : "/repository/0/file/${itemId}/index/{0}")
                        : ((usePathToItemId) ? "/repository/0/folder/path/${path}/:index/{0}" : "/repository/0/folder/${itemId}/index/{0}");
                    isSuccess = isSuccess && await PutFormAsync(fileInfo, new List<KeyValuePair<string, string>>() {
                            { "value", index.Value.Value },
                        },
                        format, index.Id);
                }
                return isSuccess;
            }
        }
        /// <summary>
        /// Removes the index value from the item; the overload below deletes the definition itself.
        /// </summary>
        public Task<bool> DeleteAsync(FileInfo fileInfo, IndexInfo info) {
            var format = (fileInfo.IsFile)
                ? ((UsePathToItemId) ? "/repository/0/file/path/${path}/:index/{0}" : "/repository/0/file/${itemId}/index/{0}")
                : ((UsePathToItemId) ? "/repository/0/folder/path/${path}/:index/{0}" : "/repository/0/folder/${itemId}/index/{0}");
            return DeleteAsync(fileInfo, format, info.Id);
        }
        public Task<bool> DeleteAsync(IndexInfo info) {
            // The cast picks the overload taking a name-value collection, since a bare null would
            // also fit the FileInfo overloads; the delete goes out with no form body.
            return DeleteAsync((IEnumerable<KeyValuePair<string, string>>)null, "/indexDefinition/{0}", info.Id);
        }

        /// <summary>
        /// A parentRoleId at or below 0 lists top-level roles; a positive one lists that role's
        /// children. A failed request or a zero totalResults gives an empty JArray, so callers can
        /// iterate without a null check.
        /// </summary>
        public async Task<JToken> GetRolesAsync(int parentRoleId = -1) {
            var format = (parentRoleId <= 0) ? "/experimental/roles" : $"/experimental/roles?parentRoleId={parentRoleId}";
            var result = await GetJsonAsync(format);
            if (result == null || result.TryGetValue("totalResults", 0) == 0) {
                return new JArray();
            }
            return result["roles"];
        }

        /// <summary>
        /// Takes the first role returned with count=1 as the everyone role; -1 means none was
        /// found or the request failed.
        /// </summary>
        public async Task<int> GetEveryoneRoleIdAsync() {
            var result = await GetJsonAsync($"/experimental/roles?count=1");
            var roles = result?["roles"];
            // Checking roles first ensures result is not null when TryGetValue runs.
            if (roles == null || result.TryGetValue("totalResults", 0) < 1) {
                return -1;
            }
            return roles[0].TryGetValue("roleId", -1);
        }

        /// <summary>
        /// Administrators also ask for hidden users; a failed request returns null rather than an
        /// empty array.
        /// </summary>
        public async Task<JToken> GetChildUsersOfRoleAsync(int roleId) {
            var format = (IsAdministrator) ? "/experimental/role/{0}/users?hidden=true" : "/experimental/role/{0}/users";
            var result = await GetJsonAsync(format, roleId);
            if (result != null) {
                return result["users"];
            }
            return null;
        }
        public Task<JToken> GetRoleByIdAsync(int roleId) {
            return GetJsonAsync("/role/{0}", roleId);
        }

        public Task<JToken> GetUserByIdAsync(int userId) {
            return GetJsonAsync("/user/{0}", userId);
        }

        /// <summary>
        /// Revisions exist only for files, so only file templates are offered here and in
        /// GetFileByRevision.
        /// </summary>
        public Task<JToken> GetRevisionsAsync(FileInfo fileInfo) {
            var format = (UsePathToItemId) ? "/repository/0/file/path/${path}/:revisions" : "/repository/0/file/${itemId}/revisions";
            return GetJsonAsync(fileInfo, format);
        }
        public Task<byte[]> GetFileByRevision(FileInfo fileInfo, int rev) {
            var format = (UsePathToItemId) ? "/repository/0/file/path/${path}/:revision/{0}/entity" : "/repository/0/file/${itemId}/revision/{0}/entity";
            return GetByteArrayAsync(fileInfo, format, rev);
        }

        /// <summary>
        /// Requests one page of audit logs. The filters go into a form-encoded query string that
        /// fills {0} after the '?' in the template.
        /// </summary>
        public async Task<JToken> GetAuditHistoriesAsync(FileInfo fileInfo, int countPerPage, int pageNumber, int operatorUserId, DateTime? operatedTimeFrom, DateTime? operatedTimeTo) {
            // Page numbers start at 0: 20 per page and page 3 give startIndex 60; a negative page
            // or non-positive count gives 0.
            var startIndex = (pageNumber < 0 || countPerPage <= 0) ? 0 : countPerPage * pageNumber;
            var queryList = new List<KeyValuePair<string, string>>() {
                { "startIndex", startIndex },
            };
            // A negative page sends no count, which GetAllAuditHistories relies on to request
            // every entry.
            if (pageNumber >= 0) {
                queryList.Add("count", countPerPage);
            }
            if (operatorUserId > 0) {
                queryList.Add("operatorUserId", operatorUserId);
            }
            // The date range is sent only when both ends are given; the DateTimeExtension helpers
            // widen it to cover the whole first and last day.
            if (operatedTimeFrom.HasValue && operatedTimeTo.HasValue) {
                queryList.Add("operatedTimeFrom", DateTimeExtension.GetMidnightOfTheDay(operatedTimeFrom.Value));
                queryList.Add("operatedTimeTo", DateTimeExtension.GetTheLastTickBeforeTheNextDay(operatedTimeTo.Value));
            }
            var format = (UsePathToItemId) ? "/repository/0/file/path/${path}/:auditLogs?{0}" : "/repository/0/file/${itemId}/auditLogs?{0}";
            // Passing the encoded query as an argument, not part of the template, keeps any braces
            // in it from being parsed by String.Format.
            var result = await GetJsonAsync(fileInfo, format, HttpRequestManager.FormUrlEncode(queryList));
            // A failed request gives null.
            return result?["auditLogs"];
        }
        public Task<JToken> GetAllAuditHistories(FileInfo fileInfo) {
            return GetAuditHistoriesAsync(fileInfo, 0, -1, -1, null, null);
        }

        /// <summary>
        /// Maps the chosen versioning mode to the file's revision settings and sends them in a
        /// single PUT to the file URL.
        /// </summary>
        public async Task<bool> SaveAsync(VersioningPresenterVM vm) {
            List<KeyValuePair<string, string>> data;
            string format;
            switch (vm.VersioningType.Value) {
                case VersioningType.Disabled:
                    data = new List<KeyValuePair<string, string>>() {
                        { "revisionControlled", "false" },
                    };
                    break;
                case VersioningType.KeepByNumber:
                    data = new List<KeyValuePair<string, string>>() {
                        { "revisionControlled", "true" },
                        { "revisionRetentionLimitType", "size" },
                        { "revisionRetentionSize", vm.NumberOfKeeps.Value },
                    };
                    break;
                case VersioningType.KeepByDate:
                    data = new List<KeyValuePair<string, string>>() {
                        { "revisionControlled", "true" },
                        { "revisionRetentionLimitType", "duration" },
                        { "revisionRetentionDuration", vm.NumberOfDates.Value },
                    };
                    break;
                // KeepAll turns revision control on without sending a retention limit.
                case VersioningType.KeepAll:
                    data = new List<KeyValuePair<string, string>>() {
                        { "revisionControlled", "true" },
                    };
                    break;
                default:
                    // An unknown VersioningType throws instead of sending a partial setting.
                    throw new Exception($"The saving method for the revision type '{vm.VersioningType.Value}' is not implemented.");
            }
            format = (UsePathToItemId) ? "/repository/0/file/path/${path}" : "/repository/0/file/${itemId}";
            return await PutFormAsync(vm.FileInfo, data, format);
        }
        /// <summary>
        /// Reverts the file to the given revision by a PUT to its revert endpoint.
        /// </summary>
        public Task<bool> SaveAsync(FileInfo fileInfo, RevisionsInfo rev) {
            var data = new List<KeyValuePair<string, string>>() {
                { "revisionNumber", rev.RevisionNumber },
            };
            var url = (UsePathToItemId) ? "/repository/0/file/path/${path}/:revert" : "/repository/0/file/${itemId}/revert";
            return PutFormAsync(fileInfo, data, url);
        }

        /// <summary>
        /// Creates a guest share by POST to /share and returns the server's JSON, or whatever
        /// PostAsync gives on failure.
        /// </summary>
        public async Task<JToken> SaveAsync(GuestSharingVM vm) {
            const string format = "yyyy-MM-ddTHH:mm:ss%K";
            // For a local date the expiry becomes the last second of that day: at UTC+9, local
            // midnight is 15:00 UTC the day before, plus 23:59:59 gives 14:59:59 UTC, shown after
            // the offset change as 23:59:59+09:00.
            var expireTimeInUTC = new DateTimeOffset(vm.Expiration.Value.Date.ToUniversalTime() + TimeSpan.FromHours(24) - TimeSpan.FromSeconds(1));
            var offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(expireTimeInUTC.DateTime);
            var offsetTime = expireTimeInUTC.ToOffset(offset);
            var data = new List<KeyValuePair<string, string>>() {
                { "expire", offsetTime.ToString(format) },
            };

            // The access key and the flag for sending it are added only when a password was
            // entered.
            if (!String.IsNullOrEmpty(vm.Password.Value)) {
                data.Add("accessKey", vm.Password.Value);
                data.Add("sendAccessKey", vm.IsPasswordInEmailBody.Value);
            }
            // Each shared file adds its own "path" pair; repeated keys are allowed as the form is
            // a list of pairs, not a dictionary.
            foreach (var path in vm.Files.Select(f => new FileInfo(f.FullPath))) {
                data.Add("path", "/" + path.FilePath);
            }
            if (!String.IsNullOrEmpty(vm.SendTo.Value)) {
                data.Add("text", vm.Text.Value);
                // Recipients are comma-separated and trimmed, each sent as its own mailAddress
                // pair; the message text goes only with recipients.
                foreach (var sentTo in vm.SendTo.Value.Split(',')) {
                    data.Add("mailAddress", sentTo.Trim());
                }
            }

            return await PostAsync(data, "/share");
        }
        /// <summary>
        /// Lists a folder's children and returns the items array, or null on a failed request.
        /// </summary>
        public async Task<JToken> GetItemsAsync(FolderInfo info) {
            // Four repeated "exclude" pairs become four exclude parameters in the encoded query,
            // leaving those fields out of each item.
            var excludeList = new[] {
                    new KeyValuePair<string, string>("exclude", "notification"),
                    new KeyValuePair<string, string>("exclude", "accessPermission"),
                    new KeyValuePair<string, string>("exclude", "childCount"),
                    new KeyValuePair<string, string>("exclude", "lockerUser"),
            };
            var format = (UsePathToItemId) ? "/repository/0/folder/path/${path}/:items?{0}" : "/repository/0/folder/${itemId}/items?{0}";
            var result = await GetJsonAsync(info, format, HttpRequestManager.FormUrlEncode(excludeList));
            // A failed request gives null.
            return result?["items"];
        }
    }
}
