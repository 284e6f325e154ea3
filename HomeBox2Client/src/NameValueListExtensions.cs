using System;
using System.Collections.Generic;
using System.Globalization;

namespace HomeBox2Client
{
    /// <summary>
    /// The two-argument Add used by the form and query lists sent to the server, so that they can
    /// be written as collection initialisers.
    /// </summary>
    public static class NameValueListExtensions
    {
        public static void Add(this List<KeyValuePair<string, string>> list, string key, string value)
        {
            list.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>
        /// Sent as "true" or "false", like the literal values beside it.
        /// </summary>
        public static void Add(this List<KeyValuePair<string, string>> list, string key, bool value)
        {
            list.Add(key, value ? "true" : "false");
        }

        public static void Add(this List<KeyValuePair<string, string>> list, string key, int value)
        {
            list.Add(key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sent in the "yyyy-MM-ddTHH:mm:ss%K" form that the share request uses too.
        /// </summary>
        public static void Add(this List<KeyValuePair<string, string>> list, string key, DateTime value)
        {
            list.Add(key, value.ToString("yyyy-MM-ddTHH:mm:ss%K", CultureInfo.InvariantCulture));
        }
    }
}
