/*
 * Defines the tree menu action that restores an archived form, exposed as a singleton through
 * Instance. It reuses the archive page with unarchive=1 in the query string and shows the same
 * archive icon as ActionArchiveForm. Icon, script and letter are each chosen by Umbraco version.
 */
using System;
using umbraco.interfaces;

namespace Umbraco.Forms.UI.Trees
{
	public class ActionUnarchiveForm : IAction
	{
		private static readonly ActionUnarchiveForm m_instance = new ActionUnarchiveForm();

		[Obsolete("Use the singleton instantiation instead of a constructor")]
		public ActionUnarchiveForm()
		{}

		public string Alias
		{
			get { return "unarchiveContourForm"; }
		}

		public bool CanBePermissionAssigned
		{
			get { return false; }
		}

		public string Icon
		{
            get
            {
                // Same icon values as ActionArchiveForm, so the archive and unarchive entries show
                // the same image.
                if (Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
                    return "box";
                else if (Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer)
                {
                    return string.Format(".sprDummy' style='background: transparent url(/umbraco/images/umbraco/{0}) center center no-repeat", "icon_archive.png");
                }
                else
                    return "umbraco/icon_archive.png";
            }
		}

		public string JsFunctionName
		{
            get
            {
                // The unarchive=1 parameter is what separates this request from the archive
                // action; both open archiveForm.aspx with the node's GUID.
                return (Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer) ?
                    "ShowUnarchiveFormModal()" :
                    "openModal('plugins/umbracoContour/archiveForm.aspx?unarchive=1&guid=' + nodeID, 'Archive Form', 200, 400);";
            }
		}

		public string JsSource
		{
            get
            {
                return (Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer) ?
                    @"function ShowUnarchiveFormModal(){ 
                           var nodeId = UmbClientMgr.mainTree().getActionNode().nodeId;
                          UmbClientMgr.openModalWindow('plugins/umbracoContour/archiveForm.aspx?unarchive=1&guid=' + nodeId, 'Unarchive Form',  true,  400, 200);
                    }" :
                    null;
            }
		}

		public char Letter
		{
            // The letter depends on version: '0' on 4.5 or newer and '%' on older versions, while
            // the other form actions use '1' to '3'.
            get { return Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer ? '0' : '%'; }
		}

		public bool ShowInNotifier
		{
			get { return false; }
		}


		/// <summary>
		/// Gets the singleton instance.
		/// This is redundant with an empty constructor, so consider using this constructor
		/// as just an example.  Can be useful when the constructor needs initialization, etc.
		/// </summary>
		public static ActionUnarchiveForm Instance
		{
			get { return m_instance; }
		}
	}
}
