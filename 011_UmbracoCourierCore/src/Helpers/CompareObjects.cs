using System.Collections.Generic;
using KellermanSoftware.CompareNetObjects;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core.Helpers
{
    /// <summary>
    /// Deep comparison of two items (the packaged one and the target's), through the
    /// CompareNETObjects package; each difference becomes an ItemConflict.
    /// </summary>
    public class CompareObjects
    {
        public CompareObjects()
        {
            ElementsToIgnore = new List<string>();
            Differences = new List<ItemConflict>();
        }

        /// <summary>
        /// Member names left out of the comparison.
        /// </summary>
        public List<string> ElementsToIgnore { get; private set; }

        public List<ItemConflict> Differences { get; private set; }

        public bool Compare(object server, object client)
        {
            var logic = new CompareLogic();
            logic.Config.MembersToIgnore.AddRange(ElementsToIgnore);
            logic.Config.MaxDifferences = int.MaxValue;
            var result = logic.Compare(server, client);

            Differences = new List<ItemConflict>();
            foreach (var difference in result.Differences)
            {
                Differences.Add(new ItemConflict
                {
                    ConflictKey = difference.PropertyName,
                    ConflictDescription = difference.ToString(),
                    ConflictType = ItemConflictType.ClientUpdateServerUpdate,
                    ServerValue = difference.Object1Value,
                    ClientValue = difference.Object2Value
                });
            }
            return result.AreEqual;
        }
    }
}
