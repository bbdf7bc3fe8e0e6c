// Stand-in for the CMS host (v7 era): paths and the server messenger. Not the host itself.
using System;
using System.IO;
using System.Web.Hosting;

namespace Umbraco.Core.IO
{
    public static class IOHelper
    {
        /// <summary>~/x or /x to a physical path under the site root (the app base folder when not hosted).</summary>
        public static string MapPath(string path)
        {
            if (HostingEnvironment.IsHosted) return HostingEnvironment.MapPath(path.StartsWith("~") || path.StartsWith("/") ? path : "~/" + path);
            var relative = path.TrimStart('~').TrimStart('/', '\\').Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative));
        }
    }
}

namespace Umbraco.Core.Sync
{
    public interface IServerMessenger { }

    /// <summary>One server: the messenger only stands for the local server.</summary>
    public class LocalServerMessenger : IServerMessenger { }

    public class ServerMessengerResolver
    {
        public static ServerMessengerResolver Current { get; } = new ServerMessengerResolver();
        public IServerMessenger Messenger { get; } = new LocalServerMessenger();
    }
}
