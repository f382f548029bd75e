namespace CALVETIA.Extensions.SearchInBlock
{
    public partial class _default
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.HtmlControls.HtmlSelect txtCities;
        protected global::System.Web.UI.WebControls.Button btnSearch;
        protected global::System.Web.UI.WebControls.Panel _ErrorMessage;
        protected global::System.Web.UI.WebControls.Panel ResultPanelTitle;
        protected global::System.Web.UI.WebControls.Literal litResultPanelTitle;
        protected global::System.Web.UI.WebControls.Panel ResultPanel;
        protected global::System.Web.UI.WebControls.Literal ResultContainer;
        protected global::System.Web.UI.WebControls.Panel SelectedPanel;
        protected global::System.Web.UI.WebControls.Literal SelectedContainer;
    }
}
