/*
 * Tells the Umbraco version apart by probing for an editor-controls type by its assembly-qualified
 * name. The host counts as V4 if that type loads and as V5 otherwise.
 */
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Data
{
    public class UmbracoVersionHelper
    {
        public static UmbracoVersion UmbracoVersion
        {
            get
            {
                // Type.GetType returns null here rather than throwing when the type or its
                // assembly cannot be found. The probe runs again on every read.
                var v4 = System.Type.GetType("umbraco.editorControls.userControlGrapper.IUsercontrolDataEditor, umbraco.editorControls");

                if (v4 == null)
                {
                    return Core.Enums.UmbracoVersion.V5;
                }
                else
                {
                    return Core.Enums.UmbracoVersion.V4;
                }
            }
        }
    }
}
