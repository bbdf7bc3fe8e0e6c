/*
 * Defines the tree menu action that exports a form, exposed as a singleton through Instance.
 * Umbraco 7 or newer gets the outbox icon name, 4.5 or newer an image style string, and older
 * versions an image path. On 4.5 or newer the script opens the export page in a 320 by 205 window
 * for the node picked in the tree; older versions call openDialog inline.
 */
using System;
using umbraco.interfaces;

namespace Umbraco.Forms.UI.Trees
{
	public class ActionExportForm : IAction
	{
		private static readonly ActionExportForm m_instance = new ActionExportForm();

		[Obsolete("Use the singleton instantiation instead of a constructor")]
		public ActionExportForm()
		{}

		public string Alias
		{
			get { return "exportContourForm"; }
		}

		public bool CanBePermissionAssigned
		{
			get { return false; }
		}

		public string Icon
		{
            get
            {
                if (Umbraco.Forms.Core.CompatibilityHelper.IsVersion7OrNewer)
                    return "outbox";
                else if (Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer)
                {
                    return string.Format(".sprDummy' style='background: transparent url(/umbraco/images/umbraco/{0}) center center no-repeat", "icon_exportform.gif");
                }
                else
                    return "umbraco/icon_exportform.gif";
            }
		}

		public string JsFunctionName
		{
            get { 
                // On 4.5 or newer the name refers to ShowExportFormDialog, defined by JsSource. On
                // older versions this string is the complete call and JsSource is null.
                return (Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer) ? 
                    "ShowExportFormDialog()" : 
                    "openDialog('Export','plugins/umbracoContour/exportForm.aspx?guid=' + nodeID, 320, 205);"; 
            }
		}

		public string JsSource
		{
            get { 
                return (Umbraco.Forms.Core.CompatibilityHelper.IsVersion4dot5OrNewer) ? 
                    @"function ShowExportFormDialog(){ 
                           var nodeId = UmbClientMgr.mainTree().getActionNode().nodeId;
                           UmbClientMgr.mainWindow().open('plugins/umbracoContour/exportForm.aspx?guid=' + nodeId, 'dialogpage', 'width=' + 320 + 'px,height=' + 205 + 'px');
                    }" : 
                    null; 
            }
		}

		public char Letter
		{
			// Returns '1' here; the other form actions use '2', '3', and '0' or '%', so the four
			// letters differ.
			get { return '1'; }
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
		public static ActionExportForm Instance
		{
			get { return m_instance; }
		}
	}
}
