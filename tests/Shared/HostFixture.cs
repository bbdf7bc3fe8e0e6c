// Test helper: the stand-in host started on a new SQL CE stand-in database in a temp folder.
using System;
using System.IO;
using Umbraco.Core;

/// <summary>The stand-in host started on a new database in a temp folder, with its startup scan run.</summary>
public class HostFixture : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));

    public HostFixture()
    {
        Directory.CreateDirectory(Folder);
        var db = new DatabaseContext("Data Source=" + Path.Combine(Folder, "Umbraco.sdf"), "System.Data.SqlServerCe.4.0");
        db.Database.CreateDatabaseSchema(false);
        ApplicationContext.Current = new ApplicationContext(db);
        UmbracoApplicationBase.RunStartupHandlers(null, ApplicationContext.Current);
    }

    public int AddNode(Guid objectType, int parentId, string name)
    {
        return Convert.ToInt32(ApplicationContext.Current.DatabaseContext.Database.Insert(new NodeRow
        { parentID = parentId, level = parentId == -1 ? 1 : 2, path = "-1", sortOrder = 0, uniqueID = Guid.NewGuid(), text = name, nodeObjectType = objectType, createDate = DateTime.Now }));
    }

    public void Dispose() { Directory.Delete(Folder, true); }

    [Umbraco.Core.Persistence.TableName("umbracoNode"), Umbraco.Core.Persistence.PrimaryKey("id")]
    public class NodeRow
    {
        public int id { get; set; }
        public int parentID { get; set; }
        public int level { get; set; }
        public string path { get; set; }
        public int sortOrder { get; set; }
        public Guid uniqueID { get; set; }
        public string text { get; set; }
        public Guid nodeObjectType { get; set; }
        public DateTime createDate { get; set; }
    }
}
