/*
 * Lists every culture the runtime knows, plus a default entry, as Locale values, and keeps the
 * chosen one in a "locale" JDataStore. The persisted name is read through UILocale, looked up in
 * the name2Culture map, and falls back to Default when missing or unknown. SetupLocale reads the
 * stored name, writes it back in normal form and applies the matching culture to the current
 * thread.
 */
using Pritetia.Common.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Pritetia.Common.Properties;

namespace Pritetia.Common
{
    public class Locale
    {
        public string Name { get; private set; }
        public string DisplayName { get; private set; }

        /// <summary>
        /// A null culture builds the default entry: its Name stays null and its DisplayName uses
        /// the culture the thread had when the class was loaded.
        /// </summary>
        internal Locale(CultureInfo c)
        {
            if (c == null) // default
            {
                Name = null;
                DisplayName = string.Format(Resources.defaultLang, original.DisplayName);
            }
            else
            {
                Name = c.Name;
                DisplayName = $"{c.EnglishName}: {c.DisplayName} ({c.Name})";
            }
        }

        public override bool Equals(object obj)
        {
            var co = obj as Locale;
            if (co == null)
                return false;
            // Two default entries are equal because both Names are null.
            return Name == co.Name;
        }

        public override int GetHashCode()
        {
            // Equal Names give equal hashes, which matches Equals; the default entry always hashes
            // to 0.
            return Name == null ? 0 : (Name.GetHashCode() ^ 34243);
        }

        public override string ToString()
        {
            return DisplayName;
        }

        #region static

        /// <summary>
        /// Must stay above Default: static fields start in text order, and the Default constructor
        /// reads original.DisplayName.
        /// </summary>
        static CultureInfo original = System.Threading.Thread.CurrentThread.CurrentCulture;

        public static Locale Default = new Locale(null);
        public static IReadOnlyCollection<Locale> Locales;

        static Dictionary<string, Locale> name2Culture = new Dictionary<string, Locale>();

        static JDataStore store = new JDataStore("locale");

        /// <summary>
        /// Default is stored under the key "default", so that name resolves without needing a
        /// culture.
        /// </summary>
        static Locale()
        {
            var list = new List<Locale>();
            list.Add(Default);
            name2Culture["default"] = Default;

            foreach (var c in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                var l = new Locale(c);
                name2Culture[c.Name] = l;
                list.Add(l);
            }

            Locales = list.ToArray();
        }


        public static Locale CurrentLocale
        {
            get
            {
                var name = UILocale;
                if (name == null || !name2Culture.TryGetValue(name, out Locale c))
                    return Default;
                return c;
            }
            set
            {
                // Assigning Default stores its null Name as the persisted value.
                var c = value == null ? Default : value;
                UILocale = c.Name;
            }
        }

        public static string CurrentLocaleName
        {
            get
            {
                return CurrentLocale.Name;
            }
            set
            {
                Locale c = null;
                // When value is null or "default", or the lookup fails, c stays null, and the
                // CurrentLocale setter turns null into Default.
                if (value == null || value == "default" || !name2Culture.TryGetValue(value, out c))
                    CurrentLocale = Default;
                CurrentLocale = c;
            }
        }

        static CultureInfo getCultureInfo(string name)
        {
            // Returns the culture captured at class load, not the current one; any other name goes
            // to the CultureInfo constructor.
            if ( name == null || name == "default")
                return original;
            return new CultureInfo(name);
        }

        /// <summary>
        /// call this once
        /// </summary>
        public static void SetupLocale()
        {
            CurrentLocaleName = UILocale;
            var culture = getCultureInfo(UILocale);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        static string UILocale
        {
            get
            {
                return store.Data.TryGetString("locale", "default");
            }
            set
            {
                // Every assignment saves the store at once.
                store.Data["locale"] = value;
                store.Save();
            }
        }
        #endregion

    }

}
