/*
 * Maps Courier Macro and MacroPropertyType items onto CmsMacro and CmsMacroPropertyType entities
 * and queries them through an NHibernate session. Create builds an empty CmsMacro and fills it
 * through Update, and Update uses GetMacroPropertyType to attach a property type to each macro
 * property by alias. None of these methods saves anything, so persisting the returned entities
 * happens outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Criterion;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
    public class MacroHelper
    {
        public static CmsMacro Create(Macro macro, ISession session)
        {
            CmsMacro m = new CmsMacro();
            m = Update(m, macro, session);
            return m;
        }

        /// <summary>
        /// Copies the four descriptive fields into a new entity; no session is involved and nothing
        /// is looked up or saved.
        /// </summary>
        public static CmsMacroPropertyType CreateMacroPropertyType(MacroPropertyType macroPropertyType)
        {
            var type = new CmsMacroPropertyType()
            {
                MacroPropertyTypeAlias = macroPropertyType.Alias,
                MacroPropertyTypeBaseType = macroPropertyType.BaseType,
                MacroPropertyTypeRenderAssembly = macroPropertyType.Assembly,
                MacroPropertyTypeRenderType = macroPropertyType.Type
            };
            return type;
        }

        public static CmsMacro Get(string alias, ISession session)
        {
			// Returns the first macro with this alias, or null.
			CmsMacro macro = session.CreateCriteria<CmsMacro>().Add(Restrictions.Eq("MacroAlias", alias)).List<CmsMacro>().FirstOrDefault();
            return macro;
        }

        public static List<CmsMacro> GetAllMacros(ISession session)
        {
			// Macros come back sorted by name.
			List<CmsMacro> macros = session.Query<CmsMacro>().OrderBy(x => x.MacroName).ToList();
            return macros;
        }

        public static CmsMacroPropertyType GetMacroPropertyType(string alias, ISession session)
        {
            // UniqueResult returns null when no property type has the alias, and throws when more
            // than one does.
            CmsMacroPropertyType type = session.CreateCriteria<CmsMacroPropertyType>().Add(Restrictions.Eq("MacroPropertyTypeAlias", alias)).UniqueResult<CmsMacroPropertyType>();
            return type;
        }

        public static CmsMacro Update(CmsMacro m, Macro macro, ISession session)
        {
            m.MacroAlias = macro.Alias;
            m.MacroCacheByPage = macro.CacheByPage;
            m.MacroCachePersonalized = macro.CachePersonalized;
            // The stored flag is the inverse of RenderContent, so a macro that renders content is
            // stored with MacroDontRender false.
            m.MacroDontRender = !macro.RenderContent;
            m.MacroName = macro.Name;
            m.MacroPython = macro.DLRScript;
            m.MacroRefreshRate = macro.RefreshRate;
            m.MacroScriptAssembly = macro.Assembly;
            // A non-empty Type wins; otherwise the user control value is stored in the same
            // column.
            if (!string.IsNullOrEmpty(macro.Type))
            {
                m.MacroScriptType = macro.Type;
            }
            else
            {
                m.MacroScriptType = macro.UserControl;
            }
            m.MacroUseInEditor = macro.UseInEditor;
            m.MacroXslt = macro.Xslt;

            // The property collection is emptied and rebuilt from the incoming macro, so
            // properties missing from the item are dropped, not merged.
            m.CmsMacroProperties.Clear();
            foreach (MacroProperty property in macro.Properties)
            {
                CmsMacroProperty p = new CmsMacroProperty();
                p.MacroPropertyHidden = property.Display;
                p.MacroPropertyName = property.Name;
                p.MacroPropertyAlias = property.Alias;
                p.CmsMacro = m;
                // An alias with no matching property type leaves this reference null.
                p.CmsMacroPropertyType = GetMacroPropertyType(property.PropertyTypeAlias, session);
                m.CmsMacroProperties.Add(p);
            }

            return m;
        }
    }
}
