/*
 * Declares static key settings for UmbracoAppTree. One is a key property on column treeAlias, the
 * other a key reference, both using underscore-prefixed camel-case field access.
 */
using System;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Mappings
{
	public class UmbracoAppTreeMap : ClassMap<UmbracoAppTree>
	{
		static Action<KeyPropertyPart> treeAliasKeyAccess = x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName("treeAlias");
		static Action<KeyManyToOnePart> keyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
	}
}
