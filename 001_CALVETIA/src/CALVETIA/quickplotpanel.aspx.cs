using System;
using System.Web;
using System.Collections.Specialized;
using System.IO;
using System.Xml.XPath;
using OSGeo.MapGuide;

namespace CALVETIA
{
    /// <summary>
    /// Page code behind the quick plot panel. It reads the map view parameters and builds a legend
    /// string of the map's visible, labelled layers.
    /// </summary>
    public class quickplotpanel : utilityfunctions
    {
        //Passed in parameters 
        public int popup = 0;
        public string clientWidth = "";
        public string mapName = "";
        public string sessionId = "";
        public string scale = "";
        public string centerX = "";
        public string centerY = "";
        public string dpi = "";
        public string locale = "";
        public string legend = "";
        public string layout = "";
        public common _comm = new common();


        #region Page load

        /// <summary>
        /// Loop through the parameters and retrieve their arguments and initialize the variabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Set before any output, so the error text written in the catch also goes out as
            // utf-8.
            Response.Charset = "utf-8";
            try
            {
                // Must run first, because GetLegendIcons opens the map by mapName under sessionId,
                // and both are filled here.
                GetRequestParameters();
                //Generate the legend icons
                legend = GetLegendIcons();

            }
            catch (Exception ex)
            {
                // Any failure, such as a bad session id or map name, is written into the response
                // as plain text, and legend stays empty.
                Response.Write(ex.Message);
            }
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Initialize the request parameters.
        /// </summary>
        private void GetRequestParameters()
        {

            // POST reads the form body. Every other method reads the query string.
            if ("POST" == Request.HttpMethod)
                GetParameters(Request.Form);
            else//GET
                GetParameters(Request.QueryString);
        }

        /// <summary>
        /// Initialize the page fields from the given parameters.
        /// </summary>
        /// <param name="parameters">The name value collection that containsthe required parameters</param>
        private void GetParameters(NameValueCollection parameters)
        {
            // LOCALE is read with no presence check. Every other field keeps its default when its
            // key is absent.
            locale = GetParameter(parameters, "LOCALE");

            // A non-numeric POPUP throws, and Page_Load turns that into the message text.
            if (_comm.IsParameter(parameters, "POPUP"))
                popup = Convert.ToInt32(GetParameter(parameters, "POPUP"));

            if (_comm.IsParameter(parameters, "WIDTH"))
                clientWidth = GetParameter(parameters, "WIDTH");

            if (_comm.IsParameter(parameters, "MAPNAME"))
                mapName = GetParameter(parameters, "MAPNAME");

            if (_comm.IsParameter(parameters, "SESSION"))
                sessionId = GetParameter(parameters, "SESSION");

            if (_comm.IsParameter(parameters, "SCALE"))
                scale = GetParameter(parameters, "SCALE");

            if (_comm.IsParameter(parameters, "CENTERX"))
                centerX = GetParameter(parameters, "CENTERX");

            if (_comm.IsParameter(parameters, "CENTERY"))
                centerY = GetParameter(parameters, "CENTERY");

            if (_comm.IsParameter(parameters, "DPI"))
                dpi = GetParameter(parameters, "DPI");
        }

        /// <summary>
        /// For each layer in the map get the legend string containing the layer name and the path to it
        /// </summary>
        private string GetLegendIcons()
        {
            // Get the current application path on the server
            string currentPath = Request.ServerVariables["APPL_PHYSICAL_PATH"];
            

            // The configuration file sits one level above the application folder.
            string initfile = currentPath + "..\\webconfig.ini";


            // Initialize the web tier with the configuration file that is
            // in the web server installation folder
            MapGuideApi.MgInitializeWebTier(initfile);

            //Open a new connection to the server using the passed in SESSION ID.
            MgUserInformation m_userInfo = new MgUserInformation(sessionId);
            MgSiteConnection m_siteConnection = new MgSiteConnection();
            m_siteConnection.Open(m_userInfo);

            //Get a service that allows to operate on the site.
            MgResourceService resourceService = (MgResourceService)m_siteConnection.CreateService(MgServiceType.ResourceService);


            //Obtain map legend names using the MapGuide API
            MgMap map = new MgMap();
            map.Open(resourceService, mapName);

            // Get the collection of layers
            MgLayerCollection layers = map.GetLayers();

            // Count the layers
            int layerCount = layers.Count;

            //Initialize the return string
            string legendString = "";
            for (int i = 0; i < layerCount; i++)
            {
                MgLayer layer = (MgLayer)layers.GetItem(i);
                bool addTocomma = false;

                //Populate the variables
                string legendLable = layer.LegendLabel;
                // Identifies the layer as its definition path, then "/", then the layer name.
                string path = layer.GetLayerDefinition().Path + "/" + layer.GetName();
                string visible = layer.IsVisible() ? "on" : "off";
                // The last element is the visibility flag and the one before it is the label. Only
                // the first two are written out.
                string[] tmp = { path, legendLable, visible };

                //The icon is only rendered when the text is visible, if the layer is visible and there is a legend lable other than the empty string
                for (int j = 0; j < (tmp.Length - 1); j++)
                    if ((tmp[(tmp.Length - 1)] == "on") && (tmp[(tmp.Length - 2)].Trim() != ""))
                    {
                        // The condition does not depend on j. A visible layer with a non-blank
                        // label writes "path$label$", and any other layer writes nothing.
                        legendString = legendString + tmp[j]+"$";
                        addTocomma = true;
                    }


                // For example, two qualifying layers give "p1$Roads@p2$Parcels@" after the loop.
                if (addTocomma)
                    //Replace the last "$" delimiter of the layer with an "@" delimiter.
                    //The field will be split by "@" and each element split by "$"
                    legendString = legendString.Substring(0, legendString.Length - 1) + "@";

            }//End of for loop


            //Return the legend string after removing the last delimiter addded
            if (legendString.Length == 0)
                return legendString;
            // Drops the trailing "@", so the example becomes "p1$Roads@p2$Parcels". The result is
            // an empty string when no layer qualifies.
            return legendString.Substring(0, legendString.Length - 1);

        }
        #endregion
    }//End of class



}//End of namespace
