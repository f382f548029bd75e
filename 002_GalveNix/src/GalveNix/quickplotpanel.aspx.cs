/*
 * Collects the quick-plot request parameters into public fields. It then opens the map named in
 * those parameters and builds an encoded list of the layers that are visible and have a legend
 * label. Page_Load runs parameter reading first, because GetLegendIcons needs sessionId and
 * mapName. Any exception along the way is caught and its message is written to the response.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using OSGeo.MapGuide;

namespace GalveNix
{
    public class quickplotpanel	: utilityfunctions
    {
		public String clientWidth = "";
		public String mapName = "";
		public String sessionId = "";
		public String scale = "";
		public String centerX = "";
		public String centerY = "";
		public String dpi = "";
		public String locale = "";
		public String legend = "";
		public String layout = "";
		public int popup = 0;
		
		/// <summary>
		/// Helper whose IsParameter check decides which optional parameters overwrite the field
		/// defaults.
		/// </summary>
		public common _comm = new common();

        protected void Page_Load(object sender, EventArgs e)
        {
			//response encoding
			Response.Charset = "utf-8";
            try
            {
				// Must run before GetLegendIcons, which opens the session and map named by these
				// fields.
				GetRequestParameters();
				legend = GetLegendIcons();
			
            }
            catch (Exception x)
            {
                Response.Write(x.Message);
            }
        }


        #region private methods


		/// <summary>
		/// POST requests carry parameters in the body and other methods carry them in the URL. Both
		/// branches feed the same reader.
		/// </summary>
		private void GetRequestParameters()
		{
			NameValueCollection parameters;
			String method = Request.HttpMethod;

			if ("POST" == method)
			{
				//in the post all of the parameters are actually in the 
				//body, not in the URL
				parameters = Request.Form;
				GetParameters(parameters);
			}
			else
			{
				//get case
				parameters = Request.QueryString; 
				GetParameters(parameters);
			}
		}

		
		/// <summary>
		/// LOCALE is always assigned, and is empty when absent. The other fields keep their
		/// defaults unless the parameter is present. A non-numeric POPUP makes Convert.ToInt32
		/// throw, which Page_Load catches and reports.
		/// </summary>
		private void GetParameters(	NameValueCollection parameters)
		{
			locale = GetParameter(parameters,"LOCALE");
			if (_comm.IsParameter(parameters, "POPUP"))
			{
				popup = Convert.ToInt32(GetParameter(parameters, "POPUP"));
			}
			if ( _comm.IsParameter(parameters, "WIDTH") )
			{
				clientWidth = GetParameter(parameters, "WIDTH");
			}
			if ( _comm.IsParameter(parameters, "MAPNAME") )
			{
				mapName  = GetParameter(parameters, "MAPNAME");
			}
			if ( _comm.IsParameter(parameters, "SESSION") )
			{
				sessionId = GetParameter(parameters, "SESSION");
			}
			if ( _comm.IsParameter(parameters, "SCALE") )
			{
				scale = GetParameter(parameters, "SCALE");
			}
			if ( _comm.IsParameter(parameters, "CENTERX") )
			{
				centerX = GetParameter(parameters, "CENTERX");
			}
			if ( _comm.IsParameter(parameters, "CENTERY") )
			{
				centerY = GetParameter(parameters, "CENTERY");
			}
			if ( _comm.IsParameter(parameters, "DPI") )
			{
				dpi = GetParameter(parameters, "DPI");
			}
		}

		/// <summary>
		/// Returns the visible, labelled layers joined by '@', with each layer given as
		/// "definitionPath/name$label". For example, layers a (label "L1"), b (blank label) and c
		/// (label "L3"), all visible with definition path P, give "P/a$L1@P/c$L3".
		/// </summary>
		private String GetLegendIcons()
		{
			String legendIcon = "";

			//get the path relative to the application so it will work
			//when delivered to the customer
			String basePath = Request.ServerVariables["APPL_PHYSICAL_PATH"];

			//connect to the site
			String webConfigFilePath = basePath + "..\\webconfig.ini";
			MapGuideApi.MgInitializeWebTier(webConfigFilePath);

			MgUserInformation userInfo = new MgUserInformation(sessionId);
			MgSiteConnection siteConnection = new MgSiteConnection();
			siteConnection.Open(userInfo);
			MgResourceService resourceService = (MgResourceService)siteConnection.CreateService(MgServiceType.ResourceService);
			MgMap map = new MgMap();
            // mapName is used directly as the resource identifier of the map to open in this
            // session.
            map.Open(resourceService, mapName);
			MgLayerCollection mapLayers = map.GetLayers();	
	
			//loop through layers
			int numLayers = mapLayers.Count;

			for (int i = 0; i < numLayers; i++)
			{
				MgLayer layer = (MgLayer)mapLayers.GetItem(i);
				bool selectedFound = false;

				//the legend information
				String legendLabel = layer.LegendLabel;
				String layerName = layer.GetLayerDefinition().Path + "/" + layer.GetName();
				String visibility = layer.IsVisible()?"on":"off";

				String[] items = new string[] {layerName,	legendLabel, visibility};

				// The loop covers the name and the label but skips the visibility flag. Its
				// condition does not depend on j, so a qualifying layer appends both values, each
				// followed by '$'.
				for (int j=0; j<items.Length - 1; j++)
				{
					if (items[items.Length - 1] == "on" && 
						 items[items.Length - 2].Trim() != "")
					{
						legendIcon += items[j] + "$";
						selectedFound = true;
					}
				}
				if (selectedFound)
				{
					// The trailing '$' is replaced with '@' to separate this layer from the next.
					legendIcon = legendIcon.Substring(0 , legendIcon.Length-1) + "@";
				}
			}
			// With no qualifying layers the empty string is returned as it is; trimming it would
			// call Substring with a negative length.
			if (legendIcon.Length == 0)
			{
				return legendIcon;
			}
			// Removes the final '@' left by the last layer.
			return legendIcon.Substring(0, legendIcon.Length-1);
		}



		#endregion


	}
}
