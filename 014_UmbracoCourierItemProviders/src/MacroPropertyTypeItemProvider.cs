/*
 * Moves macro property types through a provider's extract and pack steps. Extraction casts the
 * incoming item to the macro property type class, stores it through database persistence and
 * returns the persisted result. Packing reads the record back by identifier. When the record's
 * assembly is not a core assembly, packing also attaches a file dependency on the matching DLL
 * under the bin folder, so that file travels with it. Deserialization turns raw bytes back into
 * the same class, and the provider offers no system items.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.DataResolver;
using Umbraco.Courier.Core.Serialization;
using umbraco.cms.businesslogic.macro;
using System.Xml.Serialization;
using Umbraco.Courier.ItemProviders.ItemProviders.Persistence;

namespace Umbraco.Courier.ItemProviders
{
    [Serializable, XmlRoot("MacroPropertyType", Namespace = "urn:Umbraco.Courier.ItemProviders.MacroPropertytypeItemProvider")]
    public class MacroPropertyType : Item
    {

        public string Alias { get; set; }

        public string Assembly { get; set; }

        public string BaseType { get; set; }

        public int Id { get; set; }

        public string Type { get; set; }

    }

    public class MacroPropertyTypeItemProvider : ItemProvider
    {
        
        public MacroPropertyTypeItemProvider()
        {
            Name = "Macro property types";
            Description = "Handles macro properties and their editor items, uses the macro property type alias as ID";
            // Instance() looks the provider up by this same Guid, so the two values must stay
            // equal.
            Id = ProviderIDCollection.macroPropertyTypeItemProviderGuid;
            ExtractionDirectory = "macropropertytypes";
            Index = 6;
            ProviderIcon = umbraco.IO.SystemDirectories.Umbraco + "/images/umbraco/developerMacro.gif";
        }

        public static ItemProvider Instance()
        {
            return ItemProviderCollection.Instance.GetProvider(ProviderIDCollection.macroPropertyTypeItemProviderGuid);
        }

        public override List<SystemItem> AvailableSystemItems()
        {
            return new List<SystemItem>();
        }

        public override Item HandleDeserialize(ItemIdentifier id, byte[] item)
        {
            return Serializer.Deserialize<MacroPropertyType>(item);
        }

        public override Item HandleExtract(Item item)
        {
            int itemId = item.ItemId.Id;

            // This direct cast throws InvalidCastException when a different Item subtype arrives.
            MacroPropertyType macroPropertyType = (MacroPropertyType)item;
            // Store in the database for meta access
            macroPropertyType = DatabasePersistence.PersistItem<MacroPropertyType>(macroPropertyType);

            return macroPropertyType;
        }

        public override Item HandlePack(ItemIdentifier id)
        {

            MacroPropertyType macroPropertyType = DatabasePersistence.RetrieveItem<MacroPropertyType>(id);

            if (macroPropertyType == null)
            {
                // A missing record yields null rather than an exception, so the caller must handle
                // the absent item.
                return null;
            }

            // if the assembly is not a core assembly, post it as a dependency so that it will be included
            if (!IO.IsCoreAssembly(macroPropertyType.Assembly))
            {

                Dependency dependency = new Dependency();
                // Assembly is stored without an extension. For example, an Assembly value of
                // MyEditors gives the path ~/bin/MyEditors.dll, which the file item provider then
                // resolves.
                dependency.ItemId = new ItemIdentifier("~/bin/" + macroPropertyType.Assembly + ".dll", ProviderIDCollection.FileItemProviderGuid);
                macroPropertyType.Dependencies.Add(dependency);
            }

            return macroPropertyType;

        }

    }
}
