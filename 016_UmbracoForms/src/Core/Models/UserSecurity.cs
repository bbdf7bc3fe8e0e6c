using System.Runtime.Serialization;
using Umbraco.Core.Persistence; // was NPoco (v8)
using Umbraco.Core.Persistence.DatabaseAnnotations;

namespace Umbraco.Forms.Core // was .Models: 009 Security.cs writes Core.UserSecurity
{
    [DataContract(Name = "userSecurity")]
    [TableName("UFUserSecurity")]
    [PrimaryKey("User", AutoIncrement = false)]
    public class UserSecurity
    {
        public static UserSecurity Create()
        {
            var item = new UserSecurity();
            return item;
        }

        /// <summary>
        /// Limited to 50 characters in the column.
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
