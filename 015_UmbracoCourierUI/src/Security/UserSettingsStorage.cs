/*
 * Stores per-user Courier settings as key and value rows in the UCUserSettings table, through the
 * database of the current Umbraco ApplicationContext. Reads return one value per key, or a
 * dictionary for a user. Updates delete and then insert, for a single key or for a user's whole
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.DatabaseAnnotations;

namespace Umbraco.Courier.UI.Security
{
    public class UserSettingsStorage : IDisposable
    {
        private readonly UmbracoDatabase _db;

        
        /// <summary>
        /// The DTO maps the table, with explicit columns and a declared composite key on User and
        /// Key.
        /// </summary>
        [PrimaryKey("id", autoIncrement = true)]
        [ExplicitColumns]
        [TableName("UCUserSettings")]
        internal class UserSettingsDto
        {

            [PrimaryKeyColumn(AutoIncrement = false, Name = "PK_UCUserSettings", OnColumns = "User,Key")]
            [Column("User")]
            [NullSetting(NullSetting = NullSettings.NotNull)]
            [Length(50)]
            public string User { get; set; }

            [Column("Key")]
            [NullSetting(NullSetting = NullSettings.NotNull)]
            [Length(250)]
            public string Key { get; set; }

            [Column("Value")]
            [Length(2500)]
            [NullSetting(NullSetting = NullSettings.Null)]
            public string Value { get; set; }
        }

        public UserSettingsStorage()
        {
            // The database is fetched from the current ApplicationContext when the object is
            // built, so an application context must already exist.
            _db = Umbraco.Core.ApplicationContext.Current.DatabaseContext.Database;
        }


        public void ClearSetting(object userid, string key)
        {
            var sqlQuery = "DELETE from UCUserSettings where [User] = @user and [Key] = @key";

            _db.Execute(sqlQuery, new { user=userid, key=key });
        }

        public void ClearSettings(object userid)
        {
            var sqlQuery = "DELETE from UCUserSettings where [User] = @user";
            _db.Execute(sqlQuery, new { user = userid });
        }

        /// <summary>
        /// Returns null when there is no row, and also when every matching row has a blank value.
        /// Otherwise it returns the first non-blank value.
        /// </summary>
        public string GetSetting(object userid, string key)
        {
            var dtos = _db.Fetch<UserSettingsDto>("SELECT * from UCUserSettings where [User] = @user and [Key] = @key", new { user = userid, key = key });

            if (dtos.Count == 0)
                return null;

            return dtos.Select(x => x.Value).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
        }

        

        public Dictionary<string, string> GetSettings(object userid)
        {
           var dtos =  _db.Fetch<UserSettingsDto>("SELECT * from UCUserSettings where [User] = @user", new { user = userid });

           // ToDictionary throws if two rows share a Key for this user, and null values are kept
           // as null entries.
           return dtos.ToDictionary(r => r.Key, r => r.Value);
        }

        public void InsertSetting(object userid, string key, string value)
        {
            var sqlQuery = "INSERT INTO  UCUserSettings([User] , [Key], value) VALUES(@user, @key, @value)";

            _db.Execute(sqlQuery, new {user=userid, key=key, value=value });
        }

        /// <summary>
        /// Each entry is inserted with its own statement, and nothing deletes existing rows first.
        /// UpdateSettings does that deletion.
        /// </summary>
        public void InsertSettings(object userid, Dictionary<string, string> settings)
        {
            foreach (var kvp in settings)
                _db.Execute("INSERT INTO UCUserSettings([User] , [Key], value) VALUES(@user, @key, @value)", new { user = userid, key = kvp.Key, value = kvp.Value });
        }

        /// <summary>
        /// The old row is cleared first so that the insert does not add a second row for the same
        /// user and key.
        /// </summary>
        public void UpdateSetting(object userid, string key, string value)
        {
            ClearSetting(userid, key);
            InsertSetting(userid, key, value);
        }

        /// <summary>
        /// Every stored setting for the user is removed, including keys missing from the new
        /// dictionary, so the dictionary has to be complete.
        /// </summary>
        public void UpdateSettings(object userid, Dictionary<string, string> settings)
        {
            ClearSettings(userid);
            InsertSettings(userid, settings);
        }







        /// <summary>
        /// Has nothing to release, because the database object belongs to the ApplicationContext,
        /// so the using blocks around this class do no cleanup.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
