namespace Umbraco.Forms.UI.Pages.tinymce3 {
    
    
    public partial class insertForm {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox tb_guid;
    }
}
