/*
 * Sets up the MapGuide web tier from a config file found relative to the application folder. It
 * also opens a site connection for an existing session id and keeps that connection for later
 * callers. ConnectToServer must run before GetSiteConnection returns anything other than null.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using OSGeo.MapGuide;

namespace GalveNix
{
	public class Utility
	{

		#region variables declaration
		MgSiteConnection siteConnection;
		
		#endregion

		
		#region basic methods

		public void InitializeWebTier(HttpRequest Request)
		{

            //get the path relative to the application so it will work
            //when delivered to the customer
            String basePath = Request.ServerVariables["APPL_PHYSICAL_PATH"];

            // The config file is read from one directory above the application's physical path.
            String webConfigFilePath = basePath + "../webconfig.ini";
            MapGuideApi.MgInitializeWebTier(webConfigFilePath);
			
		}

        /// <summary>
        /// Opens a connection that reuses an existing MapGuide session, not one made from user
        /// credentials.
        /// </summary>
        public void ConnectToServer(String sessionID)
		{
			MgUserInformation userInformation = new MgUserInformation(sessionID);
			siteConnection = new MgSiteConnection();
			siteConnection.Open(userInformation);
		}

		public MgSiteConnection GetSiteConnection()
        {
			return siteConnection;
		}

		#endregion

	}

}
