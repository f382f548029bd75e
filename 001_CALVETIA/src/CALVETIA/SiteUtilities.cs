/*
 * Holds one MapGuide site connection and hands out its resource service, feature service, map and
 * selection, each created on first read and cached in its field. The constructor initializes the
 * web tier, opens the connection and stores a new session id in the ASP.NET session when none
 * exists. Selection reads Map, which reads ResourceService and the map name from the settings, so
 * the first read of Selection opens the map as well.
 */
using System.Web;
using OSGeo.MapGuide;
using GalveNix;

namespace CALVETIA
{
    public class SiteUtilities
    {
        private MapSettings           mMapSettings;        // MapGuide objects
        private MgSiteConnection      mSiteConnection;
        private MgResourceService     mResourceService;
        private MgFeatureService      mFeatureService;
        private MgMap                 mMap;
        private MgSelection           mSelection;
        private string                mUserName = "Administrator";
        private string                mPassword = "<admin-password>";

        public  utilityfunctions          Utils = new utilityfunctions();

        public MgUserInformation UserInfo
        {
            get
            {
                // Without a stored session id this falls back to the user name and password
                // fields, and a new object is built on every read.
                if (HttpContext.Current.Session["SESSION"] == null)
                    return new MgUserInformation(mUserName, mPassword);
                else
                {
                    string sessionId = HttpContext.Current.Session["SESSION"] as string;
                    return new MgUserInformation(sessionId);
                }
            }
        }

        public MgSiteConnection SiteConnection
        {
            get
            {
                return mSiteConnection;
            }
        }

        public MgResourceService ResourceService
        {
            get
            {
                if (mResourceService == null)
                {
                    mResourceService = mSiteConnection.CreateService(MgServiceType.ResourceService) as MgResourceService;
                }
                return mResourceService;
            }
        }

        public MgFeatureService FeatureService
        {
            get
            {
                if (mFeatureService == null)
                {
                    mFeatureService = mSiteConnection.CreateService(MgServiceType.FeatureService) as MgFeatureService;
                }
                return mFeatureService;
            }
        }

        public MgMap Map
        {
            get
            {
                if (mMap == null)
                {
                    mMap = new MgMap(mSiteConnection);
                    mMap.Open(ResourceService, mMapSettings.MapName);
                }
                return mMap;
            }
        }
        
        public MgSelection Selection
        {
            get
            {
                if (mSelection == null)
                {
                    mSelection = new MgSelection(Map);
                    // Loads the selection saved under the map's name, so the map must be open
                    // first.
                    mSelection.Open(ResourceService, Map.Name);
                }
                return mSelection;
            }
        }
        
        public SiteUtilities(MapSettings settings)
        {
            Utils.InitializeWebTier();
            // Holds the map settings
            mMapSettings = settings;

            // Create mapping services
            mSiteConnection = new MgSiteConnection();
            // UserInfo is read before the session entry below is written, so on a first request
            // the connection opens with the user name and password, and later requests open with
            // the stored session id.
            SiteConnection.Open(UserInfo);
            
            // Store the current session in a local variable
            if (HttpContext.Current.Session["SESSION"] == null)
            {
                HttpContext.Current.Session["SESSION"] = SiteConnection.GetSite().CreateSession();
            }
        }
    }
}
