/*
 * Holds an item key, its ItemMatch value and its ItemConflict sequence, with no behavior.
 */
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.UI.Pages
{
    public class ItemCompare
    {
        public ItemIdentifier Key;
        public ItemMatch Match;
        public IEnumerable<ItemConflict> Conflicts;
    }
}
