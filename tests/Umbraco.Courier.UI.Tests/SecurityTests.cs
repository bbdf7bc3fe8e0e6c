/*
 * Checks Courier permissions against the UCUserSettings rows of two users: the administrator with
 * id 0 and an editor with id 1. The constructor clears both users' rows, so every test starts from
 * the no-rows defaults, where the administrator is allowed and others are denied. Each test then
 * inserts rows with UserSettingsStorage. It reads the outcome back through CourierSecurity and the
 * task provider collection, whose answers follow the rows just written.
 */
using System.Linq;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.UI.CourierTasks;
using Umbraco.Courier.UI.CourierTasks.ItemTaskProviders;
using Umbraco.Courier.UI.Security;
using Xunit;
using ExecutionContext = Umbraco.Courier.Core.ExecutionContext;

namespace Umbraco.Courier.UI.Tests
{
    [Collection("ui")]
    public class SecurityTests
    {
        private const int Admin = 0, Editor = 1;
        /// <summary>
        /// BuildKey joins the folder provider's id and a provider setting into the key under which
        /// a row for that one provider action is stored.
        /// </summary>
        private static readonly string DenyFolders = CourierSecurity.BuildKey(ProviderIDCollection.folderItemProviderGuid, UserProviderSettings.DenyUsage);
        private static readonly string DeployFolders = CourierSecurity.BuildKey(ProviderIDCollection.folderItemProviderGuid, UserProviderSettings.DeployThroughContextMenu);

        public SecurityTests(UiSite site)
        {
            // xUnit runs the constructor before each test, so clearing both users here keeps rows
            // from an earlier test from changing the defaults checked below.
            using (var storage = new UserSettingsStorage())
            {
                storage.ClearSettings(Admin);
                storage.ClearSettings(Editor);
            }
        }

        [Fact]
        public void Without_rows_the_admin_may_and_others_may_not_and_rows_decide_otherwise()
        {
            Assert.True(CourierSecurity.ValidateSetting(Admin, UserSettings.TransferRevisions));
            Assert.False(CourierSecurity.ValidateSetting(Editor, UserSettings.TransferRevisions));
            Assert.False(CourierSecurity.ValidateNegativeSetting(Admin, DenyFolders));
            // A user id with no rows and no account is denied as well, unlike id 0.
            Assert.False(CourierSecurity.ValidateSetting(99, UserSettings.TransferRevisions)); // no such user

            using (var storage = new UserSettingsStorage())
            {
                storage.InsertSetting(Editor, UserSettings.TransferRevisions, "True");
                // A row overrides the default in both directions: "True" grants the editor the
                // right, and "False" takes it from the administrator.
                storage.InsertSetting(Admin, UserSettings.TransferRevisions, "False");
                Assert.Equal("True", storage.GetSetting(Editor, UserSettings.TransferRevisions));
            }
            Assert.True(CourierSecurity.ValidateSetting(Editor, UserSettings.TransferRevisions));
            Assert.False(CourierSecurity.ValidateSetting(Admin, UserSettings.TransferRevisions));
        }

        [Fact]
        public void The_scripts_tree_offers_deploy_and_update_to_the_admin_and_nothing_on_a_denied_provider()
        {
            using (var ctx = new ExecutionContext())
            {
                var provider = TaskProviderCollection.Instance.GetAllowedProviders(Admin, "scriptsFolder", ctx).Single();
                Assert.IsType<ScriptsFolderTasks>(provider);
                Assert.Equal("~/scripts/js", provider.GetItemIdentifier("js"));
                // No provider answers to the media tree alias for the administrator, so the list
                // is empty.
                Assert.Empty(TaskProviderCollection.Instance.GetAllowedProviders(Admin, "media", ctx));
            }
            Assert.Equal(new[] { UserProviderSettings.DeployThroughContextMenu, UserProviderSettings.UpdateThroughContextMenu },
                TaskProviderCollection.Instance.GetAllowedActions(Admin, "scripts"));
            Assert.Empty(TaskProviderCollection.Instance.GetAllowedActions(Editor, "scripts"));

            using (var storage = new UserSettingsStorage())
                storage.InsertSetting(Editor, DeployFolders, "True");
            Assert.Equal(new[] { UserProviderSettings.DeployThroughContextMenu }, TaskProviderCollection.Instance.GetAllowedActions(Editor, "scripts"));

            // The deny row outranks the deploy row written just before, so the editor then gets
            // neither actions nor providers for scripts.
            using (var storage = new UserSettingsStorage())
                storage.InsertSetting(Editor, DenyFolders, "True");
            Assert.Empty(TaskProviderCollection.Instance.GetAllowedActions(Editor, "scripts"));
            using (var ctx = new ExecutionContext())
                Assert.Empty(TaskProviderCollection.Instance.GetAllowedProviders(Editor, "scripts", ctx));
        }
    }
}
