namespace GalveNix.Extensions.ProjectManager
{
    public partial class GetSdfFile
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    }
}
