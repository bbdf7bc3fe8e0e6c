/*
 * Data holder for a forms directory, giving its name, its path and whether it has children.
 */
using System;

namespace Umbraco.Forms.Core.Models
{
    [Obsolete("To be removed in V9 when only form storage in the database will be supported.")]
    public class FormDirectory
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public bool HasChildren { get; set; }
    }
}
