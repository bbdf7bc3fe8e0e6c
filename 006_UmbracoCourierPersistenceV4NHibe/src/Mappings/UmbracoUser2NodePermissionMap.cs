/*
 * Declares static key settings for UmbracoUser2NodePermission: two key references and a key
 * property on column permission. Each uses underscore-prefixed camel-case field access rather than
 * the public properties.
 */
using System;
using FluentNHibernate.Mapping;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Mappings
{
	public class UmbracoUser2NodePermissionMap : ClassMap<UmbracoUser2NodePermission>
	{
		static Action<KeyManyToOnePart> firstKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
		static Action<KeyPropertyPart> permissionKeyAccess = x => x.Access.CamelCaseField(Prefix.Underscore).ColumnName(@"permission");
		static Action<KeyManyToOnePart> secondKeyReferenceAccess = x => x.Access.CamelCaseField(Prefix.Underscore);
	}

}
