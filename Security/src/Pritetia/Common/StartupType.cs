/*
 * Startup modes: off, for every user, or only the current user.
 */
using Microsoft.Win32;

namespace Pritetia.Common
{
    public enum StartupType
    {
        Disabled,
        StartupForAllUsers,
        StartupForCurrentUser,
    }
}
