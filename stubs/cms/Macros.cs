// Stand-in for the CMS host's legacy macro API (umbraco.cms.businesslogic.macro) over the host tables cmsMacro and
// cmsMacroProperty. Not the host itself; only the members the parts call.
using System;
using System.Linq;
using Umbraco.Core;

namespace umbraco.cms.businesslogic.macro
{
    /// <summary>A macro row: alias, name, scripting file (macroPython), shown in the editor, rendered in it.</summary>
    public class Macro
    {
        public int Id { get; private set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string ScriptingFile { get; set; }
        public bool UseInEditor { get; set; }
        public bool RenderContent { get; set; }

        /// <summary>The macro with that alias; null when there is none.</summary>
        public static Macro GetByAlias(string alias)
        {
            var row = Db.Fetch<Row>("SELECT id AS Id, macroName AS Name, macroAlias AS Alias, macroPython AS ScriptingFile, " +
                "macroUseInEditor AS UseInEditor, macroDontRender AS DontRender FROM cmsMacro WHERE macroAlias = @0", alias).FirstOrDefault();
            return row == null ? null : new Macro { Id = row.Id, Name = row.Name, Alias = row.Alias, ScriptingFile = row.ScriptingFile,
                UseInEditor = row.UseInEditor, RenderContent = !row.DontRender };
        }

        /// <summary>A new macro row named name (its alias is the name until set).</summary>
        public static Macro MakeNew(string name)
        {
            Db.Execute("INSERT INTO cmsMacro (uniqueId, macroAlias, macroName) VALUES (@0, @1, @1)", Guid.NewGuid(), name);
            return new Macro { Id = Db.ExecuteScalar<int>("SELECT MAX(id) FROM cmsMacro"), Name = name, Alias = name, RenderContent = true };
        }

        public void Save()
        {
            Db.Execute("UPDATE cmsMacro SET macroName = @0, macroAlias = @1, macroPython = @2, macroUseInEditor = @3, macroDontRender = @4 WHERE id = @5",
                Name, Alias, ScriptingFile, UseInEditor, !RenderContent, Id);
        }

        public MacroProperty[] Properties
        {
            get
            {
                return Db.Fetch<MacroProperty.Row>("SELECT id AS Id, macroPropertyAlias AS Alias, macroPropertyName AS Name, editorAlias AS Type " +
                    "FROM cmsMacroProperty WHERE macro = @0 ORDER BY macroPropertySortOrder", Id)
                    .Select(r => new MacroProperty { Id = r.Id, Alias = r.Alias, Name = r.Name, Type = new MacroPropertyType(r.Type), Macro = this, Public = true })
                    .ToArray();
            }
        }

        internal static Umbraco.Core.Persistence.Database Db { get { return ApplicationContext.Current.DatabaseContext.Database; } }

        public class Row
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Alias { get; set; }
            public string ScriptingFile { get; set; }
            public bool UseInEditor { get; set; }
            public bool DontRender { get; set; }
        }
    }

    /// <summary>A parameter of a macro; Save adds it (or updates it once saved).</summary>
    public class MacroProperty
    {
        public int Id { get; internal set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public bool Public { get; set; }
        public MacroPropertyType Type { get; set; }
        public Macro Macro { get; set; }

        public void Save()
        {
            if (Id == 0)
            {
                Macro.Db.Execute("INSERT INTO cmsMacroProperty (uniquePropertyId, editorAlias, macro, macroPropertySortOrder, macroPropertyAlias, macroPropertyName) " +
                    "VALUES (@0, @1, @2, @3, @4, @5)", Guid.NewGuid(), Type == null ? null : Type.Alias, Macro.Id, Macro.Properties.Length, Alias, Name);
                Id = Macro.Db.ExecuteScalar<int>("SELECT MAX(id) FROM cmsMacroProperty");
            }
            else
                Macro.Db.Execute("UPDATE cmsMacroProperty SET editorAlias = @0, macroPropertyAlias = @1, macroPropertyName = @2 WHERE id = @3",
                    Type == null ? null : Type.Alias, Alias, Name, Id);
        }

        public class Row
        {
            public int Id { get; set; }
            public string Alias { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
        }
    }

    /// <summary>A macro parameter type by alias (the editor alias of the property row).</summary>
    public class MacroPropertyType
    {
        public MacroPropertyType(string alias) { Alias = alias; }
        public string Alias { get; private set; }
    }
}
