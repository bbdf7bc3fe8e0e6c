// Stand-in for the CMS host's legacy property value holder (umbraco.cms.businesslogic.datatype.DefaultData),
// kept in cmsPropertyData by property id. Not the host itself; only the members the parts call.
using System;
using System.Xml;
using umbraco.interfaces;
using Umbraco.Core;

namespace umbraco.cms.businesslogic.datatype
{
    public class DefaultData : IData
    {
        private readonly BaseDataType _dataType;
        private int _propertyId;

        public DefaultData(BaseDataType DataType) { _dataType = DataType; }

        private string Column
        {
            get { return _dataType.DBType == DBTypes.Integer ? "dataInt" : _dataType.DBType == DBTypes.Date ? "dataDate" : _dataType.DBType == DBTypes.Ntext ? "dataNtext" : "dataNvarchar"; }
        }

        public virtual object Value
        {
            get { return ApplicationContext.Current.DatabaseContext.Database.ExecuteScalar<object>("SELECT " + Column + " FROM cmsPropertyData WHERE id = @0", _propertyId); }
            set { ApplicationContext.Current.DatabaseContext.Database.Execute("UPDATE cmsPropertyData SET " + Column + " = @0 WHERE id = @1", value, _propertyId); }
        }

        public int PropertyId { set { _propertyId = value; } }

        public virtual XmlNode ToXMl(XmlDocument data)
        {
            var v = Value;
            // Every db type gives a plain text node in this stub, whereas the library's class puts
            // an Ntext value in a CDATA section.
            return data.CreateTextNode(v == null || v is DBNull ? "" : Convert.ToString(v));
        }

        public virtual void MakeNew(int PropertyId) { _propertyId = PropertyId; }

        public virtual void Delete() { Value = null; }
    }
}
