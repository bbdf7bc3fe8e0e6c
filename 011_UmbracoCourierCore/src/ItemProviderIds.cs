/*
 * Holds the fixed GUIDs that identify each Courier item provider, plus a few special providers, as
 * public static fields. Other code reads these values to pick or match a provider by id, so
 * changing a value changes which provider that id refers to.
 */
using System;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Only static members are declared, so the class is used as a lookup table and is never
    /// instantiated for its own state.
    /// </summary>
    public class ItemProviderIds
    {
        // Special provider IDs
        public static Guid VersionItemProviderGuid = new Guid("177E3CF9-2D0B-42B8-9D7D-A9CCB2439A4D");
        public static Guid DataIntegrityProviderGuid = new Guid("D929B517-F6E5-4A7C-94D3-97DA3A560602");

        /// <summary>
        /// The data type, data type container and data type prevalue ids differ only in their first
        /// eight hex digits, so compare whole Guid values rather than prefixes.
        /// </summary>
        public static Guid dataTypeItemProviderGuid = new Guid("e0472592-e73b-11df-9492-0800200c9a66");
        public static Guid dataTypeContainerItemProviderGuid = new Guid("c0472592-e73b-11df-9492-0800200c9a66");
        public static Guid dataTypePrevalueItemProviderGuid = new Guid("e0472593-e73b-11df-9492-0800200c9a66");

        public static Guid BlueprintItemProviderGuid = new Guid("CEBEF966-7C3A-41F5-93AB-BFB8794A2E3E");

        /// <summary>
        /// Document and document type ids share every segment except the first, for example
        /// d8e6ad83 against d8e6ad84.
        /// </summary>
        public static Guid documentItemProviderGuid = new Guid("d8e6ad83-e73a-11df-9492-0800200c9a66");

        public static Guid documentTypeItemProviderGuid = new Guid("d8e6ad84-e73a-11df-9492-0800200c9a66");
        public static Guid documentTypeContainerItemProviderGuid = new Guid("c8e6ad84-e73a-11df-9492-0800200c9a66");

        public static Guid domainItemProviderGuid = new Guid("e0472595-e73b-11df-9492-0800200c9a66");

        public static Guid FileItemProviderGuid = new Guid("2ab3b250-e28d-11df-85ca-0800200c9a66");

        public static Guid folderItemProviderGuid = new Guid("d8e6ad80-e73a-11df-9492-0800200c9a66");

        public static Guid dictionaryItemProviderGuid = new Guid("d8e6ad86-e73a-11df-9492-0800200c9a66");

        public static Guid languageItemProviderGuid = new Guid("d8e6ad81-e73a-11df-9492-0800200c9a66");

        public static Guid macroGuiRenderingItemProviderGuid = new Guid("d8e6ad89-e73a-11df-9492-0800200c9a66");

        public static Guid macroItemProviderGuid = new Guid("2ab40e30-e292-11df-85ca-0800200c9a66");

        public static Guid mediaItemProviderGuid = new Guid("d8e6ad87-e73a-11df-9492-0800200c9a66");

        public static Guid mediaTypeItemProviderGuid = new Guid("d8e6ad88-e73a-11df-9492-0800200c9a66");
        public static Guid mediaTypeContainerItemProviderGuid = new Guid("c8e6ad88-e73a-11df-9492-0800200c9a66");

        public static Guid memberGroupItemProviderGuid = new Guid("4715aa16-fa35-426f-bb67-674043557875");
        public static Guid memberTypeItemProviderGuid = new Guid("9bbce930-5deb-4775-bbc6-4e4e94dfa0db");

        /// <summary>
        /// Property data has one id for documents and a separate one for media on the next line.
        /// </summary>
        public static Guid propertyDataItemProviderGuid = new Guid("e0472594-e73b-11df-9492-0800200c9a66");
        public static Guid mediapropertyDataItemProviderGuid = new Guid("e047259a-e73b-11df-9492-0800200c9a66");

        public static Guid relationTypeItemProviderGuid = new Guid("d8e6ad90-e73a-11df-9492-0800200c9a66");
        public static Guid RelationItemProviderGuid = new Guid("e0472597-e73b-11df-9492-0800200c9a66");

        public static Guid stylesheetItemProviderGuid = new Guid("e0472596-e73b-11df-9492-0800200c9a66");
        public static Guid stylesheetPropertyItemProviderGuid = new Guid("32534278-5AA3-4975-91ED-ED748420177D");

        public static Guid tagItemProviderGuid = new Guid("e0472590-e73b-11df-9492-0800200c9a66");
        public static Guid tagRelationsProviderGuid = new Guid("e0472599-e73b-11df-9492-0800200c9a66");

        public static Guid templateItemProviderGuid = new Guid("25867200-e67e-11df-9492-0800200c9a66");

        /// <summary>
        /// This id belongs to a persistence provider rather than an item provider, yet it comes
        /// from the same lookup table.
        /// </summary>
        public static Guid UmbracoV4CrudPersistenceProviderGuid = new Guid("e0472598-e73b-11df-9492-0800200c9a66");

        public static Guid accessItemProviderGuid = new Guid("4362c4fb-8e23-4cdb-a611-786f48ea5ae7");

        public static Guid redirectUrlItemProviderGuid = new Guid("11a9eb50-d9e9-4060-9eea-7ffc8b5fa0a2");

    }
}
