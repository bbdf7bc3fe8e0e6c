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
        private readonly string _editor;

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
