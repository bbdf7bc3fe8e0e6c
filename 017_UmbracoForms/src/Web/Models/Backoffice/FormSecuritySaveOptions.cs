/*
 * Combinable bit flags selecting which settings get saved: Security, StartFolders, or both.
 */
using System;

namespace Umbraco.Forms.Web.Models.Backoffice
{
    [Flags]
    public enum FormSecuritySaveOptions
    {
        None = 0,
        Security = 1,
        StartFolders = 2,
        /// <summary>
        /// All equals 1 | 2 = 3, so both flags are set.
        /// </summary>
        All = Security | StartFolders
    }
}
