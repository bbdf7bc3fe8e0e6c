// Stand-in for the CMS host's legacy business logic (umbraco.BusinessLogic.User/Application/ApplicationBase,
// umbraco.BusinessLogic.Utils.TypeFinder, umbraco.businesslogic.IApplicationStartupHandler).
// Not the host itself; only the members the parts call, over the host tables umbracoUser/umbracoUser2app.
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;

namespace umbraco.BusinessLogic
{
    /// <summary>A back-office user (umbracoUser).</summary>
    public partial class User
    {
        public User(int id)
        {
            var rows = ApplicationContext.Current.DatabaseContext.Database.Fetch<UserRow>(
                "SELECT u.id AS Id, u.userName AS Name, u.userDisabled AS Disabled, t.userTypeAlias AS TypeAlias FROM umbracoUser u " +
                "LEFT JOIN umbracoUserType t ON t.id = u.userType WHERE u.id = @0", id);
            if (rows.Count == 0) throw new ArgumentException("No user exists with id " + id);
            Id = rows[0].Id;
            Name = rows[0].Name;
            Disabled = rows[0].Disabled;
            _typeAlias = rows[0].TypeAlias;
        }

        private readonly string _typeAlias;
        public int Id { get; private set; }
        public string Name { get; private set; }
        public bool Disabled { get; private set; }

        /// <summary>The user of id, or null when none exists.</summary>
        public static User GetUser(int id)
        {
            return ApplicationContext.Current.DatabaseContext.Database.ExecuteScalar<int>("SELECT COUNT(*) FROM umbracoUser WHERE id = @0", id) > 0 ? new User(id) : null;
        }

        /// <summary>The back-office user. Sign-in is not rebuilt: the user whose id the cookie UMB_UCONTEXT holds, else
        /// the fixed administrator (id 0).</summary>
        public static User GetCurrent()
        {
            var cookie = System.Web.HttpContext.Current?.Request.Cookies["UMB_UCONTEXT"];
            int id;
            return (cookie != null && int.TryParse(cookie.Value, out id) ? GetUser(id) : null) ?? new User(0);
        }

        public static User[] getAll()
        {
            return ApplicationContext.Current.DatabaseContext.Database.Fetch<int>("SELECT id FROM umbracoUser ORDER BY id")
                .Select(id => new User(id)).ToArray();
        }

        public bool IsAdmin() { return _typeAlias == "admin"; }

        /// <summary>The sections the user may open (umbracoUser2app).</summary>
        public Application[] Applications
        {
            get
            {
                return ApplicationContext.Current.DatabaseContext.Database.Fetch<string>("SELECT app FROM umbracoUser2app WHERE [user] = @0", Id)
                    .Select(a => new Application { alias = a }).ToArray();
            }
        }

        public void addApplication(string alias)
        {
            ApplicationContext.Current.DatabaseContext.Database.Execute("INSERT INTO umbracoUser2app ([user], app) VALUES (@0, @1)", Id, alias);
        }

        public class UserRow
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool Disabled { get; set; }
            public string TypeAlias { get; set; }
        }
    }

    /// <summary>A back-office section.</summary>
    public partial class Application
    {
        public string alias;

        /// <summary>A new helper on the host database (umbracoDbDSN) per get.</summary>
        public static umbraco.DataLayer.ISqlHelper SqlHelper
        {
            get
            {
                var db = ApplicationContext.Current.DatabaseContext.Database;
                return new umbraco.DataLayer.SqlHelper(db.ConnectionString, db.ProviderName);
            }
        }
    }

    /// <summary>Legacy startup class: the host instantiates every subclass at start.</summary>
    public abstract class ApplicationBase { }
}

namespace umbraco.BusinessLogic.Utils
{
    public static class TypeFinder
    {
        /// <summary>The same scan as Umbraco.Core.TypeFinder (the flag asked for a separate app domain; one is enough here).</summary>
        public static List<Type> FindClassesOfType<T>(bool useSeparateAppDomain)
        {
            return Umbraco.Core.TypeFinder.FindClassesOfType<T>().ToList();
        }
    }
}

namespace umbraco.businesslogic
{
    /// <summary>Legacy startup handler: the host instantiates every implementation at start.</summary>
    public interface IApplicationStartupHandler : umbraco.interfaces.IDiscoverable { }
}
