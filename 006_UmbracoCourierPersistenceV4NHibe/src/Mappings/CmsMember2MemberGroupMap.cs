/*
 * Declares two static key-reference settings for CmsMember2MemberGroup. Both read and write
 * through underscore-prefixed camel-case backing fields instead of properties.
 */
using System;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Mappings
{
	public class CmsMember2MemberGroupMap : ClassMap<CmsMember2MemberGroup>
	{
		static Action<KeyManyToOnePart> firstKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
		static Action<KeyManyToOnePart> secondKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
	}
}
