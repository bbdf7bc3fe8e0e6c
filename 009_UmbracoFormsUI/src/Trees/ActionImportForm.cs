/*
 * Defines the tree menu action that opens the form import page, exposed as a singleton through
 * Instance. Unlike the archive and export actions, its script passes no node id, so the import
 * page opens without a form GUID. On 4.5 or newer it opens a modal window through
 * ShowImportFormModal; older versions call openModal inline.
 */
using System;
using umbraco.interfaces;

namespace Umbraco.Forms.UI.Trees
{
    public class ActionImportForm : IAction
    {
        private static readonly ActionImportForm m_instance = new ActionImportForm();
        
        /// <summary>
        /// Marked Obsolete to steer callers to Instance; the static field above still builds the
        /// single instance through it.
        /// </summary>
        [Obsolete("Use the singleton instantiation instead of a constructor")]
        public ActionImportForm()
        { 

        }
                
        /// <summary>
        /// Gets the singleton instance.
        /// This is redundant with an empty constructor, so consider using this constructor
        /// as just an example.  Can be useful when the constructor needs initialization, etc.
        /// </summary>
        public static ActionImportForm Instance
        {
            get
            {
                return m_instance;
            }
        }

        public string Alias
        {
            get { return "importContourForm"; }
        }

        public bool CanBePermissionAssigned
        {
            get { return false; }
        }

        public string Icon
        {
            get
            {
                // Umbraco 7 or newer gets the inbox icon name, 4.5 or newer an image style string,
                // and older versions an image path.
                if (Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
                    return "inbox";
                else if (Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer)
                {
                    return string.Format(".sprDummy' style='background: transparent url(/umbraco/images/umbraco/{0}) center center no-repeat", "icon_importform.gif");
                }
                else
                    return "umbraco/icon_importform.gif";
            }
        }

        public string JsFunctionName
        {
            get
            {
                return (Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer) ?
                    "ShowImportFormModal()" :
                    "openModal('plugins/umbracoContour/importForm.aspx', 'Import Form', 460, 400);";
            }
        }

        public string JsSource
        {
            get
            {
                // Null on older versions, where JsFunctionName holds the full openModal call.
                return (Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer) ?
                    "function ShowImportFormModal(){  UmbClientMgr.openModalWindow('plugins/umbracoContour/importForm.aspx', 'Import Form', true, 400, 300); }" :
                    null;
            }
        }

        public char Letter
        {
            get { return '2'; }
        }

        public bool ShowInNotifier
        {
            get { return false; }
        }
    }
}
