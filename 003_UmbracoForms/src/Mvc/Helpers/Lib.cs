/*
 * Builds HiveId-to-name dictionaries of back-office content schemas. Each method resolves the
 * application context through the MVC dependency resolver and reads through a content-store reader
 * that is disposed afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Forms.Core.Managers;
using Umbraco.Framework;
using Umbraco.Framework.Persistence.Model.Attribution.MetaData;
using Umbraco.Framework.Persistence.Model.Constants;
using Umbraco.Hive.RepositoryTypes;

namespace Umbraco.Forms.MVC.Helpers
{
    public class Lib
    {
        public static Dictionary<HiveId, string> GetAllDocumentTypes()
        {
            var listOfDocumentTypes = new Dictionary<HiveId, string>();
            var api = DependencyResolver.Current.GetService<Cms.Web.Context.IUmbracoApplicationContext>();
            using (var uow = api.Hive.OpenReader<IContentStore>())
            {
                // Returns only schemas linked to the content root schema by the default relation
                // type. Each is mapped to a document type editor model to obtain its id and name.
                var list = uow.Repositories.Schemas.GetEntityByRelationType<Framework.Persistence.Model.Attribution.MetaData.EntitySchema>(FixedRelationTypes.DefaultRelationType, FixedHiveIds.ContentRootSchema);
                foreach(var c in list)
                {
                    var m = api.Hive.Context.FrameworkContext.TypeMappers.Map<EntitySchema, DocumentTypeEditorModel>(c);
                    listOfDocumentTypes.Add(m.Id, m.Name);
                }
            }
            
            return listOfDocumentTypes;
        }


        public static Dictionary<HiveId, string> GetAllDataTypes()
        {
            var listOfDataTypes = new Dictionary<HiveId, string>();
            var api = DependencyResolver.Current.GetService<Cms.Web.Context.IUmbracoApplicationContext>();
            using (var uow = api.Hive.OpenReader<IContentStore>())
            {
                //Ordering and removal of "System Types".
                foreach (var dt in uow.Repositories.Schemas.GetAll<AttributeType>().Where(x => !x.Id.IsSystem()).OrderBy(x => x.Name.Value))
                {
                    listOfDataTypes.Add(dt.Id, dt.Name);
                }
            }

            return listOfDataTypes;
        }
    }
}
