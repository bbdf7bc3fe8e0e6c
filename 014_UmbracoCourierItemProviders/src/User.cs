/*
 * An Item subclass holding a user's login, email, numeric id and application list.
 */
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.ItemProviders
{
    public class User : Item
    {
        public string Login { get; set; }
        public string Email { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// This stays null until assigned, because nothing here creates the list.
        /// </summary>
        public List<string> Applications { get; set; }
    }
}
