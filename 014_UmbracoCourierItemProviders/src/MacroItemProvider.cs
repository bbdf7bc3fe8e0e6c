/*
 * Transfers macros, looked up by alias, together with the files they rely on. Packing loads the
 * macro from the database and adds resources for its assembly, an .ascx user control with any
 * code-behind files and compiled assembly, an XSLT file and a DLR or partial-view script.
 * Extraction saves the macro and queues a macro cache flush for that item.
 */
using System;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.ItemProviders
{
	public class MacroItemProvider : GenericItemProvider<Macro>
	{
		#region Constructors

		public MacroItemProvider()
		{
			Name = "Macros";
			Description = "Extracts macros, accepts a macro alias as a valid identifier";
			Id = ProviderIDCollection.macroItemProviderGuid;
			ExtractionDirectory = "macros";
            Index = -90;
			ProviderIcon = "icon-settings-alt";
		}

		#endregion

		#region Methods

		public override Macro HandleItemExtract(Macro item)
		{
			var newItem = item;

			newItem = DatabasePersistence.PersistItem(newItem);
            ExecutionContext.QueueEvent("FlushMacroCache", item.ItemId, null, EventManagerSystemQueues.ExtractionComplete);
			return newItem;
		}

		public override Macro HandleItemPack(ItemIdentifier id)
		{
			// An unknown identifier gives null, which ends packing with no item.
			Macro item = DatabasePersistence.RetrieveItem<Macro>(id);

            if (item == null)
            {
                return null;
            }
            
            if (!string.IsNullOrEmpty(item.Assembly))
            {
                // The assembly is added as "~/bin/<name>.dll" without checking that the file
                // exists.
                item.Resources.Add("~/bin/" + item.Assembly + ".dll");
            }
            
            if (!string.IsNullOrEmpty(item.UserControl))
            {
                if (item.UserControl.ToLower().EndsWith(".ascx"))
                {
                    // Leading "~" and "/" are stripped before re-rooting, so
                    // "~/usercontrols/Foo.ascx" and "/usercontrols/Foo.ascx" both become
                    // "~/usercontrols/Foo.ascx".
                    string virtualPath = "~/" + item.UserControl.TrimStart('~', '/');
                    string file = Context.Current.MapPath(virtualPath);

                    item.Resources.Add(virtualPath);
                    
                    // Code-behind files are added only when they sit next to the .ascx on disk.
                    if (System.IO.File.Exists(file + ".cs")) // c#
                        item.Resources.Add(virtualPath + ".cs");
                    if (System.IO.File.Exists(file + ".designer.cs")) // c#
                        item.Resources.Add(virtualPath + ".designer.cs");

                    
                    // This is a hack, to retrieve a control without including Umbraco namespaces, to get the type assembly name
                    System.Web.UI.Page pageHolder = new System.Web.UI.Page();
                    // Loading the control through a throwaway Page yields its runtime type, whose
                    // assembly name points at the DLL to ship.
                    System.Web.UI.Control userControl = pageHolder.LoadControl(virtualPath);
                    if (userControl != null)
                    {
                        var assemblyName = userControl.GetType().Assembly.GetName().Name;
                        var assemblyPath = "~/bin/" + assemblyName + ".dll";

                        // The control's assembly is shipped only when a DLL of that name is
                        // present in bin.
                        if (System.IO.File.Exists(Context.Current.MapPath(assemblyPath)))
                        {
                            item.Resources.Add(assemblyPath);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(item.Xslt))
            {
                item.Resources.Add("~/xslt/" + item.Xslt.TrimStart('~', '/'));
            }

            if (!string.IsNullOrEmpty(item.DLRScript))
            {
                // Paths containing "MacroPartials" are kept as stored; other scripts are re-rooted
                // under the DLR folder.
                if (item.DLRScript.Contains("MacroPartials"))
                {
                    item.Resources.Add(item.DLRScript);
                }
                else
                {
                    item.Resources.Add(DlrFolder() + item.DLRScript.TrimStart('~', '/'));
                }
            }

            return item;
		}

        private string DlrFolder()
        {
            // Falls back to "~/python/" unless a "~/MacroScripts" directory exists on disk.
            string dlrFolder = "~/python/"; //umbraco 4.1.x and lower

            if (System.IO.Directory.Exists(Context.Current.MapPath("~/MacroScripts")))
            {
                //umbraco 4.2 and up
                dlrFolder = "~/MacroScripts/";
            }
            return dlrFolder;
        }

		#endregion
        
    }
}
