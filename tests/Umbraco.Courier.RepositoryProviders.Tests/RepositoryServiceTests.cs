/*
 * Drives the repository web service object directly, as another environment's client would. It
 * connects, checks, packages and hashes an item from the note store, and pushes and pulls
 * revisions as zip bytes. The constructor makes the service build its contexts from the test site
 * and appear to be called from loopback, and gives the admin user a known password. Dispose clears
 * the caller address so other tests in the host collection start without one. Further tests cover
 * refused callers, reuse of a per-session context, and a client failing against an address that
 * does not answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Umbraco.Core;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.RepositoryProviders.Webservices;
using Umbraco.Web.Security;
using Xunit;
using Context = Umbraco.Courier.Core.Context;
using ItemIdentifier = Umbraco.Courier.Core.ItemIdentifier;

namespace Umbraco.Courier.RepositoryProviders.Tests
{
    /// <summary>The repository service endpoint, called as the other environment's client calls it.</summary>
    [Collection("host")]
    public class RepositoryServiceTests : IDisposable
    {
        public RepositoryServiceTests()
        {
            TestSite.Init();
            Repository.NewContext = TestSite.NewContext;
            // a request from this machine (the site's courier.config admits 127.0.0.1 only)
            Repository.CallerAddress = () => "127.0.0.1";
            // Stores the hash of the password that the Admin credentials carry, so Connect(Admin)
            // can pass the credential check.
            ApplicationContext.Current.DatabaseContext.Database.Execute(
                "UPDATE umbracoUser SET userPassword = @0 WHERE userLogin = 'admin'", WebSecurity.HashPassword("secret"));
        }

        public void Dispose() { Repository.CallerAddress = () => null; }

        private static readonly RepositoryCredentials Admin = new RepositoryCredentials { Login = "admin", Password = "secret" };

        [Fact]
        public void Another_environment_reads_items_and_transfers_revisions_through_the_service()
        {
            lock (NoteProvider.Store) NoteProvider.Store["remote"] = new Note("remote", "from afar");
            var service = new Repository();
            var key = new ItemIdentifier("remote", Note.ProviderId).ToString();

            Assert.True(service.Connect(Admin));
            Assert.True(service.Exists(Admin, key));
            var package = service.Package(Admin, key);
            // The service's hash must equal the hash the note computes itself, and HashItem must
            // return that same value.
            Assert.Equal(new Note("remote", "from afar").GetHash(), package.Hash);
            Assert.Contains("from afar", Encoding.UTF8.GetString(package.Item));
            Assert.Equal(package.Hash, service.HashItem(Admin, key));

            var revision = new Umbraco.Courier.Core.Revision { Name = "svc-source" };
            revision.ResourceCollection.Add("/css/s.css", new Umbraco.Courier.Core.ResourceItem { FilePath = "/css/s.css", FileContent = Encoding.UTF8.GetBytes("s{}") });
            // The revision travels as zip bytes: RevisionPackage.ToZip builds them on the way in,
            // and RevisionPackage.Read parses the bytes that GetRevision returns.
            service.CommitRevision(Admin, "svc-pushed", RevisionPackage.ToZip(revision));
            Assert.Contains("svc-pushed", service.GetAvailableRevisions(Admin));
            using (var zip = new MemoryStream(service.GetRevision(Admin, "svc-pushed")))
                Assert.Equal("s{}", Encoding.UTF8.GetString(RevisionPackage.Read("svc-pushed", zip, null).ResourceCollection["/css/s.css"].FileContent));
        }

        [Fact]
        public void Callers_outside_the_filters_or_with_bad_credentials_are_refused()
        {
            var service = new Repository();
            // A wrong password and empty credentials both throw rather than returning false.
            Assert.Throws<UnauthorizedClientException>(() => service.Connect(new RepositoryCredentials { Login = "admin", Password = "wrong" }));
            Assert.Throws<UnauthorizedClientException>(() => service.Connect(new RepositoryCredentials()));
            Assert.True(service.Connect(new RepositoryCredentials { User = "0" })); // user id form: the address filter decides

            Repository.CallerAddress = () => "10.1.2.3"; // not on the allow list
            Assert.Throws<UnauthorizedClientException>(() => service.Connect(Admin));
        }

        [Fact]
        public void A_client_session_keeps_its_database_session_across_requests()
        {
            // each service call is its own request: the session's context must not keep its
            // database session in the request that opened it
            var key = System.Guid.NewGuid().ToString();
            var ctx = Repository.SessionContext(key);
            try
            {
                // The same key must return the same context object, so one client session is
                // reused across its calls.
                Assert.Same(ctx, Repository.SessionContext(key));
                Assert.Equal(key, ctx.UniqueId);
                Assert.True(ctx.UseGlobalSession);
            }
            finally
            {
                Umbraco.Courier.Core.ContextManager.Instance.End(key);
                ctx.Dispose();
            }
        }

        [Fact]
        public void The_client_does_not_reach_an_environment_that_does_not_answer()
        {
            var client = new CourierWebserviceRepositoryProvider { Url = "http://127.0.0.1:9", Credentials = Admin };
            string error;
            // Connect reports failure through its return value and a non-empty error text, while
            // GetAvailableRevisions surfaces the failure as a ProviderException.
            Assert.False(client.Connect(out error));
            Assert.NotEmpty(error);
            Assert.Throws<Umbraco.Courier.Core.ProviderException>(() => client.GetAvailableRevisions());
        }
    }
}
