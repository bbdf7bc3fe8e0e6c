/*
 * Checks the packaged network share repository: a revision saved on disk is committed to a share
 * folder, listed, and read back with its item, its resources, a parent-relative resource and a
 * virtual resource intact. It is then saved again locally and compared with the source. A second
 * test feeds in a hand-built zip whose entry climbs out of the revision and expects it refused,
 * and expects single-item packaging to be unsupported.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.RepositoryProviders.NetworkshareProvider;
using Xunit;

namespace Umbraco.Courier.RepositoryProviders.Tests
{
    public class NetworkShareTests
    {
        public NetworkShareTests() { TestSite.Init(); }

        [Fact]
        public void A_revision_round_trips_through_a_zip_on_the_share()
        {
            // The item's serialized form; its ItemId must parse back as (home, Note.ProviderId),
            // and the copy saved locally must reproduce these exact bytes.
            var itemXml = "<Note>\n  <Name>home</Name>\n  <ItemId>\n    <Id>home</Id>\n    <ProviderId>" + Note.ProviderId + "</ProviderId>\n  </ItemId>\n</Note>";
            var revision = new Revision { Name = "zip-source" };
            revision.RevisionCollection.Add("notes" + Path.DirectorySeparatorChar + "home.courier", new RevisionItem { FilePath = "notes/home.courier", FileContent = Encoding.UTF8.GetBytes(itemXml) });
            revision.ResourceCollection.Add("/css/a.css", new ResourceItem { FilePath = "/css/a.css", FileContent = Encoding.UTF8.GetBytes("a{}") });
            // A resource key that leaves the resource folder; the round trip must keep it under
            // the same key.
            revision.ResourceCollection.Add("../manifest.xml", new ResourceItem { FilePath = "../manifest.xml", FileContent = Encoding.UTF8.GetBytes("<manifest/>") });
            revision.VirtualResourceCollection.Add("/media/1/v.txt", new ResourceItem { FilePath = "/media/1/v.txt", FileContent = Encoding.UTF8.GetBytes("v"), Virtual = true });

            using (var ctx = TestSite.NewContext())
            {
                // Saves under the folder zip-source, then reads that folder back as a revision
                // named zip-share, the one name the share later lists.
                new RevisionStorage(ctx).Save(revision, "zip-source");
                var stored = new RevisionStorage(ctx).GetFromDirectory("zip-share", "zip-source");

                var share = RepositoryProviderCollection.Instance.GetProviders(ctx).OfType<PackagedNetworkShareProvider>().Single();
                // Points the provider at a share folder under the site root before anything is
                // committed.
                share.Path = Path.Combine(TestSite.Root, "share");
                share.CommitRevision(stored);
                Assert.Equal(new[] { "zip-share" }, share.GetAvailableRevisions());

                var loaded = share.GetRevision("zip-share");
                var item = loaded.RevisionCollection.Values.Single();
                Assert.Equal(new ItemIdentifier("home", Note.ProviderId), item.ItemId);
                Assert.Equal("a{}", Encoding.UTF8.GetString(loaded.ResourceCollection["/css/a.css"].FileContent));
                Assert.Equal("<manifest/>", Encoding.UTF8.GetString(loaded.ResourceCollection["../manifest.xml"].FileContent));
                Assert.True(loaded.VirtualResourceCollection["/media/1/v.txt"].Virtual);

                // saved back as a local revision, it reads as the original
                new RevisionStorage(ctx).Save(loaded, "zip-copy");
                var copy = new RevisionStorage(ctx).GetFromDirectory("zip-copy", "zip-copy");
                Assert.Equal(itemXml, Encoding.UTF8.GetString(copy.RevisionCollection.Values.Single().FileContent));
                // Both key lists are sorted so the check does not depend on dictionary order.
                Assert.Equal(stored.ResourceCollection.Keys.OrderBy(k => k), copy.ResourceCollection.Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void A_zip_entry_leaving_the_revision_is_refused_and_items_cannot_be_deployed_to_the_share()
        {
            var zip = new MemoryStream();
            // leaveOpen is true so the MemoryStream survives the archive's disposal; its position
            // is rewound before the provider reads it.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var entry = new StreamWriter(archive.CreateEntry("resources/../../evil.txt").Open()))
                    entry.Write("x");
            zip.Position = 0;
            var share = new PackagedNetworkShareProvider();
            Assert.Throws<UnauthorizedAccessException>(() => share.GetRevision("evil", zip));
            Assert.Throws<NotSupportedException>(() => share.Package(new ItemIdentifier("home", Note.ProviderId)));
        }
    }
}
