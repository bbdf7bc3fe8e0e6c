/*
 * Deployable language item identified by its culture alias.
 */
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders {
    public class Language : Item {
        public string CultureAlias { get; set; }
    }
}
