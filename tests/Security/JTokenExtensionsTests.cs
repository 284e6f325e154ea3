/*
 * Tests the Pritetia JSON helpers. TryGetValue falls back only when a key is missing, and
 * TryGetString and TryGetUri give their fallback for null or relative values. The JSON is packed
 * as a multipart "meta" part, and a file write and read round trip keeps the same tree.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Pritetia.Common.Json;
using Xunit;

namespace HomeBox2.Tests.Security
{
    public class JTokenExtensionsTests
    {
        [Fact]
        public void AnAbsentKeyFallsBackButAPresentKeyThatDoesNotConvertThrows()
        {
            var json = JObject.Parse("{\"n\":\"not a number\"}");

            // The out form returns false and leaves the default 0 when the key is missing.
            Assert.False(json.TryGetValue("missing", out int value));
            Assert.Equal(0, value);
            Assert.Equal(7, json.TryGetValue("missing", 7));

            // A key that is present but cannot convert throws in both forms, so a bad value is not
            // confused with a missing one.
            Assert.ThrowsAny<Exception>(() => json.TryGetValue("n", out int _));
            Assert.ThrowsAny<Exception>(() => json.TryGetValue("n", 7));
        }

        [Fact]
        public void TryGetStringTreatsJsonNullAsAbsent()
        {
            // A JSON null for "s" is treated like a missing key.
            var json = JObject.Parse("{\"s\":null,\"t\":\"x\"}");
            Assert.Equal("fallback", json.TryGetString("s", "fallback"));
            Assert.Equal("x", json.TryGetString("t", "fallback"));
        }

        [Fact]
        public void TryGetUriRefusesARelativeAddress()
        {
            var fallback = new Uri("http://fallback.invalid/");
            var json = JObject.Parse("{\"rel\":\"a/b\",\"abs\":\"https://example.invalid/a\"}");

            // Assert.Same checks that the given fallback instance itself comes back, not an equal
            // copy.
            Assert.Same(fallback, json.TryGetUri("rel", fallback));
            Assert.Same(fallback, json.TryGetUri("missing", fallback));
            Assert.Equal(new Uri("https://example.invalid/a"), json.TryGetUri("abs", fallback));
        }

        [Fact]
        public async Task CreateHttpContentIsTheCompactJsonMetaPart()
        {
            var content = JObject.Parse("{ \"a\": 1 }").CreateHttpContent();

            // The whitespace is removed, and the 7 characters of the compact text "{"a":1}" match
            // the ContentLength checked below.
            Assert.Equal("{\"a\":1}", await content.ReadAsStringAsync());
            Assert.Equal("application/json; charset=utf-8", content.Headers.ContentType.ToString());
            Assert.Equal("form-data; name=\"meta\"", content.Headers.ContentDisposition.ToString());
            Assert.Equal(7, content.Headers.ContentLength);

            // A null token still produces a body, the empty object.
            Assert.Equal("{}", await ((JToken)null).CreateHttpContent().ReadAsStringAsync());
        }

        [Fact]
        public void SaveToFileAndJObjectFromFileRoundTrip()
        {
            var path = Path.GetTempFileName();
            try
            {
                // The non-ASCII "ü" and a nested array show that the text encoding and structure
                // both survive the file round trip.
                var json = new JObject { ["name"] = "ü", ["list"] = JTokenExtensions.JArrayFromEnumerable(new[] { 1, 2 }) };
                json.SaveToFile(path);

                var read = JTokenExtensions.JObjectFromFile(path);
                Assert.True(JToken.DeepEquals(json, read));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
