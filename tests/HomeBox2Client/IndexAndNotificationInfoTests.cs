/*
 * Checks which values each way of building an IndexInfo or notification entry takes as its
 * unchanged baseline. Later edits are then measured against that baseline through IsValueChanged
 * and undone by Revert. An index can be built from JSON and then given its selection baseline with
 * InitIsSelected, or copied from another index. A notification entry can be made from an id and a
 * flag, or filled by Init from JSON.
 */
using HomeBox2Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HomeBox2.Tests.HomeBox2Client
{
    public class IndexAndNotificationInfoTests
    {
        /// <summary>
        /// Gives each test an index that reports no change, with "A" as its value and true as its
        /// selection baseline.
        /// </summary>
        static IndexInfo loadIndex()
        {
            var index = new IndexInfo(JObject.Parse("{\"indexDefinitionId\":4,\"name\":\"Project\",\"value\":\"A\"}"), true);
            index.InitIsSelected(true);
            return index;
        }

        [Fact]
        public void TheCopyConstructorTakesTheSourcesCurrentValuesAsItsBaseline()
        {
            var source = loadIndex();
            // These edits come before the copy, so the copy should see "B" and false rather than
            // the loaded "A" and true.
            source.Value.Value = "B";
            source.IsSelected.Value = false;

            var copy = new IndexInfo(source);

            Assert.Equal(4, copy.Id);
            Assert.Equal("Project", copy.Name.Value);
            Assert.Equal("B", copy.Value.Value);
            Assert.False(copy.IsSelected.Value);
            // The copy takes "B" and false as its own baseline, so it reports no change even
            // though the source does.
            Assert.False(copy.IsValueChanged);
            Assert.False(copy.CreatedFlag.Value);

            // Renaming after the copy shows that Revert goes back to the name the copy was built
            // with.
            copy.Name.Value = "Renamed";
            Assert.True(copy.Name.IsValueChanged);
            copy.Revert();
            Assert.Equal("Project", copy.Name.Value);
        }

        [Fact]
        public void InitIsSelectedSetsTheSelectionBaseline()
        {
            var index = new IndexInfo(JObject.Parse("{\"indexDefinitionId\":5,\"name\":\"Owner\"}"), false);
            // With false as the baseline, setting true below becomes a change.
            index.InitIsSelected(false);
            Assert.False(index.IsValueChanged);

            index.IsSelected.Value = true;

            Assert.True(index.IsSelected.IsValueChanged);
            // One changed member is enough to mark the whole index as changed.
            Assert.True(index.IsValueChanged);
        }

        [Fact]
        public void TurnOnCreatedFlagCountsAsAChange()
        {
            // An empty JSON object is enough, since only the created flag is checked.
            var index = new IndexInfo(new JObject(), true);

            index.TurnOnCreatedFlag();

            Assert.True(index.CreatedFlag.IsValueChanged);
            Assert.True(index.IsValueChanged);
        }

        [Fact]
        public void ANewNotificationEntryStartsWithFalseFlagsAsItsBaseline()
        {
            var role = new RoleNotificationInfo(7, true);

            Assert.Equal(7, role.Id);
            Assert.True(role.CanDelete);
            Assert.Equal(IconType.Role, role.IconType.Value);
            // None of the three event flags is set at the start, so all of them are part of the
            // unchanged baseline.
            Assert.False(role.WhenCreated.Value || role.WhenUpdated.Value || role.WhenDeleted.Value);
            Assert.False(role.IsValueChanged);

            role.WhenUpdated.Value = true;
            Assert.True(role.IsValueChanged);
        }

        [Fact]
        public void ALoadedNotificationEntryTakesItsFlagsAsTheBaseline()
        {
            var user = new UserNotificationInfo();
            // Flags read by Init become the baseline, so the entry reports no change right after
            // loading.
            user.Init(JObject.Parse("{\"userId\":9,\"whenCreated\":true,\"whenUpdated\":false}"));

            Assert.Equal(9, user.Id);
            Assert.True(user.WhenCreated.Value);
            Assert.False(user.IsValueChanged);

            user.WhenCreated.Value = false;
            Assert.True(user.WhenCreated.IsValueChanged);
        }
    }
}
