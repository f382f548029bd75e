namespace GalveNix
{
    public partial class mpTaskPanel
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::AjaxControlToolkit.ToolkitScriptManager masterScriptManager;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder HeaderPlace;

        protected global::System.Web.UI.WebControls.Panel errorMessage;

        protected global::System.Web.UI.WebControls.Label errorText;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlace;
    }
}
