/*
 * Reads and writes per-user security rows in two tables: rights on the forms sections and rights
 * on single forms. Both classes take the database from ApplicationContext.Current on every access.
 * Section rights go through Db.Insert and Db.Update object mapping, while form rights use explicit
 * SQL, with the new id read back after the insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.Data.Storage
{
    /// <summary>Per-user rights on the forms sections (UFUserSecurity).</summary>
    public class UserSecurityStorage : IDisposable
    {
        /// <summary>
        /// Taken from ApplicationContext.Current on each access; unlike RecordStorage, no context
        /// can be passed in.
        /// </summary>
        private Umbraco.Core.Persistence.Database Db { get { return ApplicationContext.Current.DatabaseContext.Database; } }

        public List<UserSecurity> GetUserSecurity(string userId)
        {
            // Returns every row for the user, or an empty list when there are none.
            return Db.Fetch<UserSecurity>("SELECT * FROM UFUserSecurity WHERE [User] = @0", userId);
        }

        /// <summary>
        /// Db.Insert maps the object to a row; the same instance is returned.
        /// </summary>
        public UserSecurity InsertUserSecurity(UserSecurity security) { Db.Insert(security); return security; }

        public UserSecurity UpdateUserSecurity(UserSecurity security) { Db.Update(security); return security; }

        public void Dispose() { }
    }

    /// <summary>Per-user rights on single forms (UFUserFormSecurity).</summary>
    public class UserFormSecurityStorage : IDisposable
    {
        private Umbraco.Core.Persistence.Database Db { get { return ApplicationContext.Current.DatabaseContext.Database; } }

        public List<UserFormSecurity> GetUserFormSecurity(string userId, Guid formId)
        {
            // Returns a list because more than one row can match a user and form pair.
            return Db.Fetch<UserFormSecurity>("SELECT * FROM UFUserFormSecurity WHERE [User] = @0 AND Form = @1", userId, formId);
        }

        public List<UserFormSecurity> GetAllUserFormSecurity(string userId)
        {
            return Db.Fetch<UserFormSecurity>("SELECT * FROM UFUserFormSecurity WHERE [User] = @0", userId);
        }

        public UserFormSecurity InsertUserFormSecurity(UserFormSecurity security)
        {
            // Id is not in the column list, so the database supplies it. SecurityType is stored as
            // its int value.
            Db.Execute("INSERT INTO UFUserFormSecurity ([User], Form, HasAccess, SecurityType, AllowInEditor) VALUES (@0, @1, @2, @3, @4)",
                security.User, security.Form, security.HasAccess, (int)security.SecurityType, security.AllowInEditor);
            // The new row's id is read back as the highest Id in the table and set on the object.
            security.Id = Db.ExecuteScalar<int>("SELECT MAX(Id) FROM UFUserFormSecurity");
            return security;
        }

        public UserFormSecurity UpdateUserFormSecurity(UserFormSecurity security)
        {
            // Rewrites every column of the row with this Id.
            Db.Execute("UPDATE UFUserFormSecurity SET [User] = @0, Form = @1, HasAccess = @2, SecurityType = @3, AllowInEditor = @4 WHERE Id = @5",
                security.User, security.Form, security.HasAccess, (int)security.SecurityType, security.AllowInEditor, security.Id);
            return security;
        }

        public void Dispose() { }
    }
}
