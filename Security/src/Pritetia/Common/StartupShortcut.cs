namespace Pritetia.Common
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Security.Principal;
	using System.Text;
	using System.Windows.Forms;

	using Pritetia.Common.Properties;

	public static class StartupShortcut
	{
		#region Constants

		/// <summary>
		/// These arguments tell an elevated relaunch of this executable which all-users change to
		/// make; ParseArgsForShortcut must match them exactly.
		/// </summary>
		const string str_InstallShortcut = "--InstallShortcutForStartup_31267";
		const string str_UninstallShortcut = "--UninstallShortcutForStartup_31267";

		#endregion

		#region Win32 stuff

		const Int32 MAX_PATH = 260;

		[Flags]
		public enum SLGP_FLAGS : UInt32
		{
			SHORTPATH = 0x1,
			UNCPRIORITY = 0x2,
			RAWPATH = 0x4
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
		public struct WIN32_FIND_DATAW
		{
			public UInt32 dwFileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			public UInt32 nFileSizeHigh;
			public UInt32 nFileSizeLow;
			public UInt32 dwReserved0;
			public UInt32 dwReserved1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string cFileName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
			public string cAlternateFileName;
		}

		[Flags]
		public enum SLR_FLAGS : UInt32
		{
			/// <summary>
			/// Do not display a dialog box if the link cannot be resolved. When SLR_NO_UI is set, 
			/// the high-order word of fFlags can be set to a time-out value that specifies the 
			/// maximum amount of time to be spent resolving the link. The function returns if the 
			/// link cannot be resolved within the time-out duration. If the high-order word is set 
			/// to zero, the time-out duration will be set to the default value of 3,000 milliseconds 
			/// (3 seconds). To specify a value, set the high word of fFlags to the desired time-out 
			/// duration, in milliseconds.
			/// </summary>
			NO_UI = 0x1,

			ANY_MATCH = 0x2,

			/// <summary>
			/// If the link object has changed, update its path and list of identifiers. 
			/// If SLR_UPDATE is set, you do not need to call IPersistFile::IsDirty to determine 
			/// whether or not the link object has changed.
			/// </summary>
			UPDATE = 0x4,

			/// <summary>
			/// Do not update the link information.
			/// </summary>
			NOUPDATE = 0x8,

			/// <summary>
			/// Do not execute the search heuristics.
			/// </summary>
			NOSEARCH = 0x10,

			/// <summary>
			/// Do not use distributed link tracking.
			/// </summary>
			NOTRACK = 0x20,

			/// <summary>
			/// Disable distributed link tracking. By default, distributed link tracking tracks 
			/// removable media across multiple devices based on the volume name. It also uses the 
			/// Universal Naming Convention (UNC) path to track remote file systems whose drive 
			/// letter has changed. Setting SLR_NOLINKINFO disables both types of tracking.
			/// </summary>
			NOLINKINFO = 0x40,

			/// <summary>
			/// Call the Microsoft Windows Installer.
			/// </summary>
			INVOKE_MSI = 0x80,

			/// <summary>
			/// Includes the NO_UI bit together with other bits.
			/// </summary>
			UI_WITH_MSG_PUMP = NO_UI | 0x101
		}

		/// <summary>
		/// The IShellLink interface allows Shell links to be created, modified, and resolved
		/// </summary>
		[ComImport()]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[Guid("000214F9-0000-0000-C000-000000000046")]
		public interface IShellLinkW
		{
			/// <summary>
			/// Retrieves the path and file name of a Shell link object
			/// </summary>
			void GetPath([Out(), MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, ref WIN32_FIND_DATAW pfd, SLGP_FLAGS fFlags);
			/// <summary>
			/// Retrieves the list of item identifiers for a Shell link object
			/// </summary>
			void GetIDList(out IntPtr ppidl);
			/// <summary>
			/// Sets the pointer to an item identifier list (PIDL) for a Shell link object.
			/// </summary>
			void SetIDList(IntPtr pidl);
			/// <summary>
			/// Retrieves the description string for a Shell link object
			/// </summary>
			void GetDescription([Out(), MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
			/// <summary>
			/// Sets the description for a Shell link object. The description can be any application-defined string
			/// </summary>
			void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
			/// <summary>
			/// Retrieves the name of the working directory for a Shell link object
			/// </summary>
			void GetWorkingDirectory([Out(), MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
			/// <summary>
			/// Sets the name of the working directory for a Shell link object
			/// </summary>
			void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
			/// <summary>
			/// Retrieves the command-line arguments associated with a Shell link object
			/// </summary>
			void GetArguments([Out(), MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
			/// <summary>
			/// Sets the command-line arguments for a Shell link object
			/// </summary>
			void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
			/// <summary>
			/// Retrieves the hot key for a Shell link object
			/// </summary>
			void GetHotkey(out UInt16 pwHotkey);
			/// <summary>
			/// Sets a hot key for a Shell link object
			/// </summary>
			void SetHotkey(UInt16 wHotkey);
			/// <summary>
			/// Retrieves the show command for a Shell link object
			/// </summary>
			void GetShowCmd(out ShowHide piShowCmd);
			/// <summary>
			/// Sets the show command for a Shell link object. The show command sets the initial show state of the window.
			/// </summary>
			void SetShowCmd(ShowHide iShowCmd);
			/// <summary>
			/// Retrieves the location (path and index) of the icon for a Shell link object
			/// </summary>
			void GetIconLocation([Out(), MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
			/// <summary>
			/// Sets the location (path and index) of the icon for a Shell link object
			/// </summary>
			void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
			/// <summary>
			/// Sets the relative path to the Shell link object
			/// </summary>
			void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
			/// <summary>
			/// Attempts to find the target of a Shell link, even if it has been moved or renamed
			/// </summary>
			void Resolve(IntPtr hwnd, SLR_FLAGS fFlags);
			/// <summary>
			/// Sets the path and file name of a Shell link object
			/// </summary>
			void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
		}

		[ComImport]
		[Guid("00021401-0000-0000-C000-000000000046")]
		public class ShellLinkObject
		{
		}

		public enum ShowHide : uint
		{
			Hide = 0,
			Maximize = 3,
			Minimize = 6,
			Restore = 9,
			Show = 5,
			ShowMaximized = 3,
			ShowMinimized = 2,
			ShowMinNoActive = 7,
			ShowNA = 8,
			ShowNoActivate = 4,
			ShowNormal = 1
		}

		#endregion

		#region Auxiliary Functions

		public enum ShortcutFor
		{
			AllUsers,
			CurrentUser
		}

		private static string GetStartupPath(ShortcutFor shortcutFor)
		{
			return Environment.GetFolderPath(
				(shortcutFor == ShortcutFor.CurrentUser ? Environment.SpecialFolder.Startup : Environment.SpecialFolder.CommonStartup),
				Environment.SpecialFolderOption.None
			);
		}

		#region Find shortcut

		private static string FindStartupShortcut(ShortcutFor shortcutFor)
		{
			// Subfolders are searched as well, and the first match wins; a missing or unreadable
			// folder throws out of this method, since the catch covers only a single file.
			foreach (string path in Directory.GetFiles(GetStartupPath(shortcutFor), "*.lnk", SearchOption.AllDirectories))
				try
				{
					var shortcut = (IShellLinkW)(new ShellLinkObject());
					IPersistFile file = (IPersistFile)shortcut;
					file.Load(path, 0);
					// NO_UI keeps the shell from showing UI while resolving; any failure here
					// skips this file through the empty catch.
					shortcut.Resolve(IntPtr.Zero, SLR_FLAGS.NO_UI);

					StringBuilder sb = new StringBuilder(256);
					shortcut.GetDescription(sb, sb.Capacity);
					// A shortcut counts as ours only when its description equals the cookie that
					// CreateShortcut writes, so renamed or moved copies are still found and other
					// shortcuts in the folder are ignored.
					if (sb.ToString() == Resources.shortcutCookie)
						return path;
				}
				catch
				{
				}

			return null;
		}

		private static bool DeleteStartupShortcut(ShortcutFor shortcutFor)
		{
			try
			{
				// Deletes only the first marked shortcut found; a second one would still make the
				// state read as enabled.
				string path = FindStartupShortcut(shortcutFor);
				if (!String.IsNullOrEmpty(path) && File.Exists(path))
					File.Delete(path);
				// Also returns true when there was nothing to delete.
				return true;
			}
			catch
			{
				return false;
			}
		}

		#endregion

		#region Create shortcut

		private static string CreateShortcut(string directory, string arguments)
		{
			try
			{
				string applicationPath = Application.ExecutablePath;
				// The shortcut is named after the executable, so "App.exe" becomes "App.lnk" in
				// the target folder, and saving replaces an existing file of that name.
				var shortcutPath = Path.GetFileNameWithoutExtension(applicationPath);
				shortcutPath = Path.ChangeExtension(shortcutPath, ".lnk");
				shortcutPath = Path.Combine(directory, shortcutPath);

				var shortcut = (IShellLinkW)(new ShellLinkObject());
				shortcut.SetPath(applicationPath);
				shortcut.SetArguments(arguments);
				shortcut.SetDescription(Resources.shortcutCookie);

				IPersistFile file = (IPersistFile)shortcut;
				file.Save(shortcutPath, false);

				return shortcutPath;
			}
			catch
			{
				return null;
			}
		}

		private static bool CreateStartupShortcut(ShortcutFor shortcutFor)
		{
			// Startup shortcuts always pass "--startup", which differs from the two marker
			// arguments, so a launch at sign-in never changes the setting.
			return !String.IsNullOrEmpty(CreateShortcut(GetStartupPath(shortcutFor), "--startup"));
		}

		#endregion

		#endregion

		#region Main Functions

		private static void EnableStartup(ShortcutFor shortcutFor, bool enabled)
		{
			string startupLocation = FindStartupShortcut(shortcutFor);

			if (enabled)
			{
				if (startupLocation == null)
					CreateStartupShortcut(shortcutFor);
			}
			else
			{
				if (startupLocation != null)
					DeleteStartupShortcut(shortcutFor);
			}
		}

		/// <summary>
		/// True when the change would add or remove the all-users shortcut. For example, going from
		/// current user to all users needs administrator rights, but going from disabled to current
		/// user does not.
		/// </summary>
		public static bool DoesRequireAdminPrivilegeFor(StartupType startupType)
		{
			StartupType currentStartupType = StartupType;

			if (currentStartupType == startupType)
				return false;

			if (currentStartupType == StartupType.StartupForAllUsers)
				return true;

			if (startupType == StartupType.StartupForAllUsers)
				return true;

			return false;
		}

		private static bool IsAdmin()
		{
			var identity = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			// Group membership is checked by name; under UAC a filtered token may not report the
			// group, in which case the elevated relaunch is used instead.
			return identity.IsInRole("BUILTIN\\Administrators");
		}

		/// <summary>
		/// False when the relaunch could not start, as when the user cancels the elevation prompt.
		/// </summary>
		private static bool EnableAllUserStartupElevated(bool enable)
		{
			try
			{
				using (Process p = new Process())
				{
					p.StartInfo.FileName = Application.ExecutablePath;
					p.StartInfo.Verb = "runas";
					p.StartInfo.Arguments = (enable ? str_InstallShortcut : str_UninstallShortcut);
					p.StartInfo.UseShellExecute = true;

					if (p.Start())
						p.WaitForExit();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true only when the single argument is one of the markers, after the requested
		/// state has been applied; the caller can then exit without showing the main UI.
		/// </summary>
		public static bool ParseArgsForShortcut(string[] args)
		{
			if (args.Length == 1)
			{
				if (args[0] == str_InstallShortcut)
				{
					StartupType = StartupType.StartupForAllUsers;
					return true;
				}

				if (args[0] == str_UninstallShortcut)
				{
					StartupType = StartupType.Disabled;
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Public

		public static StartupType StartupType
		{
			get
			{
				// The all-users shortcut takes precedence: when both exist, the result is
				// StartupForAllUsers.
				if (FindStartupShortcut(ShortcutFor.AllUsers) != null)
					return StartupType.StartupForAllUsers;
				if (FindStartupShortcut(ShortcutFor.CurrentUser) != null)
					return StartupType.StartupForCurrentUser;
				return StartupType.Disabled;
			}

			set
			{
				// The getter runs before any change, so a value equal to the current state returns
				// without touching the file system or asking for elevation.
				StartupType currentStartupSetting = StartupType;

				if (currentStartupSetting == value)
					return;

				bool wasStartupForAllUsersEnabled = (currentStartupSetting == StartupType.StartupForAllUsers);
				bool isStartupForAllUsersEnabled = (value == StartupType.StartupForAllUsers);
				// Only a change into or out of the all-users state needs the common startup
				// folder; switching between current user and disabled never asks for administrator
				// rights.
				if (wasStartupForAllUsersEnabled != isStartupForAllUsersEnabled)
				{
					if (IsAdmin())
						EnableStartup(ShortcutFor.AllUsers, isStartupForAllUsersEnabled);
					else if (!EnableAllUserStartupElevated(isStartupForAllUsersEnabled))
						// A refused elevation leaves both shortcuts as they were, so the getter
						// still reports the old state.
						return;
				}

				// Runs after the all-users step so the current-user shortcut exists only when the
				// current user is chosen; choosing all users removes the per-user one, and the
				// getter would report all users first anyway.
				EnableStartup(ShortcutFor.CurrentUser, (value == StartupType.StartupForCurrentUser));
			}
		}

		#endregion
	}
}
