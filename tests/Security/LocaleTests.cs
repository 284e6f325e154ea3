/*
 * Tests how Locale saves the chosen locale name and puts it into effect. Each test changes the
 * locale name and the thread cultures, which affects the whole process. The fields record the name
 * and cultures before the test runs, and Dispose puts them back.
 */
using System;
using System.Globalization;
using System.Threading;
using Pritetia.Common;
using Pritetia.Common.Json;
using Xunit;

namespace HomeBox2.Tests.Security
{
    /// <summary>
    /// These tests write the program's "locale" store; the name found there is put back after each.
    /// </summary>
    public class LocaleTests : IDisposable
    {
        /// <summary>
        /// Field initializers run for each test instance before the test body, so they record the
        /// state that Dispose puts back.
        /// </summary>
        readonly string savedName = Locale.CurrentLocaleName;
        readonly CultureInfo savedCulture = Thread.CurrentThread.CurrentCulture;
        readonly CultureInfo savedUICulture = Thread.CurrentThread.CurrentUICulture;

        public void Dispose()
        {
            Locale.CurrentLocaleName = savedName;
            Thread.CurrentThread.CurrentCulture = savedCulture;
            Thread.CurrentThread.CurrentUICulture = savedUICulture;
        }

        [Fact]
        public void AKnownNameIsKeptInTheLocaleStore()
        {
            Locale.CurrentLocaleName = "fr-FR";

            Assert.Equal("fr-FR", Locale.CurrentLocaleName);
            // The name is stored under the "locale" key of the JDataStore named "locale", so a
            // fresh store instance sees it.
            Assert.Equal("fr-FR", (string)new JDataStore("locale").Data["locale"]);
        }

        [Fact]
        public void AnUnknownNameGivesDefault()
        {
            Locale.CurrentLocaleName = "no-such-locale";

            // An unknown name gives the Default instance itself, and the stored name then reads as
            // null.
            Assert.Same(Locale.Default, Locale.CurrentLocale);
            Assert.Null(Locale.CurrentLocaleName);
        }

        [Fact]
        public void SetupLocalePutsTheStoredCultureIntoEffect()
        {
            Locale.CurrentLocaleName = "de-DE";

            // SetupLocale applies the stored name to both the culture and the UI culture of the
            // current thread.
            Locale.SetupLocale();

            Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
        }
    }
}
