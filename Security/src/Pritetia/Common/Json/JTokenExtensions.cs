/*
 * Extension helpers for Newtonsoft.Json tokens: packaging a token as a JSON HTTP body part,
 * reading optional properties with defaults, building arrays from untyped sequences, and UTF-8
 * file load and save. The TryGet methods share one rule: an absent property yields the default,
 * while a present one goes through ToObject and may throw if it does not convert to T.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Pritetia.Common.Json
{
    public static class JTokenExtensions
    {
        public static ByteArrayContent CreateHttpContent(this JToken obj)
        {
            // A null token is sent as an empty object "{}"; Formatting.None keeps the body on one
            // line.
            var content = obj != null ? obj.ToString(Formatting.None) : "{}";
            var data = Encoding.UTF8.GetBytes(content);
            var res = new ByteArrayContent(data);
            res.Headers.Add("Content-Type", "application/json; charset=utf-8");
            // Names the part "meta", so the content is meant to sit inside a multipart form.
            res.Headers.Add("Content-Disposition", "form-data; name=\"meta\"");
            res.Headers.ContentLength = data.Length;
            return res;
        }

        public static bool TryGetValue<T>(this JToken jobj, string name, out T obj)
        {
            var jvalue = jobj[name];
            if (jvalue == null)
            {
                obj = default(T);
                return false;
            }
            else
            {
                obj = jvalue.ToObject<T>();
                return true;
            }
        }

        public static T TryGetValue<T>(this JToken jobj, string name, T defValue)
        {
            var jvalue = jobj[name];
            if (jvalue == null)
                return defValue;
            return jvalue.ToObject<T>();
        }

        public static string TryGetString(this JToken jobj, string name, string defValue = "")
        {
            var jvalue = jobj[name];
            if (jvalue == null)
                return defValue;
            // A present JSON null converts to null and also falls back to defValue.
            return jvalue.ToObject<string>() ?? defValue;
        }

        public static System.Uri TryGetUri(this JToken jobj, string name, System.Uri defValue = null)
        {
            System.Uri uri;
            // An absent, empty or relative value such as "images/a.png" fails the absolute parse
            // and returns defValue.
            if (System.Uri.TryCreate(jobj.TryGetString(name), System.UriKind.Absolute, out uri))
                return uri;
            return defValue;
        }

        public static void AddRange(this JArray array, IEnumerable objs)
        {
            // Items are appended in the sequence's order.
            foreach (var item in objs)
                array.Add(item);
        }

        public static JArray JArrayFromEnumerable(IEnumerable objs)
        {
            var res = new JArray();
            res.AddRange(objs);
            return res;
        }

        public static JObject JObjectFromFile(string fileName)
        {
            return JObject.Parse(
                System.IO.File.ReadAllText(
                    fileName,
                    System.Text.Encoding.UTF8));
        }

        public static void SaveToFile(this JObject obj, string fileName)
        {
            System.IO.File.WriteAllText(
                fileName,
                obj.ToString(),
                System.Text.Encoding.UTF8);
        }
    }
}
