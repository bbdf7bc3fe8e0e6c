/*
 * Declares static key settings for CmsContentTypeAllowedContentType. Both use underscore-prefixed
 * camel-case field access, one for column Id and one for column AllowedId.
 */
using System;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Mappings
{
	public class CmsContentTypeAllowedContentTypeMap : ClassMap<CmsContentTypeAllowedContentType>
	{
		static Action<KeyPropertyPart> idKeyAccess = x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName(@"Id");
		static Action<KeyPropertyPart> allowedIdKeyAccess = x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName(@"AllowedId");
	}
}
