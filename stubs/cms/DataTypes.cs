// Stand-in for the CMS host's legacy data type API (umbraco.cms.businesslogic.datatype.*) over the host tables
// umbracoNode and cmsDataType (propertyEditorAlias = the IDataType's Id, dbType). Not the host itself; only the
// members the parts call.
using System;
using System.Linq;
using umbraco.interfaces;
using Umbraco.Core;

namespace umbraco.cms.businesslogic.datatype
{
    public enum DBTypes { Integer, Date, Nvarchar, Ntext }

    /// <summary>A data type definition: the node id, its db type and its legacy data type.</summary>
    public partial class DataTypeDefinition
    {
        private string _editor;

        public DataTypeDefinition(int id)
        {
            var row = ApplicationContext.Current.DatabaseContext.Database.Fetch<Row>(
                "SELECT propertyEditorAlias AS Editor, dbType AS DbType FROM cmsDataType WHERE nodeId = @0", id).FirstOrDefault();
            if (row == null) throw new ArgumentException("No data type exists with id " + id);
            Id = id;
            _editor = row.Editor;
            DBTypes dbType;
            DBType = Enum.TryParse(row.DbType, true, out dbType) ? dbType : DBTypes.Nvarchar;
        }

        public int Id { get; private set; }
        internal DBTypes DBType { get; private set; }

        /// <summary>The legacy data type whose Id the definition names, bound to this definition.</summary>
        public IDataType DataType
        {
            get
            {
                Guid id;
                var dataType = Guid.TryParse(_editor, out id) ? new controls.Factory().DataType(id) : null;
                var baseType = dataType as BaseDataType;
                if (baseType != null)
                {
                    baseType.DataTypeDefinitionId = Id;
                    baseType.DBType = DBType;
                }
                return dataType;
            }
            set { _editor = value.Id.ToString(); }
        }

        /// <summary>Every data type definition (cmsDataType rows).</summary>
        public static DataTypeDefinition[] GetAll()
        {
            return ApplicationContext.Current.DatabaseContext.Database.Fetch<int>("SELECT nodeId FROM cmsDataType")
                .Select(id => new DataTypeDefinition(id)).ToArray();
        }

        /// <summary>A new data type node (umbracoNode, object type data type) with an empty cmsDataType row.</summary>
        public static DataTypeDefinition MakeNew(umbraco.BusinessLogic.User u, string text)
        {
            var db = ApplicationContext.Current.DatabaseContext.Database;
            db.Execute("INSERT INTO umbracoNode (trashed, parentID, nodeUser, level, path, sortOrder, uniqueID, text, nodeObjectType) " +
                "VALUES (0, -1, @0, 1, '-1', 0, @1, @2, @3)", u.Id, Guid.NewGuid(), text, new Guid("30A2A501-1978-4DDB-A57B-F7EFED43BA3C"));
            var id = db.ExecuteScalar<int>("SELECT MAX(id) FROM umbracoNode");
            db.Execute("UPDATE umbracoNode SET path = @0 WHERE id = @1", "-1," + id, id);
            db.Execute("INSERT INTO cmsDataType (nodeId, propertyEditorAlias, dbType) VALUES (@0, '', 'Nvarchar')", id);
            return new DataTypeDefinition(id);
        }

        public void Save()
        {
            ApplicationContext.Current.DatabaseContext.Database.Execute("UPDATE cmsDataType SET propertyEditorAlias = @0 WHERE nodeId = @1", _editor, Id);
        }

        public class Row
        {
            public string Editor { get; set; }
            public string DbType { get; set; }
        }
    }

    /// <summary>Base of the legacy data types: holds the definition id and db type of the instance.</summary>
    public abstract class BaseDataType
    {
        protected BaseDataType() { DBType = DBTypes.Nvarchar; }

        public abstract Guid Id { get; }
        public abstract string DataTypeName { get; }
        public abstract IDataEditor DataEditor { get; }
        public abstract IData Data { get; }
        public abstract IDataPrevalue PrevalueEditor { get; }
        public DBTypes DBType { get; set; }
        public int DataTypeDefinitionId { get; set; }
    }
}

namespace umbraco.cms.businesslogic.datatype.controls
{
    /// <summary>Finds the legacy data types by type scan.</summary>
    public class Factory
    {
        /// <summary>A new instance of the data type with that Id; null when none has it.</summary>
        public IDataType DataType(Guid id)
        {
            foreach (var t in TypeFinder.FindClassesOfType<IDataType>())
            {
                if (t.GetConstructor(Type.EmptyTypes) == null) continue;
                var dataType = (IDataType)Activator.CreateInstance(t);
                if (dataType.Id == id) return dataType;
            }
            return null;
        }
    }
}
