namespace Pritetia.Common.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Pritetia.Common.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// The Default locale's display name; {0} is the start-up culture's display name.
        /// </summary>
        internal static string defaultLang => ResourceManager.GetString("defaultLang", Culture);

        /// <summary>
        /// The description that marks the program's own startup shortcut.
        /// </summary>
        internal static string shortcutCookie => ResourceManager.GetString("shortcutCookie", Culture);
    }
}
