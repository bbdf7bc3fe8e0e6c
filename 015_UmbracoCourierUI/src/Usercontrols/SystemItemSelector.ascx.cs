using Umbraco.Courier.Core;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.UI.Trees;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Storage;

namespace Umbraco.Courier.UI.Usercontrols
{
    /// <summary>
    /// Page_Load runs no logic. ParentID and LinkList are only stored here.
    /// </summary>
    public class SystemItemSelector : System.Web.UI.UserControl
    {
        public String ParentID;


        #region Properties
        /// <summary>
        /// Overrides the Link List settings in the config file and forces item selector to use a list for links
        /// </summary>
        public bool LinkList { get; set; }
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {


        }
    }
}
