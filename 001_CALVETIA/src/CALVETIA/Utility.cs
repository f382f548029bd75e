using System.Web;
using OSGeo.MapGuide;


namespace CALVETIA
{
    /// <summary>
    /// Keeps one site connection. GetSiteConnection returns null until ConnectToServer has run.
    /// </summary>
    public class Utility
    {


        MgSiteConnection siteConnection;

        public void InitializeWebTier(HttpRequest Request)
{
    // Get the current application path on the server
    string currentPath = Request.ServerVariables["APPL_PHYSICAL_PATH"];

    // The configuration file is read from one level above the application folder, the same as in
    // quickplotpanel.
    string initfile = currentPath + "../webconfig.ini";


    // Initialize the web tier with the configuration file that is
    // in the web server installation folder
    MapGuideApi.MgInitializeWebTier(initfile);

}

public void ConnectToServer(string sessionID)
{
    MgUserInformation m_userInfo;
    m_userInfo = new MgUserInformation(sessionID);
    siteConnection = new MgSiteConnection();
    siteConnection.Open(m_userInfo);
}



public MgSiteConnection GetSiteConnection()
{
    return siteConnection;
}
    }


}
