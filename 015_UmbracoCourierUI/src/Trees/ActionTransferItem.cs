/*
 * Defines the "courier" context-menu action, a single shared instance that opens the item transfer
 * dialog for the selected tree node. On Umbraco 4.5 or newer, JsFunctionName names a client
 * function and JsSource supplies it. That function resolves the node's provider Guid and item id
 * through two web service calls in sequence, then opens the dialog. Older versions receive an
 * inline openModal call and no script source.
 */
using System;
using System.Web;
using Umbraco.Courier.ItemProviders;
using umbraco.interfaces;
using umbraco.businesslogic;
using umbraco.cms.businesslogic.web;
using umbraco.presentation.developer.packages;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.UI.Trees
{
    public class ActionTransferItem : IAction
    {
        /// <summary>
        /// The single shared instance is exposed through Instance. The public constructor remains
        /// available, but it is marked obsolete.
        /// </summary>
        private static readonly ActionTransferItem m_instance = new ActionTransferItem();

        static ActionTransferItem() { }

        [Obsolete("Use the singleton instantiation instead of a constructor")]
        public ActionTransferItem() { }

        public static ActionTransferItem Instance
        {
            get { return m_instance; }
        }

        public string Alias
        {
            get { return "courier"; }
        }

        public bool CanBePermissionAssigned
        {
            get
            {
                return false;
            }
        }

        public string Icon
        {
            get { return UIConfiguration.TransferItemContextMenuIcon; }
        }

        public string JsFunctionName
        {
            get
            {
                // This name must match the function that JsSource defines, since on newer versions
                // the menu calls only this name.
                if(CompatibilityHelper.IsVersion4dot5OrNewer)
                    return "ShowTransferItemModal()"; 
                else
                    return "openModal('plugins/courier/dialogs/transferRevision.aspx?revision=' + nodeID, 'Transfer Revision', 500, 600);";
                
            }
        }

        public string JsSource
        {
            get
            {
                if (!CompatibilityHelper.IsVersion4dot5OrNewer)
                    return null;
              
                // The source goes through string.Format, so JavaScript braces are doubled and {0}
                // becomes the general web service base URL. The second call runs only inside the
                // success of the first, because it needs the provider Guid before it opens the
                // modal. Both responses are read from msg.d, where ASP.NET wraps JSON results.
                return  string.Format(@"function ShowTransferItemModal(){{ 

                          var nodeId = UmbClientMgr.mainTree().getActionNode().nodeId;
                          var nodeType = UmbClientMgr.mainTree().getActionNode().nodeType;
                          var nodeName = UmbClientMgr.mainTree().getActionNode().nodeName;

                          //could also use some failure alerts, just in case

                          var providerguid = 'temp';
                          var itemid = 'temp';

                            jQuery.ajax({{
                              type: ""POST"",
                              url: ""{0}/GetProviderId"",
                              data: ""{{treeType: '"" + nodeType + ""'}}"",
                              contentType: ""application/json; charset=utf-8"",
                              dataType: ""json"",
                              success: function(msg) {{
                               
                                providerguid = msg.d;

                                    jQuery.ajax({{
                                      type: ""POST"",
                                      url: ""{0}/GetItemId"",
                                      data: ""{{treeType: '"" + nodeType + ""', nodeId: '"" + nodeId + ""'}}"",
                                      contentType: ""application/json; charset=utf-8"",
                                      dataType: ""json"",
                                      success: function(msg) {{

                                        
                                        itemid = msg.d;

                                        UmbClientMgr.openModalWindow('plugins/courier/dialogs/transferItem.aspx?providerguid=' +  providerguid + '&itemid=' + itemid + '&itemname=' + nodeName, 'Transfer Item',  true,  600, 500);


                                      }}
                                    }});
                              }}
                            }});
                         
                    }}", UIConfiguration.GeneralWebservice);               
            }
        }

        /// <summary>
        /// The single character that identifies this action.
        /// </summary>
        public char Letter
        {
            get { return 'o'; }
        }

        public bool ShowInNotifier
        {
            get { return false; }
        }
    }
}
