using System;
using System.Web;
using OSGeo.MapGuide;
namespace GalveNix
{
    /// <summary>
    /// A utility class for various tasks concerning 
    /// MapGuide site connections and resources.
    /// </summary>
    public class SiteUtilities
    {
        #region Member Variables

        private MapSettings mMapSettings;

        private string mUserName = "Administrator";
        private string mPassword = "<password>";

        // Site resources
        private MgSiteConnection mSiteConnection;
        private MgResourceService mResourceService;
        private MgFeatureService mFeatureService;

        // Map
        private MgMap mMap;

        // Selection
        private MgSelection mSelection;

        // Session             
        public utilityfunctions Utils = new utilityfunctions();
        #endregion

        #region Properties

        /// <summary>Returns a genereic user information instance.</summary>
        public MgUserInformation UserInfo
        {
            // Until a session id is stored, the fixed user name and password are used. From then
            // on the stored session id is used instead.
            get
            {
                if (HttpContext.Current.Session["SESSION"] == null)
                    return new MgUserInformation(mUserName, mPassword);
                else
                {
                    String sessionId = HttpContext.Current.Session["SESSION"] as string;
                    return new MgUserInformation(sessionId);
                }
            }
        }

        /// <summary>Returns the site connection for the active MapGuide server.</summary>
        public MgSiteConnection SiteConnection { get { return mSiteConnection; } }

        /// <summary>Returns the MgResourceService instance for the active MapGuide server.</summary>
        public MgResourceService ResourceService
        {
            get
            {
                // Services are created once per instance, on first use. They need the connection
                // opened in the constructor.
                if (mResourceService == null)
                    mResourceService = mSiteConnection.CreateService(MgServiceType.ResourceService) as MgResourceService;

                return mResourceService;
            }
        }

        /// <summary>Returns the MgFeatureService instance for the active MapGuide server.</summary>
        public MgFeatureService FeatureService
        {
            get
            {
                if (mFeatureService == null)
                    mFeatureService = mSiteConnection.CreateService(MgServiceType.FeatureService) as MgFeatureService;

                return mFeatureService;
            }
        }

        /// <summary>Returns the MgMap instance for the current session.</summary>
        public MgMap Map
        {
            get
            {
                // The map is opened on first access by mMapSettings.MapName. Each instance holds
                // its own MgMap.
                if (mMap == null)
                {
                    mMap = new MgMap(mSiteConnection);
                    mMap.Open(ResourceService, mMapSettings.MapName);
                }

                return mMap;
            }
        }

        /// <summary>Returns the MgSelection instance for the current session.</summary>
        public MgSelection Selection
        {
            get
            {
                // The selection is opened under the map's name, so Map is loaded first.
                if (mSelection == null)
                {
                    mSelection = new MgSelection(Map);
                    mSelection.Open(ResourceService, Map.Name);
                }
                return mSelection;
            }
        }

        #endregion

        #region Constructors

        //Assuming Administrator for now
        public SiteUtilities(MapSettings settings)
        {
            // The web tier has to be initialized before any MgSiteConnection is created.
            Utils.InitializeWebTier();
            this.mMapSettings = settings;
            mSiteConnection = new MgSiteConnection();
            // Opening comes before the session is stored, so on the first request UserInfo yields
            // the credentials. The new session created next then serves all later requests.
            SiteConnection.Open(UserInfo);
            if (HttpContext.Current.Session["SESSION"] == null)
                HttpContext.Current.Session["SESSION"] = SiteConnection.GetSite().CreateSession();
        }

        #endregion
    }
}
