/*
 * Maps macros between Courier's Macro item and the NHibernate macro entities, using the session
 * from GetCurrentSession in each method. AvailableItems lists every macro, PersistItem creates or
 * updates the matching entity and writes its identity back onto the item, and RetrieveItem
 * rebuilds a Macro with its properties from the entity. All three build the identifier string the
 * same way: the macro's unique id when UmbracoCompatibilityHelper.MacrosHaveUniqueIds is set,
 * otherwise its alias. Because of this, an id handed out by AvailableItems or PersistItem can be
 * fed back into RetrieveItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate;
using NHibernate;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(Macro), typeof(NHibernateProvider))]
    public class MacroItem : NHibernateItemCrud<Macro>
    {
        // Deleting is not offered for this item type (as for the other persisters); nothing in the program calls it.
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The itemId argument is never read, so every call returns the same flat list of all
        /// macros, each marked as having no children.
        /// </summary>
        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();
            var items = MacroHelper.GetAllMacros(session).Select(macro => new SystemItem()
            {
                ItemId = ExecutionContext.CreateId(UmbracoCompatibilityHelper.MacrosHaveUniqueIds ? macro.UniqueId.Value.ToString() : macro.MacroAlias, ItemProviderIds.macroItemProviderGuid),
                Name = macro.MacroName,
                Description = macro.MacroName + " Macro",
                Icon = "developerMacro.gif",
                HasChildren = false
            }).ToList();
            return items;
        }

        public override Macro PersistItem(Macro item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // An item that arrives without an identifier gets a new string id before the lookup.
            if (item.ItemId == null)
            {
                item.ItemId = ExecutionContext.CreateNewStringId(ItemProviderIds.macroItemProviderGuid);
            }

            var session = GetCurrentSession();

            // An empty Id skips the lookup entirely, so the item is always created as a new
            // entity.
            var macroEntity = (string.IsNullOrEmpty(item.ItemId.Id)) ? null : MacroHelper.Get(item.ItemId, session);

            if (macroEntity == null)
            {
                macroEntity = MacroHelper.Create(item, session);
                session.Save(macroEntity);
                // A null unique id on the entity becomes Guid.Empty on the item.
                item.UniqueId = macroEntity.UniqueId ?? Guid.Empty;
                // Id is rewritten from the stored entity, so the caller ends up holding the id
                // that a later RetrieveItem will look up.
                item.ItemId.Id = UmbracoCompatibilityHelper.MacrosHaveUniqueIds ? macroEntity.UniqueId.Value.ToString() : macroEntity.MacroAlias;
            }
            else
            {
                MacroHelper.Update(macroEntity, item, session);
                session.Update(macroEntity);
                item.UniqueId = macroEntity.UniqueId ?? Guid.Empty;
                item.ItemId.Id = UmbracoCompatibilityHelper.MacrosHaveUniqueIds ? macroEntity.UniqueId.Value.ToString() : macroEntity.MacroAlias;
            }

            return item;
        }

        public override Macro RetrieveItem(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();

            // A null identifier or a blank Id returns null instead of querying.
            if(itemId == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(itemId.Id))
            {
                return null;
            }

            var macroEntity = MacroHelper.Get(itemId, session);

            if (macroEntity == null)
            {
                return null;
            }

            // When macros lack unique ids, the Guid comes from MacroHelper.GetPredictableGuid on
            // the entity rather than from a stored column.
            var retMacro = new Macro()
            {
                ItemId = itemId,
                Alias = macroEntity.MacroAlias,
                Name = macroEntity.MacroName,
                Xslt = macroEntity.MacroXslt,
                UserControl = macroEntity.MacroScriptType,
                DLRScript = "",
                UniqueId = UmbracoCompatibilityHelper.MacrosHaveUniqueIds ? macroEntity.UniqueId.Value : MacroHelper.GetPredictableGuid(macroEntity)
            };

            // DLRScript stays the empty string set above unless MacroPython has text.
            if (!String.IsNullOrEmpty(macroEntity.MacroPython))
            {
                retMacro.DLRScript = macroEntity.MacroPython;
            }
            // Assembly and Type are filled only when an assembly is named; UserControl above is
            // set from MacroScriptType either way.
            if (!String.IsNullOrEmpty(macroEntity.MacroScriptAssembly))
            {
                retMacro.Assembly = macroEntity.MacroScriptAssembly;
                retMacro.Type = macroEntity.MacroScriptType;
            }

            retMacro.RefreshRate = macroEntity.MacroRefreshRate;

            retMacro.CacheByPage = macroEntity.MacroCacheByPage;
            retMacro.CachePersonalized = macroEntity.MacroCachePersonalized;
            // The entity stores a "don't render" flag, so it is inverted here.
            retMacro.RenderContent = !macroEntity.MacroDontRender;
            retMacro.UseInEditor = macroEntity.MacroUseInEditor;

            // Properties are added in the order of the entity's collection; their Guids use the
            // same unique-id-or-computed choice as the macro, computed from the macro alias and
            // the property.
            foreach (var macroprop in macroEntity.CmsMacroProperties)
            {
                var macroProp = new MacroProperty()
                {
                    Alias = macroprop.MacroPropertyAlias,
                    Name = macroprop.MacroPropertyName,
                    SortOrder = macroprop.MacroPropertySortOrder,
                    EditorAlias = macroprop.EditorAlias,
                    UniqueId = UmbracoCompatibilityHelper.MacrosHaveUniqueIds ? macroprop.UniqueId.Value : MacroHelper.GetPredictableGuid(macroEntity.MacroAlias, macroprop)
                };

                retMacro.Properties.Add(macroProp);
            }

            return retMacro;
        }
    }
}
