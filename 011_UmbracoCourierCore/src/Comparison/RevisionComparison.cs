/*
 * Refreshes a per-revision compare list and saves it back to disk. The list holds, for each
 * revision item, source and destination provider hashes. Compare loads any saved list and updates
 * the destination hash of items already in it. Items not yet listed are added with both hashes and
 * the current time. Revision reads the revision once from the source provider and reuses it.
 */
using System;
using System.IO;
using System.Xml;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Core.Comparison
{
    public class RevisionComparison : BaseRevisionHandler
    {
        /// <summary>
        /// Filled on the first read of Revision and kept for the handler's lifetime.
        /// </summary>
        Revision _revision;

        public RevisionComparison(ExecutionContext executionContext, Repository source, Repository destination, string revision)
            : base(executionContext, source, destination, revision)
        { }

        public CompareList Comparison { get; private set; }

        public CompareList Compare()
        {
            // One compare file per revision alias. For example, alias "site" gives
            // <revisionsPath>\site.couriercompare.
            // The compare file lives in the revision's folder, where packaging writes
            // it and CompareList.FromRevisionAlias reads it.
            var comparePath = CompareList.SuggestedFilepath(RevisionAlias);
            // Starts empty so that a missing compare file still yields a list to fill.
            Comparison = new CompareList();

            if (File.Exists(comparePath))
            {
                var document = new XmlDocument();
                // With no resolver, loading the file does not fetch external DTDs or entities.
                document.XmlResolver = null;
                document.Load(comparePath);
                Comparison = CompareList.FromXml(Context, document);
            }

            foreach (var revisionItem in Revision.GetAllRevisionItems())
            {
                // update compare object for item
                var destinationHash = Destination.Provider.Hash(revisionItem.Value.ItemId);

                if (Comparison.ContainsKey(revisionItem.Value.ItemId.ToString()))
                {
                    // Only the destination hash is refreshed, so the saved SourceHash, Name and
                    // Timestamp stay as first recorded.
                    Compare changes = Comparison[revisionItem.Value.ItemId.ToString()];
                    changes.DestinationHash = destinationHash;
                }
                else
                {
                    // New entries take the source hash at this moment and a local-time timestamp.
                    var changes = new Compare
                    {
                        ItemId = revisionItem.Value.ItemId,
                        Name = revisionItem.Value.Name,
                        Timestamp = DateTime.Now,
                        DestinationHash = destinationHash,
                        SourceHash = Source.Provider.Hash(revisionItem.Value.ItemId)
                    };

                    Comparison.Add(changes);
                }
            }

            // Written back to the path it was read from, so the next Compare run starts from these
            // entries.
            Comparison.Save(comparePath);

            return Comparison;
        }

        public Revision Revision
        {
            get
            {
                // Later reads reuse this instance, even if the source revision changes afterwards.
                if (_revision != null)
                    return _revision;

                _revision = Source.Provider.GetRevision(RevisionAlias);
                return _revision;
            }
        }

    }
}
