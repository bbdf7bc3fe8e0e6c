// Stand-in for the host's v9+ hosting and file-system abstractions (not the real host), written from their
// caller, 018 Validator: the interfaces as it uses them, and a System.Web implementation of the hosting one.
using System.Web.Hosting;

namespace Umbraco.Cms.Core.Hosting
{
    public interface IHostingEnvironment
    {
        bool IsHosted { get; }

        string ApplicationPhysicalPath { get; }

        string MapPathContentRoot(string path);
    }

    /// <summary>The hosting environment of the running ASP.NET (System.Web) application.</summary>
    public class SystemWebHostingEnvironment : IHostingEnvironment
    {
        public bool IsHosted => HostingEnvironment.IsHosted;

        public string ApplicationPhysicalPath => HostingEnvironment.ApplicationPhysicalPath;

        public string MapPathContentRoot(string path) => HostingEnvironment.MapPath(path);
    }
}

namespace Umbraco.Cms.Core.IO
{
    /// <summary>The host's physical file system; the validator only stores it.</summary>
    public interface IPhysicalFileSystem
    {
    }
}
