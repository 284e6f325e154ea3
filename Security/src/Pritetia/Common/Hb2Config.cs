using System;
using System.IO;

namespace Pritetia.Common
{
    /// <summary>
    /// Where the program keeps its own per-user settings.
    /// </summary>
    public static class Hb2Config
    {
        /// <summary>
        /// The "HomeBox2" folder under the user's application-data folder, created when first
        /// asked for.
        /// </summary>
        public static string AppConfigFolder
        {
            get
            {
                var folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "HomeBox2");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}
