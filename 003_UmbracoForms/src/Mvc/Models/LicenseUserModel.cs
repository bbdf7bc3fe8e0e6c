/*
 * Plain data for a license user's email and password, and the licenses tied to that account, each
 * with domains, owner, id and three setup flags.
 */
using System.Collections.Generic;

namespace Umbraco.Forms.MVC.Models
{
    public class LicenseUserModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public List<LicenseDescription> Licenses { get; set; }
    }
	public class LicenseDescription
    {
        public string Domains { get; set; }
        public string Owner { get; set; }
        public int ID { get; set; }
        public bool Configured { get; set; }
        public bool UpdateBinding { get; set; }
        public bool Install { get; set; }
    }
}
