/*
 * Holds one JSON object per store name in a file under Hb2Config.AppConfigFolder, read lazily on
 * first access to Data and written back only by Save. Reload drops the cached object; Reset
 * empties it in memory.
 */
using Newtonsoft.Json.Linq;
using System.IO;

namespace Pritetia.Common.Json
{
    public class JDataStore
    {
        /// <summary>
        /// Cached document; null means not read yet, or dropped by Reload.
        /// </summary>
        private JObject data;

        public JDataStore(string storeName)
        {
            FileName = Path.Combine(Hb2Config.AppConfigFolder, storeName + ".json");
        }

        public string FileName { get; private set; }

        private JObject loadIfNotLoaded()
        {
            if (data == null)
            {
                try
                {
                    using (var reader = File.OpenText(FileName))
                        data = JObject.Parse(reader.ReadToEnd());
                }
                catch
                {
                    data = new JObject();
                }
            }
            return data;
        }

        public JObject Data
        {
            get
            {
                return loadIfNotLoaded();
            }
            set
            {
                data = value;
            }
        }

        public void Reload()
        {
            data = null;
        }

        public void Reset()
        {
            data = new JObject();
        }

        public void Save()
        {
            // After Reload with no later read, Save deletes the file instead of writing.
            if (data == null)
            {
                File.Delete(FileName);
            }
            else
            {
                using (var writer = File.CreateText(FileName))
                    writer.Write(data.ToString());
            }
        }
    }
}
