/*
 * Tests PermissionInfo.Create, which returns a role entry when the JSON has a roleId and a user
 * entry when it has a userId. The loaded permission flags become the baseline. Editing a flag
 * marks both the flag and its row as changed, and Revert or setting Derived puts the loaded flags
 * back. A row can also report its changed state through the callback given to
 * BeginValueChangeObserving.
 */
using System.Linq;
using HomeBox2Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HomeBox2.Tests.HomeBox2Client
{
    public class PermissionInfoTests
    {
        /// <summary>
        /// A role with only canRead true, so each flag's loaded value is its baseline.
        /// </summary>
        static PermissionInfo loadRole() => PermissionInfo.Create(JObject.Parse(
            "{\"roleId\":3,\"roleName\":\"Staff\",\"derived\":false,\"canCreate\":false,\"canRead\":true,\"canUpdate\":false,\"canDelete\":false,\"canAdminister\":false}"));

        [Fact]
        public void CreateMakesARoleEntryFromARoleId()
        {
            var role = loadRole();

            Assert.IsType<RolePermissionInfo>(role);
            Assert.Equal(3, role.Id);
            Assert.Equal("Staff", role.Name);
            Assert.Equal(IconType.Role, role.IconType.Value);
        }

        [Fact]
        public void CreateMakesAUserEntryWhoseIconFollowsHiddenThenUserType()
        {
            // The expected name "Yamada Taro" shows the family name written first, then the first
            // name, with a space between.
            var admin = PermissionInfo.Create(JObject.Parse(
                "{\"userId\":5,\"userFirstName\":\"Taro\",\"userFamilyName\":\"Yamada\",\"userUserType\":\"administrator\"}"));
            // This user is also an administrator, so getting HiddenUser shows that the hidden flag
            // is checked before the user type.
            var hidden = PermissionInfo.Create(JObject.Parse(
                "{\"userId\":6,\"userFirstName\":\"Hana\",\"userUserType\":\"administrator\",\"userHidden\":true}"));

            Assert.IsType<UserPermissionInfo>(admin);
            Assert.Equal(5, admin.Id);
            Assert.Equal("Yamada Taro", admin.Name);
            Assert.Equal(IconType.AdminUser, admin.IconType.Value);
            Assert.Equal(IconType.HiddenUser, hidden.IconType.Value);
        }

        [Fact]
        public void AUserEntryIsSavedWithItsUserTypeName()
        {
            var admin = PermissionInfo.Create(JObject.Parse("{\"userId\":5,\"userUserType\":\"administrator\"}"));
            var normal = PermissionInfo.Create(JObject.Parse("{\"userId\":7,\"userUserType\":\"normal\"}"));

            // The user type is written back under "userType", not under the "userUserType" key it
            // was read from.
            Assert.Equal("administrator", (string)JObject.Parse(admin.ToJsonStr())["userType"]);
            Assert.Equal("normal", (string)JObject.Parse(normal.ToJsonStr())["userType"]);
        }

        [Fact]
        public void LoadedFlagsAreTheBaselineAndAnEditMarksTheFlagAndTheRow()
        {
            var role = loadRole();
            Assert.False(role.IsValueChanged);

            role.CanUpdate.Value = true;

            Assert.True(role.CanUpdate.IsValueChanged);
            Assert.False(role.CanRead.IsValueChanged);
            Assert.True(role.IsValueChanged);
            // ChangedValues holds only the edited flag, not the flags that kept their loaded
            // values.
            Assert.Equal(new IValueChangeObserevable[] { role.CanUpdate }, role.ChangedValues.ToArray());

            // Setting the flag back to its loaded value clears the change, because the flag is
            // compared with its baseline and edits are not counted.
            role.CanUpdate.Value = false;
            Assert.False(role.IsValueChanged);
        }

        [Fact]
        public void RevertRestoresTheLoadedFlags()
        {
            var role = loadRole();
            role.CanRead.Value = false;
            role.CanDelete.Value = true;

            role.Revert();

            Assert.True(role.CanRead.Value);
            Assert.False(role.CanDelete.Value);
            Assert.False(role.IsValueChanged);
        }

        [Fact]
        public void SettingDerivedRevertsTheFlags()
        {
            var role = loadRole();
            role.CanRead.Value = false;
            role.CanAdminister.Value = true;

            // Setting Derived to true puts CanRead back to true and CanAdminister back to false.
            // This leaves Derived as the only changed value.
            role.Derived.Value = true;

            Assert.True(role.CanRead.Value);
            Assert.False(role.CanAdminister.Value);
            Assert.Equal(new IValueChangeObserevable[] { role.Derived }, role.ChangedValues.ToArray());
        }

        [Fact]
        public void AViewModelThatMonitorsARowIsChangedWhileTheRowIs()
        {
            var role = loadRole();
            // Selection starts at true, so the two edits below move away from the baseline and
            // then back to it.
            role.InitIsSelected(true);
            var changes = new System.Collections.Generic.List<bool>();
            // The using block disposes the returned subscription after the two edits.
            using (role.BeginValueChangeObserving(changes.Add))
            {
                role.IsSelected.Value = false;
                role.IsSelected.Value = true;
            }
            role.IsSelected.Value = false;

            Assert.Equal(new[] { false, true, false }, changes);
        }
    }
}
