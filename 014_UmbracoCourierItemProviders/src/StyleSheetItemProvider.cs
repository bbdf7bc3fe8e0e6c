/*
 * Packages stylesheets for transfer. The constructor sets the provider's identity and extraction
 * settings. HandleItemPack loads a stylesheet from database persistence and returns it only when
 * its file exists on disk.
 */
using System;
using System.IO;
using Umbraco.Courier.Core.Helpers;



using Umbraco.Courier.Core;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Logging;




namespace Umbraco.Courier.ItemProviders
{
  public class StyleSheetItemProvider : GenericItemProvider<Stylesheet>
  {

    #region Constructor

    public StyleSheetItemProvider()
        : base()
    {
            this.Name = "Stylesheets";
            this.Description = "Transfers stylesheets, takes the stylesheet Alias as a Unique ID";
            this.Id = ProviderIDCollection.stylesheetItemProviderGuid;
            this.ExtractionDirectory = "stylesheets";
            this.ResorceExtractionOrder = Core.Enums.ResourceExtractionOrder.First;

            this.Index = -90;
            this.ProviderIcon = "icon-brackets";
    }

    #endregion

    public override Stylesheet HandleItemPack(ItemIdentifier id)
    {
      Stylesheet stylesheet = this.DatabasePersistence.RetrieveItem<Stylesheet>(id);

      if (stylesheet == null)
      {
        // Stylesheet not found
        return null;
      }

        // The lowercased file name is mapped to a physical path. If no file exists there, null is
        // returned, the same as for a missing record.
        if (System.IO.File.Exists(Context.Current.MapPath(stylesheet.FileName.ToLower())))
        {
            // The same lowercased relative name is stored as the resource, so it matches the path
            // just checked.
            stylesheet.Resources.Add(stylesheet.FileName.ToLower());
            return stylesheet;
        }
      
      return null;
    }

  }
}
