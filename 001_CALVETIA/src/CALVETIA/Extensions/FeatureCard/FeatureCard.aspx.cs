/*
 * Shows the attributes and attached files of one feature selected on the map, and tells the map
 * frame to redraw after an edit. On the first request, Page_Load saves the session, map, layout,
 * key field, project, layer and filter in ViewState. Postbacks rebuild the helper from those saved
 * values. The RefreshRequired handler is wired in OnInit, before the editor control can raise it.
 * Page_Load then activates the editor and uploader controls and builds the layer's legend path
 * from its group chain.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using OSGeo.MapGuide;
using System.IO;
using System.Collections.Specialized;

using CALVETIA.Controls;
using GalveNix;


namespace CALVETIA.Extensions.FeatureCard
{
    /// <summary>
    /// FeatureCard module for project view
    /// </summary> 
    public partial class FeatureEditor : System.Web.UI.Page
    {
        #region Fields
        private const string _moduleName = "FeatureCard";

        Boolean iseditmode = false;
        FeatPropertyCollection fpCollection;
        GalveNix.Core.ZenvivelMgHelper _helper;
        private bool _refresh;

        #endregion

        #region ...

        /// <summary>
        /// Forces page refresh
        /// </summary>
        private void ForceRefresh(object sender, EventArgs e)
        {
            // The flag keeps the refresh script from being written more than once in a single
            // request.
            if (!_refresh)
            {
                // The literal renders this script into the page, so the map frame two levels up
                // redraws once the response loads.
                scriptHole.Text = "<script type='text/javascript'>parent.parent.mapFrame.Refresh();</script>";
                _refresh = true;
            }
        }

        protected void OnControlError(object sender, System.IO.ErrorEventArgs e)
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Subscribing in OnInit puts the handler in place before the control can raise
            // RefreshRequired while postback events are handled.
            featureEditorControl.RefreshRequired += new EventHandler(ForceRefresh);
        }

        public NameValueCollection GetRequestParameters()
        {
            // Form values are used for POST and query-string values otherwise, so mgProjectId is
            // read only from the collection that matches the request method.
            if ("POST" == HttpContext.Current.Request.HttpMethod)
            {
                return HttpContext.Current.Request.Form;
            }
            else
            {
                return HttpContext.Current.Request.QueryString;
            }
        }


        #endregion //...

        #region Page Events

        /// <summary>
        /// Page Load
        /// </summary> 
        protected void Page_Load(object sender, EventArgs e)
        {
            int mgProjectId;
            // Event first hit
            if (!IsPostBack)
            {
                // Get sessionID from request and set it to viewState
                ViewState.Add("SESSION", Request["SESSION"]);
                // Get mapName from request and set it to viewState
                ViewState.Add("MAPNAME", Request["MAPNAME"]);
                // Get layout from request and set it to viewState
                ViewState.Add("LAYOUT", Request["LAYOUT"]);
                // Get uid field from request and set it to viewState
                ViewState.Add("UIDKEY", string.IsNullOrEmpty(Request["UIDKEY"]) ? "FeatId" : Request["UIDKEY"]);

                // If mgProjectId is missing or not a whole number, the first load stops here and
                // nothing below is set up.
                if (!int.TryParse(GetRequestParameters()["mgProjectId"], out mgProjectId))
                    return;
                ViewState.Add("mgProjectId", mgProjectId);

                ViewState.Add("ProjectName", Request["ProjectName"]);
                FileUploadControl.IdField = "FeatId";
                // Idfield for fileUpload control
                ViewState.Add("IdField", "FeatId");
            }
            else
            {
                if (Session["SESSION"] == null)
                {
                    // If the session value is gone, it is restored from the copy kept in ViewState
                    // on the first load.
                    Session["SESSION"] = ViewState["SESSION"];
                }
                // This unboxes the int that was stored in ViewState on the first load.
                mgProjectId = (int)ViewState["mgProjectId"];
            }

            SiteUtilities siteUtilities = new SiteUtilities(new MapSettings(mgProjectId));
            // The helper is rebuilt from the saved ViewState strings on every request, including
            // postbacks.
            _helper = new GalveNix.Core.ZenvivelMgHelper(ViewState["SESSION"].ToString(), ViewState["MAPNAME"].ToString(), ViewState["LAYOUT"].ToString());
            _helper._projectname = ViewState["ProjectName"].ToString();

            if (!IsPostBack)
            {
                //=== get layer name ====end
                if (_helper.Selection.GetLayers() == null)
                    return;
                // Only the first layer of the current selection is used, and its name is kept for
                // later requests.
                ViewState.Add("LayerName", _helper.Selection.GetLayers().GetItem(0).GetName());
            }

            // On postbacks the layer is found by its saved name, not from the selection.
            MgLayer layer = (MgLayer)_helper.Map.GetLayers().GetItem(ViewState["LayerName"].ToString());

            if (!IsPostBack)
            {
                // Get filter from selection
                string filter = _helper.Selection.GenerateFilter(layer, layer.GetFeatureClassName());

                // An empty filter means nothing usable is selected, so a message is written and
                // Response.End stops the page.
                if (filter == "")
                {
                    Response.Write("האופציה הזו לא קיימת לפרית הזאת.");
                    Response.End();
                }

                ViewState.Add("Filter", filter);
            }

            featureEditorControl.Filter = ViewState["Filter"].ToString();


            try
            {
                // The record is looked up by the saved filter, layer name and key field, which
                // defaults to FeatId.
                GalveNix.Core.Feature sFeature = GalveNix.Core.Feature.GetSingleFeature(_helper, ViewState["Filter"].ToString(), ViewState["LayerName"].ToString(), ViewState["UIDKEY"].ToString());
                featureEditorControl.Activate(_helper, sFeature);
                FileUploadControl.Activate(_helper, null);
                FileUploadControl.Visible = true;
                // The uploader is swapped in for the disabled panel only if every call above
                // succeeds, and any exception is ignored.
                FileUploaderDisabled.Visible = false;
            }
            catch (Exception) { }

            // Control event handlers are set up again on each request, because subscriptions do
            // not carry over between requests.
            FileUploadControl.ControlError += new EventHandler<System.IO.ErrorEventArgs>(OnControlError);

            lblLayerLegend.Text = featureEditorControl.LayerLegend;

            // Sets the layer path and the legend
            MgLayerGroup layerGroup = layer.GetGroup();
            LayerLegend = layer.GetLegendLabel();

            // Each group label is put in front of the path. For example, layer Parcels in group
            // Cadastre inside group Base becomes "Base > Cadastre > Parcels".
            while (layerGroup != null)
            {
                LayerLegend = String.Format("{0} > {1}", layerGroup.GetLegendLabel(), LayerLegend);
                layerGroup = layerGroup.GetGroup();
            }
            // This overwrites the legend set from the editor control earlier in the method.
            lblLayerLegend.Text = LayerLegend;
        }

        private string _layerLegend;
        public string LayerLegend
        {
            get { return _layerLegend; }
            set { _layerLegend = value; }
        }
        #endregion // Page Events
    }
}
