/*
 * Opens a new MapGuide session when the page loads, signing in with the default user and password
 * from the application settings. The new session id is left in a public field. If initialization
 * or sign-in throws, the exception message is written to the response and sessionId stays empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using OSGeo.MapGuide;
using System.Data.SQLite;
using System.Data.SqlClient;

namespace GalveNix
{
    /// <summary>
    /// Summary description for around
    /// </summary>
    public class _Default : utilityfunctions
    {
        /// <summary>
        /// These three values are read from appSettings each time the page object is constructed. A
        /// missing key gives null.
        /// </summary>
        public String webLayout = System.Configuration.ConfigurationManager.AppSettings["webLayout"];
        public String defaultUser = System.Configuration.ConfigurationManager.AppSettings["defaultUser"];
        public String defaultPassword = System.Configuration.ConfigurationManager.AppSettings["defaultPassword"];
        public String sessionId = "";


        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
				InitializeWebTier();
				
				MgUserInformation userInfo = new MgUserInformation(defaultUser, defaultPassword);
                MgSite site = new MgSite();

                site.Open(userInfo);

                // CreateSession returns the id of the new session opened with these credentials.
                sessionId = site.CreateSession();

            }
            catch (Exception x)
            {
                Response.Write(x.Message);
            }
        }
    }
}
