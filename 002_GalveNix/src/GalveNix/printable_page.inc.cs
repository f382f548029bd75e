/*
 * Builds a JSON description of the legend for a printable map page. Request values are read into
 * public fields. The named map is then opened on the session, and each legend-eligible layer's
 * definition XML is scanned for the style rules active at the requested scale. GetLegendInfo
 * collects one LayerLegendInfo per layer, with its rule labels as children, and serializes the
 * list into getGetLegendInfo. Page_Load fixes the order: parameters come first, since they fill
 * the session, map name and scale that the legend lookup uses, and any exception is caught and its
 * message written to the response.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

using OSGeo.MapGuide;

namespace GalveNix
{
    public class printablepage : utilityfunctions
    {    
        
        // accept values from the request
        public string mapName = "";
        /// <summary>
        /// String fields keep their empty default when the request does not supply the parameter.
        /// </summary>
        public string TitleName = "";
        public string sessionId = "";
        public string locale = "";
        public string title = "";
        public string scale = "";
        public string centerX = "";
        public string centerY = "";
        public string dpi = "";
        public string netType = "";
        public string prScale = "";
        public string prOrientation = "";
        public string prLegend = "";
        public string hideLayer = "";
        public string MinimapImageUrl = "";
        /// <summary>
        /// The int flags and prSize stay 0 unless their parameter is set; their values are parsed
        /// with Convert.ToInt32.
        /// </summary>
        public int isTitle;
        public int isLegend;
        public int isMinimap;
        public int isArrow;
        public int isLogo;
        public int isFrame;
        public int prSize;
        /// <summary>
        /// Holds the JSON array built by GetLegendInfo; it stays empty if Page_Load fails before
        /// that step.
        /// </summary>
        public string getGetLegendInfo = String.Empty;
        /// <summary>
        /// Used here only for the IsParameter checks in GetParameters.
        /// </summary>
        public common _comm = new common();
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Charset = "utf-8";
            try
            {
                // Must run before GetLegendInfo, which reads sessionId, mapName and scale from the
                // fields filled here.
                GetRequestParameters();
                InitializeWebTier();
                getGetLegendInfo = GetLegendInfo();
                MgLocalizer.SetLocalizedFilesPath(Request.ServerVariables["APPL_PHYSICAL_PATH"] + @"..\localized\");
                
               
                tester();
            }
            catch (Exception ex)
            {
                Response.Write(ex.Message);
            }
        }

        private void tester()
        {
            
        }

        /// <summary>
        /// Opens a site connection as the request's session and loads the runtime map named
        /// mapName. It keeps layers that are shown in the legend, visible, named and not labelled
        /// MapOverview. Each kept layer goes to GetLayerContent with the parsed scale; layers that
        /// come back null are dropped, and the rest are serialized as a JSON array.
        /// </summary>
        private string GetLegendInfo()
        {
            MgSiteConnection conn = new MgSiteConnection();
            conn.Open(new MgUserInformation(sessionId));
            MgResourceService _resourceService = (MgResourceService)conn.CreateService(MgServiceType.ResourceService);
            MgMap map = new MgMap();
            map.Open(_resourceService, mapName);
            // get legend resolution symbols
            List<LayerLegendInfo> layers = new List<LayerLegendInfo>();
            foreach (MgLayer layer in map.GetLayers())
            {
                if (layer.DisplayInLegend && layer.IsVisible() && !String.IsNullOrEmpty(layer.Name)
                    && layer.LegendLabel != "MapOverview")
                {
                    LayerLegendInfo l;
                        l = GetLayerContent(_resourceService, layer, Convert.ToDouble(this.scale));
                    if (l != null)
                    {
                        layers.Add(l);

                    }
                }
            }
            System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            var jsonString = jsonSerializer.Serialize(layers);
            return jsonString;
        }

        /// <summary>
        /// Reads the layer definition XML and returns a node whose Children hold one entry per
        /// labelled rule in the first VectorScaleRange covering scale. Returns null when no range
        /// matches or the matching range has no style element.
        /// </summary>
        private LayerLegendInfo GetLayerContent(MgResourceService resourceService, MgLayer layer, double scale)
        {   
            bool found = false;            
            // The two arrays are parallel: index i pairs a style element with its rule element,
            // and i + 1 becomes GeomType, so 1 is point, 2 line, 3 area and 4 composite.
            string[] resolutionTags = new string[] {
                "PointTypeStyle",
                "LineTypeStyle",
                "AreaTypeStyle",
                "CompositeTypeStyle"};


            string[] ruleTags = new string[] {
                "PointRule",
                "LineRule",
                "AreaRule",
                "CompositeRule"

            };

            LayerLegendInfo layerInfo = new LayerLegendInfo() { Name = layer.Name, Label = layer.LegendLabel, Path = layer.LayerDefinition.ToString() };
            
            string content = resourceService.GetResourceContent(layer.LayerDefinition).ToString();
            // get all VectorScaleRanges for a layer
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(content);

            XmlNodeList scaleRanges = doc.GetElementsByTagName("VectorScaleRange");
            foreach (XmlElement scaleRange in scaleRanges)
            {
                // defaults
                double min = 0;
                // A missing MinScale or MaxScale leaves the range open on that side. The test
                // below is half-open: with MinScale 0 and MaxScale 10000, a scale of 5000 matches
                // but 10000 falls to the next range.
                double max = 1000000000000;
                // get scaleRange minScale and maxScale an limit to them                
                XmlNode minNode = scaleRange.SelectSingleNode("MinScale");
                XmlNode maxNode = scaleRange.SelectSingleNode("MaxScale");
                if (minNode != null)                
                    min = Convert.ToDouble(minNode.InnerText);

                if (maxNode != null)
                    max = Convert.ToDouble(maxNode.InnerText);
                // only for this resolution
                if (scale >= min && scale < max)
                {
                    // get all resolution tags
                    for (int i = 0; i < resolutionTags.Length; i++)
                    {
                        // legendIndex restarts at -1 for each style element and is
                        // pre-incremented, so its labelled rules get 0, 1, 2 and so on; rules with
                        // an empty label are skipped and use no index.
                        foreach (XmlElement element in scaleRange.GetElementsByTagName(resolutionTags[i]))
                        {
                            // legend is generates in order that resolution appear
                            int legendIndex = -1;
                            // we need labels and values
                            foreach (XmlElement rule in element.GetElementsByTagName(ruleTags[i]))
                            {                                
                                string label = rule.SelectSingleNode("LegendLabel").InnerText;
                                if (!String.IsNullOrEmpty(label))
                                {
                                    // Child labels are HTML-attribute-encoded; children carry the
                                    // layer's definition path but no Name.
                                    LayerLegendInfo l = new LayerLegendInfo()
                                    {
                                        Label = HttpUtility.HtmlAttributeEncode(label),
                                        Path = layerInfo.Path,
                                        GeomType = i + 1,
                                        LegendIndex = ++legendIndex,
                                    };
                                    layerInfo.Children.Add(l);   
                                }
                                
                            }
                            // Set as soon as any style element exists in the range, even if none
                            // of its rules had a label, so such a layer is still returned with an
                            // empty Children list.
                            found = true;                            
                        }
                    }
                    // Stops after the first matching range, so later ranges that also cover the
                    // scale are ignored.
                    break;  
                }                
            }
            if (!found)
                return null;
            return layerInfo;

        }

        /// <summary>
        /// POST requests are read from the form body, and every other method from the query string.
        /// </summary>
        private void GetRequestParameters()
      {      

          
          if ("POST" == Request.HttpMethod)
          {
              

              this.GetParameters(Request.Form);
          }
          else
          {
              GetParameters(Request.QueryString);
          }
      } 
        private void GetParameters(NameValueCollection parameters)
        {              
            // LOCALE is assigned unconditionally. Every other field is set only when
            // _comm.IsParameter returns true for its key, and otherwise keeps its default.
            locale = GetParameter(parameters, "LOCALE");
            if(_comm.IsParameter(parameters,"MAPNAME"))
            mapName = GetParameter(parameters, "MAPNAME");
            if (_comm.IsParameter(parameters, "SESSION"))

            sessionId = GetParameter(parameters, "SESSION");
            if (_comm.IsParameter(parameters, "ISTITLE"))
            isTitle = Convert.ToInt32(GetParameter(parameters, "ISTITLE"));
            if (_comm.IsParameter(parameters, "ISLEGEND"))

            isLegend = Convert.ToInt32(GetParameter(parameters, "ISLEGEND"));

            if (_comm.IsParameter(parameters, "ISARROW"))
            isArrow = Convert.ToInt32(GetParameter(parameters, "ISARROW"));

            if (_comm.IsParameter(parameters, "TITLE"))
            title = GetParameter(parameters, "TITLE");
            if (_comm.IsParameter(parameters, "TITLE_NAME"))

            TitleName = GetParameter(parameters, "TITLE_NAME");        
            if (_comm.IsParameter(parameters, "SCALE"))
      
            scale = GetParameter(parameters, "SCALE");
            if (_comm.IsParameter(parameters, "CENTERX"))
      
            centerX = GetParameter(parameters, "CENTERX");
            if (_comm.IsParameter(parameters, "CENTERY"))
      
            centerY = GetParameter(parameters, "CENTERY");

            if (_comm.IsParameter(parameters, "DPI"))

            dpi = GetParameter(parameters, "DPI");

            if (_comm.IsParameter(parameters, "ISFRAME"))
            isFrame = Convert.ToInt32(GetParameter(parameters, "ISFRAME"));
            if (_comm.IsParameter(parameters, "NETTYPE"))

            netType = GetParameter(parameters, "NETTYPE");

            if (_comm.IsParameter(parameters, "PAPERSIZE"))
            
            prSize = Convert.ToInt32(GetParameter(parameters, "PAPERSIZE"));

            if (_comm.IsParameter(parameters, "PAPERSCALE"))
            prScale = GetParameter(parameters, "PAPERSCALE");
            if (_comm.IsParameter(parameters, "PAPERORIENTATION"))

            prOrientation = GetParameter(parameters, "PAPERORIENTATION");
            if (_comm.IsParameter(parameters, "LEGEND"))

            prLegend = GetParameter(parameters, "LEGEND");
            if (_comm.IsParameter(parameters, "HIDELAYER"))

            hideLayer = GetParameter(parameters, "HIDELAYER");
            if (_comm.IsParameter(parameters, "MINIMAPIMAGEURL"))
            MinimapImageUrl = GetParameter(parameters, "MINIMAPIMAGEURL");
            if (_comm.IsParameter(parameters, "ISMINIMAP"))
            isMinimap = Convert.ToInt32(GetParameter(parameters, "ISMINIMAP"));
            if (_comm.IsParameter(parameters, "ISLOGO"))
            isLogo = Convert.ToInt32(GetParameter(parameters, "ISLOGO"));
            
        }

    }

    /// <summary>
    /// One node of the legend tree. A layer entry fills Name, Label and Path, while its Children
    /// are rule entries that carry Label, Path, GeomType and LegendIndex.
    /// </summary>
    public class LayerLegendInfo
    {
        public LayerLegendInfo()
        {
            // Created here so GetLayerContent can add rule entries without a null check.
            this.Children = new List<LayerLegendInfo>();
        }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Path { get; set; }
        public int GeomType { get; set; }
        public int LegendIndex { get; set; }
        public List<LayerLegendInfo> Children { get; set; }
        
    }
}
