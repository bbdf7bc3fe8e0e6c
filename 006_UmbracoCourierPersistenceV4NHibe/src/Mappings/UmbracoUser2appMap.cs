/*
 * Declares two static key-reference settings for UmbracoUser2app. Each accesses its referenced
 * entity through an underscore-prefixed camel-case backing field.
 */
using System;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Mappings
{
	public class UmbracoUser2appMap : ClassMap<UmbracoUser2app>
	{
		static Action<KeyManyToOnePart> firstKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
		static Action<KeyManyToOnePart> secondKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
	}
}
