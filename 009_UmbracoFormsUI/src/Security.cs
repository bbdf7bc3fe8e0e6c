/*
 * Answers permission questions for the current back-office user, and every method follows the same
 * three steps. A user whose Id is 0 passes at once. Otherwise the form-scoped checks read that
 * user's records for one form from UserFormSecurityStorage, and the global checks read the user's
 * records from UserSecurityStorage. A matching record's flag decides the answer; with no usable
 * record the answer is whether the user is an admin. Each call opens and disposes its own storage,
 * so nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.UI
{
    /// <summary>
    /// All members are static and read the user from
    /// umbraco.BasePages.UmbracoEnsuredPage.CurrentUser, so answers depend on whoever that property
    /// returns at call time.
    /// </summary>
    public class Security
    {
        /// <summary>Determines if the current user can access the given form</summary>
        public static bool HasAccessToForm(Guid form)
        {
            // Id 0 returns before any storage is opened, so no stored record can deny this user.
            if (umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id == 0)
                return true;

            UserFormSecurityStorage userSecurityStorage = new UserFormSecurityStorage();
            // The user Id is passed as a string, the same form FormTasks.Save uses when it writes
            // a user-form record.
            List<Core.UserFormSecurity> userFormSecurities = userSecurityStorage.GetUserFormSecurity(umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id.ToString(), form);
            // Storage is disposed before the list is examined; the decision below reads only the
            // returned List.
            userSecurityStorage.Dispose();

            // Only exactly one record decides. Zero records, or two or more for the same user and
            // form, fall through to the admin check, so a duplicate row causes the stored flag to
            // be ignored.
            if (userFormSecurities.Count == 1)
            {
                var formSecurity = userFormSecurities.Single();
                return formSecurity.HasAccess;
            }
            // With no single record, admins get access and all other users do not.
            return umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.IsAdmin(); ;
        }

        /// <summary>Determines if the current user can add form values in the built in editors (like listing form entries, exporting entries, deleting entries)</summary>
        public static bool CanCurrentUserAddInEditor(Guid form)
        {
            if (umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id == 0)
                return true;

            UserFormSecurityStorage userSecurityStorage = new UserFormSecurityStorage();
            List<Core.UserFormSecurity> userFormSecurities = userSecurityStorage.GetUserFormSecurity(umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id.ToString(), form);
            userSecurityStorage.Dispose();

            // Same lookup as HasAccessToForm, but AllowInEditor decides instead of HasAccess; the
            // two flags are independent, so a user can have one without the other.
            if (userFormSecurities.Count == 1)
            {
                var formSecurity = userFormSecurities.Single();
                return formSecurity.AllowInEditor;
            }
            return umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.IsAdmin();
        }

        /// <summary>Determines if the current user can export data for the given form</summary>
        public static bool CanCurrentUserExport(Guid form)
        {
            if (umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id == 0)
                return true;

            UserFormSecurityStorage userSecurityStorage = new UserFormSecurityStorage();
            List<Core.UserFormSecurity> userFormSecurities = userSecurityStorage.GetUserFormSecurity(umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id.ToString(), form);
            userSecurityStorage.Dispose();

            if (userFormSecurities.Count == 1)
            {
                var formSecurity = userFormSecurities.Single();
                // SecurityType Edit or View returns true and any other value returns false. For
                // example, a View record gives true here but false from CanCurrentUserEdit.
                return formSecurity.SecurityType == FormSecurityType.Edit || formSecurity.SecurityType == FormSecurityType.View;
            }
            return umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.IsAdmin();
        }

        /// <summary>Determines if the current user can manage workflows</summary>
        public static bool CanCurrentUserManageWorkflows()
        {
            if (umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id == 0)
                return true;

            // The global checks use UserSecurityStorage, which is queried by user Id alone, with
            // no form.
            UserSecurityStorage userSecurityStorage = new UserSecurityStorage();
            List<Core.UserSecurity> userSecurities = userSecurityStorage.GetUserSecurity(umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id.ToString());
            userSecurityStorage.Dispose();

            // Unlike the form checks, any non-empty list is accepted and only its first record is
            // read; later records are ignored.
            if (userSecurities.Count > 0)
            {
                return userSecurities[0].ManageWorkflows;
            }
            return umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.IsAdmin();
        }

        /// <summary>Determines if the current user can manage forms</summary>
        public static bool CanCurrentUserManageForms()
        {
            if (umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id == 0)
                return true;

            UserSecurityStorage userSecurityStorage = new UserSecurityStorage();
            List<Core.UserSecurity> userSecurities = userSecurityStorage.GetUserSecurity(umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id.ToString());
            userSecurityStorage.Dispose();

            if (userSecurities.Count > 0)
            {
                return userSecurities[0].ManageForms;
            }
            return umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.IsAdmin();
        }

        /// <summary>Determines if the current user can manage data sources</summary>
        public static bool CanCurrentUserManageDataSources()
        {
            if (umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id == 0)
                return true;

            UserSecurityStorage userSecurityStorage = new UserSecurityStorage();
            List<Core.UserSecurity> userSecurities = userSecurityStorage.GetUserSecurity(umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id.ToString());
            userSecurityStorage.Dispose();

            if (userSecurities.Count > 0)
            {
                // LoadDataSource calls this before each tree step to decide whether to show nodes,
                // actions and script.
                return userSecurities[0].ManageDataSources;
            }
            return umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.IsAdmin();
        }


        /// <summary>Determines if the current user can manage preValue sources</summary>
        public static bool CanCurrentUserManagePreValues()
        {
            if (umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id == 0)
                return true;

            UserSecurityStorage userSecurityStorage = new UserSecurityStorage();
            List<Core.UserSecurity> userSecurities = userSecurityStorage.GetUserSecurity(umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id.ToString());
            userSecurityStorage.Dispose();

            if (userSecurities.Count > 0)
            {
                return userSecurities[0].ManagePreValueSources;
            }
            return umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.IsAdmin();
        }

        /// <summary>Determines if the current user can edit the given form</summary>
        public static bool CanCurrentUserEdit(Guid form)
        {
            if (umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id == 0)
                return true;

            UserFormSecurityStorage userSecurityStorage = new UserFormSecurityStorage();
            List<Core.UserFormSecurity> userFormSecurities = userSecurityStorage.GetUserFormSecurity(umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.Id.ToString(), form);
            userSecurityStorage.Dispose();

            if (userFormSecurities.Count == 1)
            {
                var formSecurity = userFormSecurities.Single();
                // Only Edit passes; View, which CanCurrentUserExport accepts, returns false here.
                return formSecurity.SecurityType == FormSecurityType.Edit;
            }
            return umbraco.BasePages.UmbracoEnsuredPage.CurrentUser.IsAdmin();
        }
    }
}
