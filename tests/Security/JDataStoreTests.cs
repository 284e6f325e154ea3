/*
 * JDataStore keeps a JObject in a file named after the store. These tests check that saved data
 * reads back in a new instance, that a missing or unparsable file gives an empty object, and that
 * saving right after a reload removes the file.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Pritetia.Common.Json;
using Xunit;

namespace HomeBox2.Tests.Security
{
    public class JDataStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own file name and
        /// Dispose deletes only that file.
        /// </summary>
        readonly JDataStore store = new JDataStore("test-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => File.Delete(store.FileName);

        [Fact]
        public void SavedStoreReadsBackInANewInstance()
        {
            store.Data["answer"] = 42;
            store.Save();

            // Removing the extension from FileName gives back the store name, so the new instance
            // opens the same file.
            var reread = new JDataStore(Path.GetFileNameWithoutExtension(store.FileName));
            Assert.Equal(42, (int)reread.Data["answer"]);
        }

        [Fact]
        public void MissingOrBrokenFileReadsAsAnEmptyObject()
        {
            Assert.Empty(store.Data);

            // Unparsable text on disk is expected to read as an empty object rather than throw.
            File.WriteAllText(store.FileName, "{ not json");
            store.Reload();
            Assert.Empty(store.Data);
        }

        [Fact]
        public void SaveAfterReloadDeletesTheFile()
        {
            store.Data["a"] = "b";
            store.Save();
            Assert.True(File.Exists(store.FileName));

            store.Reload();
            store.Save();
            Assert.False(File.Exists(store.FileName));
        }
    }
}
