/*
 * Base page class with MapGuide helpers shared by several pages. It initializes the web tier from
 * webconfig.ini in the application folder and records that folder in a static field. It also reads
 * request parameters from the form or query string, formats a reader property as text, and finds a
 * layer by name. A private routine copies a MapGuide byte reader into the HTTP response.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SQLite;
using System.Data.SqlClient;
using OSGeo.MapGuide;

namespace GalveNix{
	public class utilityfunctions : System.Web.UI.Page
	{
		/// <summary>
		/// Static, so the value is shared by every page and request in the application domain. It
		/// stays empty until one of the initialize methods runs.
		/// </summary>
		private static string s_basePath = "";
				
		/// <summary>
		/// Has the same effect as InitializeWebTiers; the instance version is for pages derived
		/// from this class.
		/// </summary>
		public void InitializeWebTier()
		{
            s_basePath = System.Web.HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"];
            // The config file is expected directly inside the application's physical path.
            MapGuideApi.MgInitializeWebTier(s_basePath + "webconfig.ini");
        }

        /// <summary>
        /// Static form for code that has the current HttpContext but no instance of this page.
        /// </summary>
        public static void InitializeWebTiers()
        {
            s_basePath = System.Web.HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"];
            MapGuideApi.MgInitializeWebTier(s_basePath + "webconfig.ini");
        }

		/// <summary>
		/// Returns the form collection for POST requests and the query string for any other method.
		/// </summary>
		public NameValueCollection GetRequestParameters()
		{
			NameValueCollection parameters;
			String method = HttpContext.Current.Request.HttpMethod;

			if ("POST" == method)
			{
				//in the post all of the parameters are actually in the 
				//body, not in the URL
				parameters = HttpContext.Current.Request.Form;
			}
			else
			{
				//get case
				parameters = HttpContext.Current.Request.QueryString; 
			}
			return parameters;
		}
		

		/// <summary>
		/// Returns "" until a web tier initialize call has stored the path.
		/// </summary>
		public static String GetBasePath()
        {
			return s_basePath;
		}

		/// <summary>
		/// Missing parameters come back as "" and present ones are trimmed, so callers can compare
		/// without null checks.
		/// </summary>
		public static String GetParameter(NameValueCollection parameters, String name)
		{
			String value = parameters[name];
			if( value == null)
			{
				return ""; //return blank instead of null
			}
			else
			{
				//return the value, but trimmed to take out extra spaces
				return value.Trim(); 
			}
		}

        #region general helper function


        #region Feature helper

        /// <summary>
        /// Formats the named property by its reported type. Numeric and boolean values use ToString
        /// in the current culture, unsupported types give a bracketed placeholder, and a type
        /// outside every case returns "".
        /// </summary>
        public static String GetFeaturePropertyValue(MgReader featureReader, String propName)
        {
            String propValue = "";

            //get the type
            int type = featureReader.GetPropertyType(propName);
            switch (type)
            {
                case MgPropertyType.Boolean:
                    propValue = featureReader.GetBoolean(propName).ToString();
                    break;
                case MgPropertyType.Byte:
                    propValue = featureReader.GetByte(propName).ToString();
                    break;
                case MgPropertyType.Single:
                    propValue = featureReader.GetSingle(propName).ToString();
                    break;
                case MgPropertyType.Double:
                    propValue = featureReader.GetDouble(propName).ToString();
                    break;
                case MgPropertyType.Int16:
                    propValue = featureReader.GetInt16(propName).ToString();
                    break;
                case MgPropertyType.Int32:
                    propValue = featureReader.GetInt32(propName).ToString();
                    break;
                case MgPropertyType.Int64:
                    propValue = featureReader.GetInt64(propName).ToString();
                    break;
                case MgPropertyType.String:
                    propValue = featureReader.GetString(propName);
                    break;
                case MgPropertyType.Null:
                case MgPropertyType.DateTime:
                case MgPropertyType.Blob:
                case MgPropertyType.Clob:
                case MgPropertyType.Feature:
                case MgPropertyType.Geometry:
                case MgPropertyType.Raster:
                    propValue = "[unsupported data type]";
                    break;
            }

            return propValue;
        }

        #endregion

        /// <summary>
        /// Scans the layers in order and returns the first whose name matches exactly, with case
        /// counting. It returns null when none matches.
        /// </summary>
        public static MgLayer GetLayerByName(MgMap map, string layerName)
        {
            MgLayer layer = null;
            for (int i = 0; i < map.GetLayers().GetCount(); i++)
            {
                MgLayer l = (MgLayer)map.GetLayers().GetItem(i);
                if (l.GetName().Equals(layerName))
                {
                    layer = l;
                    break;
                }
            }
            return layer;
        }
       

        #endregion

        /// <summary>
        /// Buffers the whole reader in memory, 1024 bytes at a time, and then writes it to the
        /// response with the reader's MIME type.
        /// </summary>
        private void OutputReaderContent(HttpResponse response, MgByteReader byteReader)
        {
            MemoryStream memStream = new MemoryStream();
            Byte[] buffer = new Byte[1024];
            // The loop ends when Read returns 0, which marks the end of the reader's content.
            int read = byteReader.Read(buffer, 1024);
            while (read > 0)
            {
                memStream.Write(buffer, 0, read);
                read = byteReader.Read(buffer, 1024);
            }
            response.ContentType = byteReader.GetMimeType();
            Byte[] bytes = memStream.ToArray();
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

	}

}
