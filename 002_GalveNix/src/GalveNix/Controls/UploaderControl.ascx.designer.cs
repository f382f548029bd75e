namespace GalveNix.Controls
{
    public partial class UploaderControl
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.Panel panelControlError;

        protected global::System.Web.UI.WebControls.Label lblControlError;

        protected global::System.Web.UI.WebControls.Panel UploaderPanel;

        protected global::AjaxControlToolkit.AsyncFileUpload fileAsyncUpload;

        protected global::System.Web.UI.WebControls.TextBox txtDescription;

        protected global::System.Web.UI.WebControls.Button btnUpload;

        protected global::System.Web.UI.WebControls.Repeater FileList;
    }
}
