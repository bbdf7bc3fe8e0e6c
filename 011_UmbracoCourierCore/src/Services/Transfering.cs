using System.Collections.Generic;
using System.IO;
using System.Web;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Storage;

namespace Umbraco.Courier.Core.Services
{
    public class Transfering
    {
        private readonly ExecutionContext _ctx;
        private readonly RepositoryStorage _repoStorage;

        /// <summary>
        /// Constructor
        /// </summary>
        public Transfering(ExecutionContext ctx)
        {
            _ctx = ctx;
            _repoStorage = new RepositoryStorage(ctx);
        }

        /// <summary>
        /// This will take a local revision and commit it to a remote/central revision store such
        /// as the Courier store on the database server.
        /// </summary>
        public void CommitRevision(string revisionPath, string repository)
        {
            // The revision name is the last directory segment, so "C:\revs\Rev1" gives "Rev1".
            var revName = new DirectoryInfo(revisionPath).Name;

            using (var storage = new RevisionStorage(_ctx))
            {
                var revision = storage.GetFromDirectory(revName, revisionPath);

                // The manifest is copied in as a resource named "manifest.xml" so it travels with
                // the revision, but only when the file exists.
                if (File.Exists(revision.manifestFileName))
                {
                    var manifestResourceFile = new ResourceItem();
                    manifestResourceFile.FilePath = "manifest.xml";
                    // The manifest bytes are loaded into memory here, not streamed from disk
                    // later.
                    manifestResourceFile.FileContent = File.ReadAllBytes(revision.manifestFileName);
                    revision.ResourceCollection.Add(manifestResourceFile.FilePath, manifestResourceFile);
                }

                using (var repo = _repoStorage.GetByAlias(repository))
                {
                    // Settings must be loaded before the commit so the provider knows where and
                    // how to store the revision.
                    repo.Provider.LoadSettings(repo.SettingsXml);
                    repo.Provider.CommitRevision(revision);
                }
            }
        }

        /// <summary>
        /// Gets all revisions that are available on the central/remote network repository
        /// </summary>
        public string[] GetAvailableRevisions(string repository)
        {
            using (var repo = _repoStorage.GetByAlias(repository))
            {
                return repo.Provider.GetAvailableRevisions();
            }
        }

        /// <summary>
        /// Returns all revisions currently created on the local file system
        /// </summary>
        public List<string> GetLocalRevisions()
        {
            using (var storage = new RevisionStorage(_ctx))
            {
                return storage.GetAllLocalRevisions();
            }
        }

        /// <summary>
        /// Pulls a Revision from a network/central repository store
        /// </summary>
        public void GetRevision(string revisionName, string repository)
        {
            using (var repo = _repoStorage.GetByAlias(repository))
            {
                using (var revision = repo.Provider.GetRevision(revisionName))
                {
                    using (var storage = new RevisionStorage(_ctx))
                    {
                        //Save the revision locally
                        var revisionDisplayName = revisionName + " from " + IO.SanitizeFileName(repository);

                        // The save happens inside the revision's using block, so the fetched
                        // revision is still open while it is written.
                        storage.Save(revision, revisionDisplayName);
                    }
                }
            }
        }
    }
}
