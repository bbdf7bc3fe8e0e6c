/*
 * Holds fixed Guid identifiers as public static fields, which providers such as
 * StyleSheetItemProvider read to set their Id. The values are built once, when the class is first
 * used, and shared across the process. Nothing here checks that the values are distinct.
 */
using System;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// Passing false makes each use a compiler warning rather than an error, so code that still
    /// refers to these fields keeps building.
    /// </summary>
    [Obsolete("Obsolete, use Umbraco.Courier.Core.ItemProviderIds instead", false)]
    public class ProviderIDCollection
    {
        /// <summary>
        /// These fields are static and not readonly, so an assignment anywhere replaces the value
        /// for every later reader, including providers that copy it into their Id during
        /// construction.
        /// </summary>
        public static Guid dataTypeItemProviderGuid = new Guid("e0472592-e73b-11df-9492-0800200c9a66");
        public static Guid dataTypePrevalueItemProviderGuid = new Guid("e0472593-e73b-11df-9492-0800200c9a66");
        public static Guid dictionaryItemProviderGuid = new Guid("d8e6ad86-e73a-11df-9492-0800200c9a66");
        public static Guid documentItemProviderGuid = new Guid("d8e6ad83-e73a-11df-9492-0800200c9a66");
        public static Guid documentTypeItemProviderGuid = new Guid("d8e6ad84-e73a-11df-9492-0800200c9a66");
        public static Guid domainItemProviderGuid = new Guid("e0472595-e73b-11df-9492-0800200c9a66");
        public static Guid FileItemProviderGuid = new Guid("2ab3b250-e28d-11df-85ca-0800200c9a66");
        public static Guid folderItemProviderGuid = new Guid("d8e6ad80-e73a-11df-9492-0800200c9a66");
        public static Guid languageItemProviderGuid = new Guid("d8e6ad81-e73a-11df-9492-0800200c9a66");
        public static Guid macroGuiRenderingItemProviderGuid = new Guid("d8e6ad89-e73a-11df-9492-0800200c9a66");
        public static Guid macroItemProviderGuid = new Guid("2ab40e30-e292-11df-85ca-0800200c9a66");
        public static Guid mediaItemProviderGuid = new Guid("d8e6ad87-e73a-11df-9492-0800200c9a66");
        public static Guid mediaTypeItemProviderGuid = new Guid("d8e6ad88-e73a-11df-9492-0800200c9a66");
        public static Guid memberGroupItemProviderGuid = new Guid("4715aa16-fa35-426f-bb67-674043557875");
        public static Guid memberTypeItemProviderGuid = new Guid("9bbce930-5deb-4775-bbc6-4e4e94dfa0db");
        public static Guid propertyDataItemProviderGuid = new Guid("e0472594-e73b-11df-9492-0800200c9a66");
        public static Guid mediapropertyDataItemProviderGuid = new Guid("e047259a-e73b-11df-9492-0800200c9a66");
        public static Guid relationTypeItemProviderGuid = new Guid("d8e6ad90-e73a-11df-9492-0800200c9a66");
        public static Guid RelationItemProviderGuid = new Guid("e0472597-e73b-11df-9492-0800200c9a66");
        /// <summary>
        /// StyleSheetItemProvider copies this value into its Id in its constructor, so changing it
        /// changes how that provider is identified.
        /// </summary>
        public static Guid stylesheetItemProviderGuid = new Guid("e0472596-e73b-11df-9492-0800200c9a66");
        /// <summary>
        /// Guid parsing ignores the case of hex letters, so these uppercase digits parse the same
        /// way as the lowercase ones used elsewhere.
        /// </summary>
        public static Guid stylesheetPropertyItemProviderGuid = new Guid("32534278-5AA3-4975-91ED-ED748420177D");
        public static Guid tagItemProviderGuid = new Guid("e0472590-e73b-11df-9492-0800200c9a66");
        public static Guid tagRelationsProviderGuid = new Guid("e0472599-e73b-11df-9492-0800200c9a66");
        public static Guid templateItemProviderGuid = new Guid("25867200-e67e-11df-9492-0800200c9a66");
        public static Guid UmbracoV4CrudPersistenceProviderGuid = new Guid("e0472598-e73b-11df-9492-0800200c9a66");
        public static Guid accessItemProviderGuid = new Guid("4362c4fb-8e23-4cdb-a611-786f48ea5ae7");
        public static Guid UmbracoV4NHibernatePersistenceProviderGuid = new Guid("e0474ca8-e73b-11df-9492-0800200c9a66");
	}
}
