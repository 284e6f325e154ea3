/*
 * Tests how a revision's byte count is turned into text, and how the JSON TryGetValue helper reads
 * enum and int values with a fallback.
 */
using HomeBox2Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HomeBox2.Tests.HomeBox2Client
{
    public class RevisionsAndJsonTests
    {
        /// <summary>
        /// 1536 bytes is 1.5 KB and is shown as "2KB", so the size is rounded to a whole unit.
        /// int.MaxValue is just under 2 GB and is shown as "2GB".
        /// </summary>
        [Theory]
        [InlineData(500, "500B")]
        [InlineData(1536, "2KB")]
        [InlineData(int.MaxValue, "2GB")]
        public void RevisionSizeTextUsesTheLargestFittingUnit(int size, string text)
        {
            var revision = new RevisionsInfo(new JObject { ["fileSize"] = size, ["revisionNumber"] = 3 });

            Assert.Equal(text, revision.FileSize);
            Assert.Equal(3, revision.RevisionNumber);
        }

        [Fact]
        public void TryGetValueMatchesEnumNamesAndFallsBackOnAnythingElse()
        {
            // "Robot" is not an IconType name and "many" is not a number, so both reads give their
            // fallback instead of throwing.
            var json = JObject.Parse("{\"icon\":\"AdminUser\",\"unknown\":\"Robot\",\"count\":\"many\"}");

            Assert.Equal(IconType.AdminUser, json.TryGetValue("icon", IconType.Role));
            Assert.Equal(IconType.Role, json.TryGetValue("unknown", IconType.Role));
            Assert.Equal(IconType.User, json.TryGetValue("missing", IconType.User));
            Assert.Equal(-1, json.TryGetValue("count", -1));
        }
    }
}
