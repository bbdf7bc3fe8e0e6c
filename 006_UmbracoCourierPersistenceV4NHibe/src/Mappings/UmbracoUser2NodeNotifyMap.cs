/*
 * Declares static key settings for UmbracoUser2NodeNotify: two key references and a key property
 * on column action. All three go through underscore-prefixed camel-case backing fields.
 */
using System;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Mappings
{
	public class UmbracoUser2NodeNotifyMap : ClassMap<UmbracoUser2NodeNotify>
	{
		static Action<KeyManyToOnePart> firstKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
		static Action<KeyManyToOnePart> secondKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
		static Action<KeyPropertyPart> actionKeyAccess = x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName(@"action");
	}
}
