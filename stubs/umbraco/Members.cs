// Stand-in for the CMS host's members membership provider (the site's default provider): members are the rows of
// cmsMember with their umbracoNode. Not the host itself; only the lookups the parts make (Membership.GetUser) do
// work, member management is not rebuilt.
using System;
using System.Linq;
using System.Web.Security;
using Umbraco.Core;

namespace Umbraco.Web.Security.Providers
{
    /// <summary>
    /// Imitates the host's member provider. GetUser reads a cmsMember row joined to umbracoNode, by
    /// login name or node id, and returns null when no row matches.
    /// </summary>
    public class MembersMembershipProvider : MembershipProvider
    {
        private const string Select = "SELECT m.nodeId AS Id, m.LoginName AS LoginName, m.Email AS Email, n.createDate AS Created FROM cmsMember m INNER JOIN umbracoNode n ON n.id = m.nodeId ";

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            return string.IsNullOrEmpty(username) ? null : ToUser(ApplicationContext.Current.DatabaseContext.Database.Fetch<MemberRow>(Select + "WHERE m.LoginName = @0", username).FirstOrDefault());
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            return ToUser(ApplicationContext.Current.DatabaseContext.Database.Fetch<MemberRow>(Select + "WHERE m.nodeId = @0", Convert.ToInt32(providerUserKey)).FirstOrDefault());
        }

        private MembershipUser ToUser(MemberRow row)
        {
            // The user is always approved and never locked out in this stub, unlike the host,
            // which reads these from the member.
            return row == null ? null : new MembershipUser(Name, row.LoginName, row.Id, row.Email, null, null, true, false, row.Created, row.Created, row.Created, row.Created, DateTime.MinValue);
        }

        public class MemberRow
        {
            public int Id { get; set; }
            public string LoginName { get; set; }
            public string Email { get; set; }
            public DateTime Created { get; set; }
        }

        public override string ApplicationName { get; set; }
        /// <summary>
        /// The settings are fixed values here, where the host's provider takes them from its
        /// configuration.
        /// </summary>
        public override bool EnablePasswordReset { get { return false; } }
        public override bool EnablePasswordRetrieval { get { return false; } }
        public override int MaxInvalidPasswordAttempts { get { return 5; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override int MinRequiredPasswordLength { get { return 1; } }
        public override int PasswordAttemptWindow { get { return 10; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }
        public override string PasswordStrengthRegularExpression { get { return ""; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return false; } }

        /// <summary>
        /// Each management and password call throws NotSupportedException in this stub, unlike the
        /// host's provider, which creates, validates and updates members.
        /// </summary>
        public override bool ChangePassword(string username, string oldPassword, string newPassword) { throw new NotSupportedException(); }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) { throw new NotSupportedException(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override string GetUserNameByEmail(string email) { throw new NotSupportedException(); }
        public override string ResetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { throw new NotSupportedException(); }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
        public override bool ValidateUser(string username, string password) { throw new NotSupportedException(); }
    }
}
