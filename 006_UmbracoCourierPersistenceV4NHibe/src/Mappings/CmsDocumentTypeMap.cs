/*
 * Declares static key settings for CmsDocumentType. One is a key property on column
 * templateNodeId, the other a key reference, both using underscore-prefixed camel-case field
 * access.
 */
using System;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Mappings
{
	public class CmsDocumentTypeMap : ClassMap<CmsDocumentType>
	{
		static Action<KeyPropertyPart> templateNodeIdKeyAccess = x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName(@"templateNodeId");
		static Action<KeyManyToOnePart> keyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
	}
}
