/*
 * Serves the feature card page for the feature currently selected on the map. The first request
 * copies the session, map, layout, project and selection filter from the request into ViewState,
 * and postbacks rebuild the MapGuide helper from those saved values. The page looks up the
 * selected layer, loads a single feature through the filter, and hands the helper and feature to
 * the property editor, file uploader and maintenance child controls. Their RefreshRequired events
 * all go to one handler, which emits a script that refreshes the map frame. The page also builds a
 * group-to-layer legend path for the header label.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using OSGeo.MapGuide;
using GalveNix.Core;

namespace GalveNix.Extensions.FeatureCard
{
    public class FeatureEditor : System.Web.UI.Page
    {
        private const string _moduleName = "FeatureCard";
        private FeatPropertyCollection fpCollection;
        private ZenvivelMgHelper _helper;

        //Will be set to true when any updates or deletes are done
        private bool _refresh;

        protected Label lblLayerLegend;
        protected AjaxControlToolkit.TabContainer FeatureTabs;
        protected AjaxControlToolkit.TabPanel PropertiesTab;
        protected GalveNix.Controls.FeatureEditorControl featureEditorControl;
        protected AjaxControlToolkit.TabPanel FilesTab;
        protected Panel FileUploaderDisabled;
        protected GalveNix.Controls.MaintenanceControl maintenanceControl;
        protected GalveNix.Controls.UploaderControl FileUploadControl;
        protected Literal scriptHole;

        public string LayerLegend { get; set;}


        /// <summary>
        /// Handles RefreshRequired from the child controls. The _refresh flag means the script is
        /// written only once per request, even when several controls raise the event.
        /// </summary>
        private void ForceRefresh(object sender, EventArgs e)
        {
            if (!_refresh)
            {
                // The script climbs two frame levels to call Refresh on the map frame, so it only
                // works when this page is loaded inside that frame layout.
                scriptHole.Text = "<script type='text/javascript'>parent.parent.mapFrame.Refresh();</script>";
                _refresh = true;
            }
        }

        protected void OnControlError(object sender, ErrorEventArgs e)
        {
        }

        /// <summary>
        /// Subscribing here, before Page_Load and postback event handling, lets events raised by
        /// the child controls during a postback reach ForceRefresh.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            //Forces map refreeh and ajax control refresh after delete or update of any field
            featureEditorControl.RefreshRequired += new EventHandler(ForceRefresh);
            maintenanceControl.RefreshRequired += new EventHandler(ForceRefresh);
        }


        /// <summary>
        /// POST requests carry their values in the form body; any other method is read from the
        /// query string.
        /// </summary>
        public System.Collections.Specialized.NameValueCollection GetRequestParameters()
        {
            if ("POST" == HttpContext.Current.Request.HttpMethod)
                return HttpContext.Current.Request.Form;
            return HttpContext.Current.Request.QueryString;
        }

        private bool iseditmode = false;

        /// <summary>
        /// Each request needs the values stored in ViewState on the first load, so a postback that
        /// follows an early-returned first load has no saved values to rebuild from.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            int mgProjectId;

            if (!IsPostBack)
            {
                ViewState.Add("SESSION", Request["SESSION"]);
                ViewState.Add("MAPNAME", Request["MAPNAME"]);
                ViewState.Add("LAYOUT", Request["LAYOUT"]);
                // UIDKEY falls back to FeatId when the request omits it. StateBag.Add replaces an
                // existing key, so the later Add below leaves FeatId as the key used further down
                // in any case.
                ViewState.Add("UIDKEY", String.IsNullOrEmpty(Request["UIDKEY"]) ? "FeatId" : Request["UIDKEY"]);
                string mgProjStr = GetRequestParameters()["mgProjectId"];
                // A missing or non-numeric project id ends the load before any helper or control
                // is set up.
                if(!int.TryParse(mgProjStr, out mgProjectId ))
                {
                    return;
                }
                ViewState.Add("mgProjectId", mgProjectId);
                ViewState.Add("ProjectName", Request["ProjectName"]);
                FileUploadControl.IdField = "FeatId";
                ViewState.Add("UIDKEY", "FeatId");
                ViewState.Add("IdField", "FeatId");
            }
            else
            {
                // If the ASP.NET session has lost its map session id, the id saved in ViewState is
                // restored into it.
                if (Session["SESSION"] == null)
                {
                    Session["SESSION"] = ViewState["SESSION"];
                }
                // This unboxing assumes the first load stored an int under mgProjectId.
                mgProjectId = (int)ViewState["mgProjectId"];
 
            }
            //making sure a project is selected
            SiteUtilities site = new SiteUtilities(new MapSettings(mgProjectId));

            //helper object to make the "logic" easier - computes currently selected layer and gives access to other features.
            _helper = new ZenvivelMgHelper(ViewState["SESSION"].ToString(), ViewState["MAPNAME"].ToString(), ViewState["LAYOUT"].ToString());
            _helper._projectname = ViewState["ProjectName"].ToString();

            if (!IsPostBack)
            {
                // With nothing selected on the map there is no layer to edit, so the page stays
                // unbound.
                if (_helper.Selection.GetLayers() == null)
                {
                    return;
                }
                // Only the first selected layer is remembered; any other selected layers are
                // ignored.
                ViewState.Add("LayerName", _helper.Selection.GetLayers().GetItem(0).GetName());
            }

            // The layer object is looked up again on every request by the name saved in ViewState,
            // because MapGuide objects are not kept between requests.
            MgLayer layer = (MgLayer)_helper.Map.GetLayers().GetItem(ViewState["LayerName"].ToString());
            if (!IsPostBack)
            {
                //filter
                string filter = _helper.Selection.GenerateFilter(layer, layer.GetFeatureClassName());

                // An empty filter means the selection yields no features for this layer. The page
                // writes the message and ends the response.
                if (filter == "")
                {
                    Response.Write("האופציה הזו לא קיימת לפרית הזאת.");
                    Response.End();
                }

                ViewState.Add("Filter", filter);
            }
            featureEditorControl.Filter = ViewState["Filter"].ToString();

            //query the map
            Feature feature;
            // The uploader panel only becomes visible after the feature loads and all three
            // controls activate. If any step throws, the markup's default visibility stays in
            // place.
            try
            {
                
                feature = Feature.GetSingleFeature(_helper, ViewState["Filter"].ToString(), ViewState["LayerName"].ToString(), (string)ViewState["UIDKEY"]);
                //fetch the feature
                featureEditorControl.Activate(_helper, feature);
                FileUploadControl.Activate(_helper, null);
                // The maintenance control is tied to this feature's UID and to the parent layer,
                // whose feature source id it later uses in its own filter.
                maintenanceControl.Activate(_helper, (string)ViewState["UIDKEY"], feature.UID, layer);

                FileUploadControl.Visible = true;
                FileUploaderDisabled.Visible = false;
            }
            catch (Exception ex)
            { }
            

            FileUploadControl.ControlError += new EventHandler<ErrorEventArgs>(OnControlError);


			// This value is replaced by the computed legend path below.
			lblLayerLegend.Text = featureEditorControl.LayerLegend;

            // Walks up the layer groups and prepends each group's label. For example, a layer
            // "Pipes" in group "Water", which sits inside group "Infra", gives "Infra > Water >
            // Pipes".
            MgLayerGroup layerGroup = layer.GetGroup();
            LayerLegend = layer.GetLegendLabel();
            while (layerGroup != null)
            {
                LayerLegend = String.Format("{0} > {1}", layerGroup.GetLegendLabel(), LayerLegend);
                layerGroup = layerGroup.GetGroup();
            }
            lblLayerLegend.Text = LayerLegend;
        }

    }
}
