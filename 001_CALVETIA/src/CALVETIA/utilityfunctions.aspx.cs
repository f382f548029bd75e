using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using OSGeo.MapGuide;
using System.IO;

namespace CALVETIA
{
    public class utilityfunctions : System.Web.UI.Page
    {
        /// <summary>
        /// Static, so one value is shared by every request and page; each initialize call
        /// overwrites it.
        /// </summary>
        private static string s_basePath = ""; //startup path of your app -we need it to load a webconfig.ini

        public void InitializeWebTier()
        {
            //you have to call this once per session
            s_basePath = HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"];
            MapGuideApi.MgInitializeWebTier(s_basePath + "webconfig.ini");
        }
        public static void InitializeWebTiers()
        {
            //you have to call this once per session
            s_basePath = HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"];
            MapGuideApi.MgInitializeWebTier(s_basePath + "webconfig.ini");
        }
        public NameValueCollection GetRequestParameters()
        {
            // depending on request method, pull either from POST or GET
            if ("POST" == HttpContext.Current.Request.HttpMethod)
            {
                return HttpContext.Current.Request.Form;
            }
            else
            {
                return HttpContext.Current.Request.QueryString;
            }
        }

        public static string GetBasePath()
        {
            // Returns "" until one of the initialize methods has run.
            return s_basePath;
        }

        /// <summary>
        /// A missing parameter gives "", and a present one comes back trimmed, so "  ab " becomes
        /// "ab".
        /// </summary>
        public static string GetParameter(NameValueCollection parameters, string name)
        {
            string value = parameters[name];
            if (null == value)
                return "";
            else
                return value.Trim();
        }

        public static string GetFeaturePropertyValue(MgReader featureReader, string propName)
        {
            //if you need to get the value of a particular feature attribute,
            //this function will give you the string value for that property
            //given its a simple type; otherwise you have to write
            //the code for decoding other property types
            //
            string value = "";
            // Any property type not listed below leaves the result as "".
            switch (featureReader.GetPropertyType(propName))
            {
                case MgPropertyType.Blob:
                case MgPropertyType.Clob:
                case MgPropertyType.DateTime:
                case MgPropertyType.Feature:
                case MgPropertyType.Geometry:
                case MgPropertyType.Null:
                case MgPropertyType.Raster:
                    value = "[unsupported data type]";
                    break;

                case MgPropertyType.Boolean:
                    value = featureReader.GetBoolean(propName).ToString();
                    break;

                case MgPropertyType.Byte:
                    value = featureReader.GetByte(propName).ToString();
                    break;

                case MgPropertyType.Double:
                    // ToString uses the current culture, so 1.5 may come out as "1,5".
                    value = featureReader.GetDouble(propName).ToString();
                    break;

                case MgPropertyType.Int16:
                    value = featureReader.GetInt16(propName).ToString();
                    break;

                case MgPropertyType.Int32:
                    value = featureReader.GetInt32(propName).ToString();
                    break;

                case MgPropertyType.Int64:
                    value = featureReader.GetInt64(propName).ToString();
                    break;

                case MgPropertyType.Single:
                    value = featureReader.GetSingle(propName).ToString();
                    break;

                case MgPropertyType.String:
                    value = featureReader.GetString(propName);
                    break;
            }
            return value;
        }

        public static MgLayer GetLayerByName(MgMap map, string layerName)
        {
            //iterate through the MgLayers of this map to get the one that
            //matches the given name
            //
            MgLayer mgLayer = null;

            // The match is exact and case-sensitive; the first hit wins, and null is returned when
            // no layer matches.
            for (int i = 0; i < map.GetLayers().GetCount(); i++)
            {
                MgLayer currentMgLayer = (MgLayer)map.GetLayers().GetItem(i);
                if (currentMgLayer.GetName().Equals(layerName))
                {
                    mgLayer = currentMgLayer;
                    break;
                }
            }
            return mgLayer;
        }

        /// <summary>
        /// Opens a new site connection for the given session on every call and initializes the web
        /// tier first.
        /// </summary>
        public static MgMap GetMapByName(string MapName, string sessionId)
        {
            utilityfunctions.InitializeWebTiers();
            MgSiteConnection m_mgSiteConnection = new MgSiteConnection();
            m_mgSiteConnection.Open(new MgUserInformation(sessionId));

            MgResourceService resSvc = (MgResourceService)m_mgSiteConnection.CreateService(MgServiceType.ResourceService);
            MgFeatureService ftrSvc = (MgFeatureService)m_mgSiteConnection.CreateService(MgServiceType.FeatureService);

            MgMap currentMap = new MgMap();
            currentMap.Open(resSvc, MapName);
            return currentMap;
        }
        private void OutputReaderContent(HttpResponse response, MgByteReader byteReader)
        {
            //copy the byteReader to a memory stream
            //and write the bytes to the Response stream
            //
            MemoryStream memStream = new MemoryStream();
            byte[] bytesRead = new byte[1024];
            int numRead = byteReader.Read(bytesRead, 1024);
            while (numRead > 0)
            {
                memStream.Write(bytesRead, 0, numRead);
                // Reading stops when Read returns 0, which marks the end of the reader.
                numRead = byteReader.Read(bytesRead, 1024);
            }
            //appropriately set content type and output the bytes to the client
            response.ContentType = byteReader.GetMimeType();
            byte[] bytes = memStream.ToArray();
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
