/*
 * Declares static key-property settings for CmsPreviewXml on columns versionId and nodeId. Each
 * uses underscore-prefixed camel-case field access for the composite key.
 */
using System;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Mappings
{
	public class CmsPreviewXmlMap : ClassMap<CmsPreviewXml>
	{
		static Action<KeyPropertyPart> versionIdKeyAccess = x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName(@"versionId");
		static Action<KeyPropertyPart> nodeIdKeyAccess = x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName(@"nodeId");
	}
}
