/*
 * Forms migration step 6.0.0, order 2, for the site's macros. It renames the legacy form and
 * script macros, found by alias, and gives them fixed keys. It then creates a theme-aware form
 * macro with form, theme and exclude-scripts parameters. Each part first checks whether its macro
 * exists, so a site without legacy macros still gets the new one, and a repeated run does not
 * create a duplicate. Down is empty, so none of these changes are undone on rollback.
 */
using System;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Core.Services;

namespace Umbraco.Forms.Web.Migrations.TargetVersionSix
{
	[Umbraco.Core.Persistence.Migrations.Migration("6.0.0", 2, "UmbracoForms")]
    public class UpdateLegacyMacroAddNewThemeMacro : MigrationBase
    {
        /// <summary>
        /// Taken from the current application context in the constructor, so that context must
        /// already be available when the migration is instantiated.
        /// </summary>
        private readonly IMacroService _macroService;

	    public UpdateLegacyMacroAddNewThemeMacro(ISqlSyntaxProvider sqlSyntax, ILogger logger) : base(sqlSyntax, logger)
	    {
            _macroService = Umbraco.Core.ApplicationContext.Current.Services.MacroService;
	    }

	    public override void Up()
	    {
            // Legacy Form Macro
            var legacyMacro = _macroService.GetByAlias("FormsRenderForm");
            // A missing legacy alias is skipped without error.
            if (legacyMacro != null)
            {
                // update the guid to new format, rename it and save it
                legacyMacro.Key = new Guid("5B3E4765-26DF-4863-A9D7-E12A3D3E1787");
                legacyMacro.Name = "Insert Form (Legacy)";
                _macroService.Save(legacyMacro);
            }
            // Legacy Script Macro
            var legacyScriptMacro = _macroService.GetByAlias("FormsRenderScripts");
            if (legacyScriptMacro != null)
            {
                // update the guid to new format, rename it and save it
                legacyScriptMacro.Key = new Guid("8828F4AF-6736-4B04-BBAA-8B46BB3201ED");
                legacyScriptMacro.Name = "Render Forms Scripts (Legacy)";
                _macroService.Save(legacyScriptMacro);
            }
            // Create the new Macro with the Theme Picker
            var newMacro = _macroService.GetById(Guid.Parse("480075D7-3F9D-4190-9356-11978DDBB8CF"));
            if (newMacro == null)
            {
                // Create the new version of the Form Macro with a Theme Picker
                newMacro = new Umbraco.Core.Models.Macro()
                {
                    Key = new Guid("480075D7-3F9D-4190-9356-11978DDBB8CF"),
                    Name = "Insert Form with Theme",
                    Alias = "renderUmbracoForm",
                    ScriptPath = "~/Views/MacroPartials/InsertUmbracoFormWithTheme.cshtml",
                    UseInEditor = true
                };

                // Add new Form Picker Property
                newMacro.Properties.Add(new Umbraco.Core.Models.MacroProperty()
                {
                    Key = new Guid("6AEA3D9A-EEA6-47AF-8C58-FA37CC49F414"),
                    Name = "Choose a form",
                    Alias = "FormGuid",
                    SortOrder = 0,
                    EditorAlias = "UmbracoForms.FormPicker"
                });

                // Add new Theme Picker Property
                newMacro.Properties.Add(new Umbraco.Core.Models.MacroProperty()
                {
                    Key = new Guid("83C70339-98A0-4111-853C-2F0D4014A4FC"),
                    Name = "Theme",
                    Alias = "FormTheme",
                    SortOrder = 1,
                    EditorAlias = "UmbracoForms.ThemePicker"
                });

                // Add new Exclude Scripts Property
                newMacro.Properties.Add(new Umbraco.Core.Models.MacroProperty()
                {
                    Key = new Guid("2D5FDDA2-E19F-4103-B43E-269186FDA969"),
                    Name = "Exclude Scripts",
                    Alias = "ExcludeScripts",
                    SortOrder = 2,
                    EditorAlias = "Umbraco.TrueFalse"
                });

                // The three properties are attached before this single Save. Their SortOrder
                // values 0, 1 and 2 order them as form, theme, then exclude scripts.
                _macroService.Save(newMacro);
            }
	    }

	    public override void Down()
	    {
            
	    }
	}
}
