/*
 * Defines the "transferCourierRevision" context-menu action, a single shared instance that opens
 * the revision transfer dialog for the selected tree node. On Umbraco 4.5 or newer it emits a
 * client function that unpacks the node id into revision, repository and folder. Older versions
 * get a direct openModal call that passes the raw nodeID.
 */
using System;
using System.Web;
using umbraco.interfaces;
using Umbraco.Courier.UI;

namespace Umbraco.Courier.UI.Trees
{
    public class ActionTransferRevision : IAction
    {
        private static readonly ActionTransferRevision m_instance = new ActionTransferRevision();

        static ActionTransferRevision() { }

        [Obsolete("Use the singleton instantiation instead of a constructor")]
        public ActionTransferRevision() { }

        public static ActionTransferRevision Instance
        {
            get { return m_instance; }
        }

        public string Alias
        {
            get { return "transferCourierRevision"; }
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
            get { return UIConfiguration.TransferRevisionContextMenuIcon; }
        }

        public string JsFunctionName
        {
            get {

                // The two branches here are written in the reverse order of ActionTransferItem,
                // with the pre-4.5 case first.
                if (!CompatibilityHelper.IsVersion4dot5OrNewer)
                    return "openModal('plugins/courier/dialogs/transferRevision.aspx?revision=' + nodeID, 'Transfer Revision', 600, 500);";
                else
                    return "ShowTransferRevisionModal()";
            
            }
        }

        public string JsSource
        {
            get {
                if (!CompatibilityHelper.IsVersion4dot5OrNewer)
                    return null;

                // This is a verbatim string that does not go through string.Format, so single
                // braces are correct. Example: a node id of "ENC_r1|repoA|f2" yields revision r1,
                // repo repoA, folder f2 and enc=1. An id of "r1" yields empty repo and folder
                // values and an empty enc.
                return @"function ShowTransferRevisionModal(){ 
                          var nodeId = UmbClientMgr.mainTree().getActionNode().nodeId;
                         
                          //workaround for the nodeid space bug   
                         var encoded = '';
                         if(nodeId.indexOf('ENC_') > -1)
                         {
                            encoded='1';
                           
                            nodeId = nodeId.replace('ENC_','');
                         }
                            
                          //nodeId can contain revision, repo and folder
                          var revision = nodeId.split('|')[0];
                          var repo = nodeId.split('|').length > 1 ? nodeId.split('|')[1] : '';
                          var folder = nodeId.split('|').length > 2 ? nodeId.split('|')[2] : '';
                          UmbClientMgr.openModalWindow('plugins/courier/dialogs/transferRevision.aspx?revision=' + revision + '&repo=' +  repo + '&folder='+folder+'&enc=' + encoded, 'Transfer Revision',  true,  600, 500);
                    }";             
            
            }
        }

        /// <summary>
        /// The single character that identifies this action.
        /// </summary>
        public char Letter
        {
            get { return '6'; }
        }

        public bool ShowInNotifier
        {
            get { return false; }
        }
    }
}
