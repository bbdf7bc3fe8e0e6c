/*
 * Holds one user's permission flags for managing forms, workflows, prevalue sources and data
 * sources. The class is stored in the UFUserSecurity table and serialized under camelCase
 * data-contract names.
 */
using System.Runtime.Serialization;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.DatabaseAnnotations;

namespace Umbraco.Forms.Core
{
    [DataContract(Name = "userSecurity")]
    [TableName("UFUserSecurity")]
    [PrimaryKey("User", AutoIncrement = false)]
    public class UserSecurity
    {
        public static UserSecurity Create()
        {
            return new UserSecurity();
        }

        /// <summary>
        /// This is the primary key, and it is not auto-incremented, so callers must set it. The
        /// column is limited to 50 characters.
        /// </summary>
        [DataMember(Name = "user")]
        [Length(50)]
        public string User { get; set; }

        [DataMember(Name = "manageDataSources")]
        public bool ManageDataSources { get; set; }

        [DataMember(Name = "managePreValueSources")]
        public bool ManagePreValueSources { get; set; }

        [DataMember(Name = "manageWorkflows")]
        public bool ManageWorkflows { get; set; }

        [DataMember(Name = "manageForms")]
        public bool ManageForms { get; set; }
    }
}
