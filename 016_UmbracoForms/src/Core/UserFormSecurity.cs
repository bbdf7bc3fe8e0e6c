/*
 * Carries one user's access flags and security type for a single form.
 */
using System;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    /// <summary>A back-office user's rights on one form (table UFUserFormSecurity).</summary>
    [Serializable]
    public class UserFormSecurity
    {
        public int Id { get; set; }
        public string User { get; set; }
        public Guid Form { get; set; }
        /// <summary>Not stored.</summary>
        public string FormName { get; set; }
        public bool HasAccess { get; set; }
        public FormSecurityType SecurityType { get; set; }
        public bool AllowInEditor { get; set; }

        public static UserFormSecurity Create()
        {
            // New entries use the Default security type, while HasAccess and AllowInEditor start
            // false and Id starts at 0.
            return new UserFormSecurity { SecurityType = FormSecurityType.Default };
        }
    }
}
