using System;
using System.Collections.Generic;

namespace Umbraco.Courier.Core
{
	/// <summary>
	/// Fixed node object type ids. The fields are public static and not readonly, so any caller can
	/// reassign them, and the lookup map picks up the new values on its next build.
	/// </summary>
	public class UmbracoNodeObjectTypeIds
	{
		// A content item entity
		public static Guid ContentItem = new Guid("10E2B09F-C28B-476D-B77A-AA686435E44A");

		// A content item type
		public static Guid ContentItemType = new Guid("7A333C54-6F43-40A4-86A2-18688DC7E532");

		// A data type
		public static Guid DataType = new Guid("30A2A501-1978-4DDB-A57B-F7EFED43BA3C");

		// A data type container
		public static Guid DataTypeContainer = new Guid("521231E3-8B37-469C-9F9D-51AFC91FEB7B");

		// A document object
		public static Guid Document = new Guid("C66BA18E-EAF3-4CFF-8A22-41B16D66A972");

		// A document type
		public static Guid DocumentType = new Guid("A2CB7800-F571-4787-9638-BC48539A0EFB");

		// A document type container
		public static Guid DocumentTypeContainer = new Guid("2F7A2769-6B0B-4468-90DD-AF42D64F7F16");

		// A media object
		public static Guid Media = new Guid("B796F64C-1F99-4FFB-B886-4BF4BC011A9C");

		// A media type object
		public static Guid MediaType = new Guid("4EA4382B-2F5A-4C2B-9587-AE9B3CF3602E");

		// A media type container
		public static Guid MediaTypeContainer = new Guid("42AEF799-B288-4744-9B10-BE144B73CDC4");

		// A member object
		public static Guid Member = new Guid("39EB0F98-B348-42A1-8662-E7EB18487560");

		// A member group
		public static Guid MemberGroup = new Guid("366E63B9-880F-4E13-A61C-98069B029728");

		// A member type
		public static Guid MemberType = new Guid("9B5416FB-E72F-45A9-A07B-5A9A2709CE43");

		// A recycle bin container
		public static Guid RecycleBin = new Guid("01BB7FF2-24DC-4C0C-95A2-C24EF72BBAC8");

		// The entity representing the root of all entities
		public static Guid ROOT = new Guid("EA7D8624-4CFE-4578-A871-24AA946BF34D");

		// A stylesheet
		public static Guid Stylesheet = new Guid("9F68DA4F-A3A8-44C2-8226-DCBD125E4840");

		// A stylesheet property
		public static Guid StylesheetProperty = new Guid("5555DA4F-A123-42B2-4488-DCDFB25E4111");

		// A Template
		public static Guid Template = new Guid("6FBDE604-4178-42CE-A10B-8A2600A2F07D");

		// A Content Blueprint
		public static Guid Blueprint = new Guid("6EBEF410-03AA-48CF-A792-E1C1CB087ACA");

		/// <summary>
		/// Returns the provider id registered for the given node object type, or null when the type
		/// has no provider. Member, MemberGroup, MemberType, RecycleBin, ROOT and Blueprint are not
		/// in the map, so they always yield null.
		/// </summary>
		public static Guid? GetCourierProviderFromNodeObjectType(Guid nodeObjectType)
		{
			//lookup which provider matches this Type
			return ProviderLookUp().ContainsKey(nodeObjectType) ? ProviderLookUp()[nodeObjectType] : new Guid?();
		}

		/// <summary>
		/// Maps node object type ids to provider ids. Each key appears once; adding a duplicate key
		/// would make the collection initializer throw at call time.
		/// </summary>
		static Dictionary<Guid, Guid> ProviderLookUp()
		{
			return new Dictionary<Guid, Guid>
					   {
						   {Document, ItemProviderIds.documentItemProviderGuid},
						   {DataType, ItemProviderIds.dataTypeItemProviderGuid},
						   {DataTypeContainer, ItemProviderIds.dataTypeContainerItemProviderGuid},
						   {DocumentType, ItemProviderIds.documentTypeItemProviderGuid},
						   {DocumentTypeContainer, ItemProviderIds.documentTypeContainerItemProviderGuid},
						   {Media, ItemProviderIds.mediaItemProviderGuid},
						   {MediaType, ItemProviderIds.mediaTypeItemProviderGuid},
						   {MediaTypeContainer, ItemProviderIds.mediaTypeContainerItemProviderGuid},
						   {Stylesheet, ItemProviderIds.stylesheetItemProviderGuid},
						   {Template, ItemProviderIds.templateItemProviderGuid},
						   {StylesheetProperty, ItemProviderIds.stylesheetPropertyItemProviderGuid}
					   };
		}
	}
}
