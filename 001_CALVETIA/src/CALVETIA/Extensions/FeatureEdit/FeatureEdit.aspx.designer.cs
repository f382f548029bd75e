namespace CALVETIA.Extensions.FeatureEdit
{
    public partial class FeatureEdit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label _HeaderText;

        protected global::System.Web.UI.WebControls.DetailsView _FeatureCard;

        protected global::System.Web.UI.WebControls.Panel SdfEditorPanel;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl isedit;

        protected global::System.Web.UI.WebControls.HiddenField SdfFileName;
    }
}
