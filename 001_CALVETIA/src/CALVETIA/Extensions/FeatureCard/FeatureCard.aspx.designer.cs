namespace CALVETIA.Extensions.FeatureCard
{
    public partial class FeatureEditor
    {
        protected global::System.Web.UI.WebControls.Label lblLayerLegend;

        protected global::AjaxControlToolkit.TabContainer FeatureTabs;

        protected global::AjaxControlToolkit.TabPanel PropertiesTab;

        protected global::CALVETIA.Controls.FeatureEditorControl featureEditorControl;

        protected global::AjaxControlToolkit.TabPanel FilesTab;

        protected global::System.Web.UI.WebControls.Panel FileUploaderDisabled;

        protected global::GalveNix.Controls.UploaderControl FileUploadControl;

        protected global::System.Web.UI.WebControls.Literal scriptHole;
    }
}
