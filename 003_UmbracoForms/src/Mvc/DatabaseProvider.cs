/*
 * Supplies the forms data layer with a connection string, a PetaPoco Database and the database
 * engine. All three come from the first add entry under connectionStrings in
 * App_Data/Umbraco/HiveConfig/web.config. DatabaseEngine reads providerName once per instance and
 * caches it, while ConnectionString rereads the file on every call and consults DatabaseEngine.
 * Database builds a fresh instance on each get, choosing the ADO.NET provider name from the
 * engine.
 */
using System;
using System.IO;
using System.Linq;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web.Dictionary;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.PetaPoco;
using Umbraco.Framework.Localization;

namespace Umbraco.Forms.MVC
{
    public class DatabaseProvider : DatabaseProviderType
    {
        /// <summary>
        /// Cached result of the first DatabaseEngine lookup, meaningful only once
        /// databaseEngineChecked is true.
        /// </summary>
        private DatabaseEngine databaseEngine;
        private bool databaseEngineChecked = false;

        public override string ConnectionString
        {
            get
            {
                //grab the connection string from the Hive web.config
                System.Web.HttpContext context = System.Web.HttpContext.Current;
                // Mapping the path relies on HttpContext.Current, so this property needs a current
                // web request.
                string mapPath = context.Server.MapPath("~/App_Data/Umbraco/HiveConfig");


                FileInfo file = new FileInfo(Path.Combine(mapPath, "web.config"));
                System.Xml.Linq.XDocument xmlDoc = System.Xml.Linq.XDocument.Load(file.FullName);


                string connectionString = xmlDoc.Element("configuration").Element("connectionStrings").Elements("add").FirstOrDefault().Attribute("connectionString").Value;

                // Example: a providerName of System.Data.SqlServerCe.4.0 leaves the string
                // unchanged, while any other or missing providerName appends
                // ";MultipleActiveResultSets=True".
                connectionString += (DatabaseEngine == DatabaseEngine.SqlServer ? ";MultipleActiveResultSets=True" : "");

                return connectionString;
            }
        }

        public override Umbraco.Forms.Data.PetaPoco.Database Database
        {
            get
            {
                if (DatabaseEngine == DatabaseEngine.SqlServerCe)
                {
                    return new Umbraco.Forms.Data.PetaPoco.Database(this.ConnectionString, "System.Data.SqlServerCe.4.0");
                }
                else
                {
                    return new Umbraco.Forms.Data.PetaPoco.Database(this.ConnectionString, "System.Data.SqlClient");
                }
            }
        }

        public override DatabaseEngine DatabaseEngine
        {
            get
            {
                if (!databaseEngineChecked)
                {
                    //grab the provider name from the Hive web.config
                    System.Web.HttpContext context = System.Web.HttpContext.Current;
                    string mapPath = context.Server.MapPath("~/App_Data/Umbraco/HiveConfig");

                    FileInfo file = new FileInfo(Path.Combine(mapPath, "web.config"));
                    System.Xml.Linq.XDocument xmlDoc = System.Xml.Linq.XDocument.Load(file.FullName);

                    System.Xml.Linq.XElement root = xmlDoc.Element("configuration").Element("connectionStrings").Elements("add").FirstOrDefault();
                    // Only the exact value System.Data.SqlServerCe.4.0 selects SQL CE. A missing
                    // attribute or any other provider falls back to SqlServer.
                    if (root.Attribute("providerName") != null && root.Attribute("providerName").Value == "System.Data.SqlServerCe.4.0")
                    {
                        databaseEngine = DatabaseEngine.SqlServerCe;
                    }
                    else
                    {
                        databaseEngine = DatabaseEngine.SqlServer;
                    }

                    // Set after the engine is stored, so later calls return the cached value
                    // without reading the file.
                    databaseEngineChecked = true;
                }

                return databaseEngine;
            }
        }
    }
}
