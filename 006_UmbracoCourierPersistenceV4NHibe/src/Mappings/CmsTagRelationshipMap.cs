/*
 * Declares two static key-reference settings for CmsTagRelationship. Both access the referenced
 * entities through underscore-prefixed camel-case backing fields.
 */
using System;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Mappings
{
	public class CmsTagRelationshipMap : ClassMap<CmsTagRelationship>
	{
		static Action<KeyManyToOnePart> firstKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
		static Action<KeyManyToOnePart> secondKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
	}
}
