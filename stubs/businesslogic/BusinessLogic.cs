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
                "SELECT id AS Id, userName AS Name, userDisabled AS Disabled FROM umbracoUser WHERE id = @0", id);
            if (rows.Count == 0) throw new ArgumentException("No user exists with id " + id);
            Id = rows[0].Id;
            Name = rows[0].Name;
            Disabled = rows[0].Disabled;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public bool Disabled { get; private set; }

        public static User GetUser(int id) { return new User(id); }

        public class UserRow
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool Disabled { get; set; }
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
