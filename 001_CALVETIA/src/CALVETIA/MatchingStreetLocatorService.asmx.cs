using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Web;
using System.Web.Services;
using OSGeo.MapGuide;

namespace CALVETIA
{
    /// <summary>
    /// Street locator web service
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    [System.ComponentModel.ToolboxItem(false)]
    public class MatchingStreetLocatorService : Jayrock.JsonRpc.Web.JsonRpcHandler
    {
        /// <summary>
        /// Set by GetLayerToSearch. SetSelect passes featureService on to the selection helpers
        /// after that call.
        /// </summary>
        MgSiteConnection conn;
        MgFeatureService featureService;
        MgResourceService resourceService;
        MgMap map;
        MgLayer layer;

        [WebMethod]
        [System.Web.Script.Services.ScriptMethod(
            ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public string selectStreetPoints(string City,string street,string KeyLayer1,string SearchFld1, string KeySession, string KeyMapName, string KeyACProperty)
        {
            string errMsg = string.Empty;
            // Quotes are doubled, but % and _ in the input keep their LIKE wildcard meaning.
            errMsg=SetSelect(KeySession, KeyMapName, KeyLayer1, " STREET LIKE '" + EscapeFilterValue(street) + "'  AND CITYNAME LIKE '" + EscapeFilterValue(City) + "' ", KeyACProperty);
            return errMsg;
         
        }



        protected static string JsonSerialize(object obj)
        {
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Raised from the default limit of 2,097,152 characters so that a large result does
            // not throw during serialization.
            serializer.MaxJsonLength = Int32.MaxValue;
            var json = serializer.Serialize(obj);
            return json;
        }

        // Double the single quotes so a value cannot break out of its filter literal
        private static string EscapeFilterValue(string value)
        {
            // O'Hara becomes O''Hara. Null is passed through, and concatenating it adds nothing to
            // the filter.
            return value == null ? value : value.Replace("'", "''");
        }



        [WebMethod]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat= System.Web.Script.Services.ResponseFormat.Json,
                                                 UseHttpGet = true)]
        public string GetTablesToSearch(string SelectedFilter1, string SelectedFilter2, string SelectedFilter3, string SelectedFilter1val, string SelectedFilter2val, string SelectedFilter3val, string SelectedDrpSearchBy)
        {
            StreetListSelected streelistsel = new StreetListSelected();
            List<Cascadingkeyval> keyvalues = new List<Cascadingkeyval>();

            // Every configured table is returned, with the table name as key and the display name
            // as val. The context is disposed once the rows are copied.
            using (var ent = new ZallavexEntities())
            {
                var qrr = ent.TBL_SearchConfigurator.Select(p => p);

                foreach (var conf in qrr.ToList())
                {
                    Cascadingkeyval keyval = new Cascadingkeyval();
                    keyval.key = conf.TableName;
                    keyval.val = conf.TableHebName;
                    keyvalues.Add(keyval);
                }
            }
            streelistsel.streetlist = keyvalues;
            // Serialized here with Jayrock and returned as a string. GetStreetListByCity instead
            // returns the object for the framework to serialize.
            return Jayrock.Json.Conversion.JsonConvert.ExportToString(streelistsel);
        }




        [WebMethod]
        [System.Web.Script.Services.ScriptMethod(
            ResponseFormat = System.Web.Script.Services.ResponseFormat.Json
          )]
        public StreetListSelected GetTableFieldsByName(string TableName)
        {
            StreetListSelected streelistsel = new StreetListSelected();
            List<Cascadingkeyval> keyvalues = new List<Cascadingkeyval>();

            return streelistsel;
        }




        /// <summary>
        /// Get street list by selected city
        /// </summary>
        /// <param name="City"></param>
        /// <returns></returns>
        [WebMethod]
        [System.Web.Script.Services.ScriptMethod(
            ResponseFormat = System.Web.Script.Services.ResponseFormat.Json
          )]
        public StreetListSelected GetStreetListByCity(string City, string KeyLayer1, string SearchFld1, string KeySession, string KeyMapName, string KeyACProperty)
        {
            StreetListSelected streelistsel = new StreetListSelected();
            List<Cascadingkeyval> keyvalues = new List<Cascadingkeyval>();

            string errMsg = string.Empty;

            InitializeWebTier();
            /*Get the AC list*/
            foreach (var obj in GetAllCompletionList(" NOT STREET NULL  AND CITYNAME LIKE '" + EscapeFilterValue(City) + "'  ", KeyLayer1, SearchFld1, KeySession, KeyMapName).ToList()
                )
            {
                // Key and val are both the street value. The list arrives distinct and sorted, and
                // a lookup failure arrives as one entry holding the exception message.
                Cascadingkeyval keyval = new Cascadingkeyval();
                keyval.key = obj.ToString();
                keyval.val = obj.ToString();
                keyvalues.Add(keyval);

            }
            streelistsel.streetlist = keyvalues;
            return streelistsel;

        }




        private string SetSelect(string KeySession, string KeyMapName, string KeyLayer1, string Filter, string KeyACProperty)
        {
            MgMap map = GetMapByName(KeyMapName, KeySession);
            // Must come before GetMainFeatureSelection, because this call assigns the
            // featureService field that the next lines pass on.
            MgLayer lyr = GetLayerToSearch(KeySession, KeyMapName, KeyLayer1);
            /*first let's get the main selection set by category*/
            string mainidxsel = GetMainFeatureSelection(KeyLayer1, Filter, featureService, map);
            /*second set multiple selection if needed */
            string multiselectXML = GetXmlMultiselectFromFeature(Filter, map, lyr, ref featureService);
            // The result is the selection XML of all features that match the filter.
            return SetSelectedMultiValuesOnMap(multiselectXML, Filter, lyr, ref featureService);
        }


        /// <summary>
        /// Initialize the web tier with the configuration file in the application folder
        /// </summary>
        public void InitializeWebTier()
        {
            // Get the current application path on the server
            string currentPath = System.Web.HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"];
            // Reads webconfig.ini from the application folder itself. quickplotpanel and Utility
            // read it one level up.
            MapGuideApi.MgInitializeWebTier(currentPath + "webconfig.ini");
        }


        // Geting the selecting and loop through the selection set to get the multiple selected valudes and add them this is partial
        // it gets a selected XML and seeks for additional records that where multiple selected
        private string GetXmlMultiselectFromFeature(string Filter, MgMap _map, MgLayer _layer, ref MgFeatureService _featureServ)
        {
            // Create the feature resource id
            MgResourceIdentifier featureResourceId = new MgResourceIdentifier(_layer.GetFeatureSourceId());
            // Create the feature reader
            string m_featClassName = _layer.GetFeatureClassName();
            string m_geomPropName = _layer.GetObjectId();

            // Create the query options - just filter is defined
            MgFeatureQueryOptions queryOptions = new MgFeatureQueryOptions();
            queryOptions.SetFilter(Filter);

            MgFeatureReader featureReader = _featureServ.SelectFeatures(featureResourceId, m_featClassName, queryOptions);
            MgSelection selection = new MgSelection(_map);
            // A count of 0 adds every feature the reader returns, whereas the main selection caps
            // at 20.
            selection.AddFeatures(_layer, featureReader, 0);
            featureReader.Close();
            return selection.ToXml();
        }




        /// <summary>
        /// Set the selection to map
        /// </summary>
        /// <param name="XmlSelected"></param>
        /// <param name="filterq"></param>
        /// <param name="_layer"></param>
        /// <param name="_featureServ"></param>
        /// <returns></returns>
        private string SetSelectedMultiValuesOnMap(String XmlSelected, string filterq, MgLayer _layer, ref MgFeatureService _featureServ)
        {

            // Create the query options - just filter is defined

            MgFeatureQueryOptions queryOptions = new MgFeatureQueryOptions();
            queryOptions.SetFilter(filterq);
            // Create the command
            MgFeatureReader featureReader = _featureServ.SelectFeatures(new MgResourceIdentifier(_layer.FeatureSourceId),
                _layer.FeatureClassName, queryOptions);
            featureReader.Close();

            return XmlSelected;
        }
        /// <summary>
        /// Get all  field values
        /// </summary>
        /// <param name="filtertoseach"></param>
        /// <param name="LayertoSearch"></param>
        /// <param name="Propertytosearch"></param>
        /// <returns></returns>
        // Find the complete list of field values in given filter a filter direct from completion object
        public string[] GetAllCompletionList(string filtertoseach, string LayertoSearch, string Propertytosearch, string sessionIdstr, string MapName)
        {
            // Holds each distinct value once.
            List<string> itemslist = new List<string>();

            try
            {

                // Connect to the server
                MgUserInformation m_userInfo = new MgUserInformation(sessionIdstr);
                MgSiteConnection conn = new MgSiteConnection();
                conn.Open(m_userInfo);

                // Get the resource service
                MgResourceService resourceService = (MgResourceService)conn.CreateService
                    (MgServiceType.ResourceService);

                // Get the feature service
                MgFeatureService featureService = (MgFeatureService)conn.CreateService(MgServiceType.FeatureService);
                // Get the map
                MgMap map = new MgMap();
                map.Open(resourceService, MapName.ToString());

                // Get the layer
                MgLayer layer = (MgLayer)map.GetLayers().GetItem(LayertoSearch);

                // Create the attribute query
                MgFeatureQueryOptions queryOptions = new MgFeatureQueryOptions();
                queryOptions.SetFilter(filtertoseach);

                // Create the command
                MgFeatureReader featureReader = featureService.SelectFeatures(new MgResourceIdentifier(layer.GetFeatureSourceId()),
                    layer.GetFeatureClassName(), queryOptions);

                while (featureReader.ReadNext())
                {
                    // Propertytosearch must name a string property of the layer's feature class.
                    string hebnameorcode = featureReader.GetString(Propertytosearch);
                    //if the item is already in the list don't replicate
                    if (!itemslist.Contains(hebnameorcode))
                        itemslist.Add(hebnameorcode);
                }


                featureReader.Close();
                featureReader.Dispose();
            }
            //Return the first error you encounter 
            catch (Exception e)
            {
                // The message becomes a list entry and is sorted together with any values read
                // before the failure.
                itemslist.Add(e.Message);
            }

            // The default string comparer sorts by the current culture.
            itemslist = itemslist.OrderBy(itm => itm).ToList();
            return itemslist.ToArray();



        }


        /// <summary>
        /// Opens its own connection on each call, separate from the connection that
        /// GetLayerToSearch stores in the fields.
        /// </summary>
        public MgMap GetMapByName(string MapName ,string sessionId)
        {
            // Get the current application path on the server
            string currentPath = System.Web.HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"];

            // Initialize the web tier with the configuration file that is
            // in the web server installation folder
            MapGuideApi.MgInitializeWebTier(currentPath + "webconfig.ini");

            // Connect to the server
            MgUserInformation m_userInfo = new MgUserInformation(sessionId);
            MgSiteConnection m_siteConnection = new MgSiteConnection();
            m_siteConnection.Open(m_userInfo);

            // Get the resource service
            MgResourceService resourceService = (MgResourceService)m_siteConnection.CreateService
                (MgServiceType.ResourceService);

            // Get the feature service
            MgFeatureService featureService = (MgFeatureService)m_siteConnection.CreateService(MgServiceType.FeatureService);

            MgMap map = new MgMap();
            map.Open(resourceService, MapName);
            return map;
        }


        /// <summary>
        /// Find the right layer to search
        /// </summary>
        /// <param name="_sessionid"></param>
        /// <param name="_mapName"></param>
        /// <param name="_layer"></param>
        /// <returns></returns>
        private MgLayer GetLayerToSearch(string _sessionid, string _mapName, string _layer)
        {
            try
            {
                InitializeWebTier();
                // Assigns the conn, resourceService and featureService fields as a side effect,
                // and SetSelect relies on that.
                conn = new MgSiteConnection();
                conn.Open(new MgUserInformation(_sessionid));
                // Get the resource service id to use later for map loading
                resourceService = (MgResourceService)conn.CreateService(MgServiceType.ResourceService);
                // Get the feature service id to use later for zooming to the feature
                featureService = (MgFeatureService)conn.CreateService(MgServiceType.FeatureService);


                MgLayer lyr;
                // Load the map and find the layer by name
                MgMap map = new MgMap();
                map.Open(resourceService, _mapName);
                // "as" yields null when the item is not an MgLayer, and that case is turned into
                // the exception below.
                lyr = map.GetLayers().GetItem(_layer) as MgLayer;
                if (lyr == null)
                {
                    throw new Exception("שכבה לא קיימת.");
                }

                StringCollection selectedPrpts = new StringCollection();

                return lyr;

            }//end of try



            catch (Exception )
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
        }




        /// <summary>
        /// Set the selection set 
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="filter"></param>
        /// <param name="_featureService"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        // by street or building string should work as  following "HEBSTREET LIKE 'aa'  AND BUILDING LIKE 'sa'  " so make an array onparsing by simple space
        private string GetMainFeatureSelection(string layerName, string filter, MgFeatureService _featureService, MgMap map)
        {
            String strSelectionXML = string.Empty;
            // An empty layer name or filter returns an empty string without running a query.
            if (string.IsNullOrEmpty(layerName) || string.IsNullOrEmpty(filter))
                return strSelectionXML;

            // Looked up on the map passed in, which is a different MgMap instance from the one
            // GetLayerToSearch opened.
            MgLayer layer = map.GetLayers().GetItem(layerName) as MgLayer;

            // Create the query options - just filter is defined
            MgFeatureQueryOptions queryOptions = new MgFeatureQueryOptions();
            queryOptions.SetFilter(filter);

            // Create the command
            MgFeatureReader featureReader = _featureService.SelectFeatures(new MgResourceIdentifier(layer.FeatureSourceId),
                layer.FeatureClassName, queryOptions);

            // This selection is not bound to a map, and it holds at most 20 features.
            MgSelection selection = new MgSelection();
            selection.AddFeatures(layer, featureReader, 20);
            strSelectionXML = selection.ToXml();
            featureReader.Close();
            featureReader.Dispose();

            return strSelectionXML;
        }







    }



}
