/*
 * Declares the hooks that a PetaPoco mapper supplies: table info for a type, property-to-column
 * mapping and value converters in each direction.
 */
using System;
using System.Reflection;

namespace Umbraco.Forms.Data.PetaPoco
{
    public interface IMapper
    {
        void GetTableInfo(Type t, TableInfo ti);
        bool MapPropertyToColumn(PropertyInfo pi, ref string columnName, ref bool resultColumn);
        Func<object, object> GetFromDbConverter(PropertyInfo pi, Type SourceType);
        Func<object, object> GetToDbConverter(Type SourceType);
    }

    public interface IMapper2 : IMapper
    {
        /// <summary>
        /// Adds a from-database converter keyed by destination type rather than by property.
        /// </summary>
        Func<object, object> GetFromDbConverter(Type DestType, Type SourceType);
    }
}
