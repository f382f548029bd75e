/*
 * Lets a user pick one or more values of a configured property of a MapGuide layer from a
 * multi-select list, then highlights the matching features on the map. On first load, Page_Load
 * copies the session id, map name, layer and field names from the request into both Session and
 * ViewState. It also checks whether the autocomplete property is a string and fills the list
 * through GetAllCompletionList. On search, SearchMulti calls DoMultiSearch, which opens the map
 * and layer, joins LIKE clauses for the selected items with OR, and registers a startup script
 * that passes the selection XML to the client function CellClicked. The static GetCompletionList
 * answers autocomplete calls from the same Session keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using OSGeo.MapGuide;
using System.Collections.Specialized;
using System.Configuration;
using System.Text;
using System.Xml;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using AjaxControlToolkit;


namespace CALVETIA.Extensions.SearchInBlock
{
    public partial class _default : utilityfunctions
    {
        /// <summary>
        /// Web config Debug Mode
        /// </summary>
        private bool __debugMode = bool.Parse(ConfigurationManager.AppSettings["DEBUG_MODE"]);
        /// <summary>
        /// Row cap for GetValuesTable. The check there uses a pre-incremented counter, so the value
        /// 0 never matches and no cap applies; a value of 5 stops after the fifth row read.
        /// </summary>
        public int matchLimit = 0;
        public int numCols = 0;
        public string locale = String.Empty;
        public string layerId = String.Empty;
        public string mapName = String.Empty;
        public string filter = String.Empty;
        public string acProperty = String.Empty;
        public string acLayer = String.Empty;
        public string property = String.Empty;
        /*
         * Session recived parameters
         * */
        private string sessionId = String.Empty;
        /*
        * Session recived parameters
        * */
        private const string KeySession = "SESSION";
        /// <summary>
        /// Keys shared by the request, Session and ViewState. The Session copies exist because the
        /// static methods GetCompletionList and checkProperty have no ViewState and can only reach
        /// these values through HttpContext.Current.Session.
        /// </summary>
        private const string KeyMapName = "MAPNAME";
        private const string KeyLayer1 = "LAYER1";
        private const string KeyLayer2 = "LAYER2";
        private const string KeyFilter = "FILTER";
        private const string KeyMatchLimit = "MR";
        private const string KeyProperty = "Property";
        private const string KeyFilterOperation = "FILTER_OPERATOP";
        private const string KeyACLayer = "ACLayer";
        private const string KeyACProperty = "ACProperty";
        private const string KeyIsString = "IsString";
        private const string KeyDistinct = "DISTINCT";

        /// <summary>
        /// Copy of the IdField1 request value, written on first load and read back from ViewState
        /// on each postback.
        /// </summary>
        public string NullFiledVal = String.Empty;
        // Search FILTER LIKE FILTER STREET LIKE A*, CITY LIKE FILTER CITY
        private const string IdField1 = "IdField1"; private const string SearchFld1 = "SearchFld1";
        //State Fields
        private const string IdField2 = "IdField2"; private const string SearchFld2 = "SearchFld2";
        //City Fields

        private MgSiteConnection conn;
        /// <summary>
        /// Set as a side effect of GetLayerToSearch, so DoMultiSearch, GetPrimaryKeyFieldName and
        /// GetPropertiesFields rely on that call having run first in the same request.
        /// </summary>
        private MgFeatureService featureService;
        private MgResourceService resourceService;
        /// <summary>
        /// DoMultiSearch first assigns this from GetMapByName, and GetLayerToSearch then replaces
        /// it with a map opened on its own connection; GetSelectionXml and GetMainFeatureSelection
        /// read whichever instance is current.
        /// </summary>
        private MgMap map;
        /// <summary>
        /// Assigned by DoMultiSearch and read by GetPrimaryKeyFieldName, GetSelectionXml and
        /// GetPropertiesFields.
        /// </summary>
        private MgLayer layer;

        /// <summary>
        /// Separate instance used only to call InitializeWebTier before GetLayerToSearch opens a
        /// site connection.
        /// </summary>
        private utilityfunctions utils = new utilityfunctions();
        /// <summary>
        /// Error flag for the current request, set by ShowError and the catch blocks of
        /// SearchMulti, then cleared again at the end of Page_Load.
        /// </summary>
        private bool _whithError = false;
        public Dictionary<string, string> displayProperties;
        private bool distinct = false;


        #region Overrided methods
        /// <summary>
        /// Runs on every request just before rendering, so the list is rendered as a multi-select
        /// whatever state it was restored with.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.txtCities.Multiple = true;
        }      
        #endregion

       
      
        /// <summary>
        /// UTILITY (LUCKY) METHODS
        /// </summary>
        /// <param name="fieldName"></param>
        public void setfieldSession_viewState(string fieldName)
        {
            string _fieldValue = string.Empty;

            // Reads the value from the query string or form, then stores it under the same key in
            // both ViewState (for postbacks) and Session (for the static page methods).
            _fieldValue = Request[fieldName];
            ViewState.Add(fieldName, _fieldValue);
            Session[fieldName] = _fieldValue;
        }
        /// <summary>
        /// Session is read first and a non-null ViewState entry then overrides it. With Session "A"
        /// and ViewState "B" the result is "B"; with neither present it is the empty string.
        /// </summary>
        public string GetfieldSession_viewState(string fieldName)
        {

            string _fieldValue = string.Empty;
            if (null != Session[fieldName]) { _fieldValue = Session[fieldName].ToString(); }
            if (null != this.ViewState[fieldName]) { _fieldValue = this.ViewState[fieldName].ToString(); }
            return _fieldValue;

        }

        #region PageLoad
        protected void Page_Load(object sender, EventArgs e)
        {

            // Only the first request carries the map parameters in its query string, so they are
            // captured here and restored from ViewState on later postbacks.
            if (!IsPostBack)
            {
                InitializeWebTier();
                #region Session ID
                // The MapGuide session id is needed by every site connection opened later,
                // including the static autocomplete method that reads it from Session.
                sessionId = Request[KeySession];
                Session[KeySession] = sessionId;
                ViewState.Add(KeySession, sessionId);
                #endregion Set Session variables
                #region read MapName
                mapName = Request[KeyMapName];
                Session[KeyMapName] = mapName;
                ViewState.Add(KeyMapName, mapName);
                #endregion

                #region Read User Massage

                // The search button caption comes from the request and is kept in ViewState so
                // each postback can restore it.
                ViewState.Add("UserMassage", Request["UserMassage"]);
                #endregion
                btnSearch.Text = ViewState["UserMassage"].ToString();
                #region Read Search FIELDS From Request and set to View State and Session varable
                setfieldSession_viewState(SearchFld1);
                setfieldSession_viewState(SearchFld2);
                setfieldSession_viewState(IdField1);
                setfieldSession_viewState(IdField2);
                setfieldSession_viewState(KeyLayer1);
                setfieldSession_viewState(KeyLayer2);
                acLayer = Request[KeyACLayer];
                Session[KeyACLayer] = acLayer;
                // Stores IdField1 a second time after the setfieldSession_viewState call above and
                // keeps a copy in NullFiledVal for this request.
                NullFiledVal = Request[IdField1];
                ViewState.Add(IdField1, NullFiledVal);
                Session[IdField1] = NullFiledVal;
                // Falls back to the Property parameter when ACProperty is absent from the request.
                acProperty = Request[KeyACProperty] ?? Request[KeyProperty];
                Session[KeyACProperty] = acProperty;
                // checkProperty reads the session id, map name and ACLayer from Session, so the
                // Session writes above must come first. The call after this region then fills
                // txtCities with every SearchFld1 value of LAYER1 for features with FeatId > 0,
                // sorted.
                bool isPropertyIsString = checkProperty(acProperty);
                // Saved so the static GetCompletionList can decide whether a LIKE filter may be
                // built for the property.
                Session[KeyIsString] = isPropertyIsString;
                #endregion

                // get stret names to drop down
                AdddrpMulti(
                    GetAllCompletionList(" FeatId > 0 ",  // WHERE PART
                                         GetfieldSession_viewState(KeyLayer1),  // LAYER NAME
                                         GetfieldSession_viewState(SearchFld1),// PROPERTY NAME
                                         GetfieldSession_viewState(KeySession),// SESSION ID
                                         GetfieldSession_viewState(KeyMapName))  // MAP NAME
                                         , ref txtCities, "");


            }
            // when post back read values from view state .
            else
            {
                // On postback these entries must exist in ViewState from the first load, because
                // ToString is called on them directly.
                sessionId = ViewState[KeySession].ToString();
                mapName = ViewState[KeyMapName].ToString();
                btnSearch.Text = ViewState["UserMassage"].ToString();
                NullFiledVal = ViewState[IdField1].ToString();
            }



            // Page_Load runs before button click handlers, so the error panel is hidden here first
            // and SearchMulti shows it again if its search fails.
            if (!_whithError) _ErrorMessage.Visible = false;
            _whithError = false;


        }
        #endregion Page Load


        #region Methods

        /// <summary>
        /// Get the default field and value mapping for the layer, so we can automatically fill the
        /// attribute fields
        /// </summary>
        /// <param name="columnCollection">Dictionry<fieldName, Value></param>
        private void GetPropertiesFields(Dictionary<string, string> columnCollection)
        {
            //get the default name and value collection 
            MgByteReader reader = resourceService.GetResourceContent(layer.LayerDefinition);
            // The layer definition is fetched as XML text, and its PropertyMapping elements supply
            // the display name and value pairs.
            string layerProperties = reader.ToString();
            reader.Dispose();

            //parse the document
            XmlDocument document = new XmlDocument();
            document.LoadXml(layerProperties);
            XmlNodeList list = document.GetElementsByTagName("PropertyMapping");

            //enumerate the nods to extract the names and the values
            string key;
            string value;
            foreach (XmlNode node in list)
            {
                key = node.SelectSingleNode("Name").InnerText;
                value = node.SelectSingleNode("Value").InnerText;
                // Dictionary.Add throws ArgumentException when two PropertyMapping entries share a
                // Name.
                columnCollection.Add(key, value);
            }
        }

        /// <summary>
        /// Returns the primary keys of the given layer
        /// </summary>
        private string[] GetPrimaryKeyFieldName()
        {
            // Takes the part before the colon of a "Schema:Class" name, for example
            // "Default:Streets" gives "Default", and describes that schema.
            string featureClass = layer.FeatureClassName.Split(':')[0];
            MgFeatureSchemaCollection schema = featureService.DescribeSchema(new MgResourceIdentifier(layer.FeatureSourceId), featureClass);
            XmlDocument document = new XmlDocument();
            document.LoadXml(featureService.SchemaToXml(schema));
            XmlNamespaceManager manager = new XmlNamespaceManager(document.NameTable);
            manager.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");

            // Only the first xs:key element of the schema XML is used; its xs:field children name
            // the primary key properties.
            XmlNodeList list = document.GetElementsByTagName("xs:key");
            XmlNodeList nodes = list[0].SelectNodes("xs:field", manager);
            List<string> keys = new List<string>();
            foreach (XmlNode node in nodes)
            {
                // Each field's xpath attribute holds a key property name, for example "FeatId".
                keys.Add(node.Attributes["xpath"].Value);
            }

            return keys.ToArray();
        }

        /// <summary>
        /// Extracts data from the given reader and create a HTML table with the results
        /// </summary>
        /// <param name="reader">the data source</param>
        /// <param name="columnsCollection">columns names</param>
        private string GetValuesTable(MgFeatureReader reader, Dictionary<string, string> columnsCollection)
        {
            // get the default primary key
            string[] keys = GetPrimaryKeyFieldName();

            StringBuilder tableBuilder = new StringBuilder();
            tableBuilder.AppendLine("<tbody>");

            //Enumerate the results and create a table to display them
            bool zebraColor = true;
            int rowCounter = 0;
            bool dataFound = false;
            List<string> distinctList = new List<string>();
            while (reader.ReadNext())
            {
                dataFound = true;
                bool nodataRow = true;
                StringBuilder rowBuilder = new StringBuilder();
                // Rows alternate between the classes resultRow0 and resultRow1 for zebra striping.
                rowBuilder.AppendLine(String.Format("<tr class='resultRow{0}'>", zebraColor ? "0" : "1"));
                zebraColor = !zebraColor;

                int colCounter = 0;
                string value;
                foreach (KeyValuePair<string, string> key in columnsCollection)
                {
                    value = String.Empty;
                    try
                    {
                        value = GetPropertyValue(reader, key.Key);
                        // When DISTINCT is true in ViewState, a value already seen in any column
                        // of any earlier row is skipped. Every value is added to the list whether
                        // or not it is shown.
                        if ((bool)this.ViewState[KeyDistinct] && distinctList.Contains(value)) { continue; }
                        distinctList.Add(value);
                        // Empty values produce no cell and do not advance colCounter, so cell ids
                        // stay consecutive among the cells actually written.
                        if (!String.IsNullOrEmpty(value))
                        {
                            // The cell id is "row:column", for example "2:0". The click handler
                            // receives the encoded selection XML for the row's feature, built from
                            // its primary key values.
                            rowBuilder.AppendFormat(@"<td id='{1}:{2}' onclick=""CellClicked('{3}')"">{0}</td>", value, rowCounter, colCounter++, GetSelectionXml(reader, keys));
                            nodataRow = false;
                        }
                        // dispaly Cell values
                    }
                    catch
                    {
                        throw;
                    }
                }

                rowBuilder.AppendLine("</tr>");
                // coombine nodata
                if (!nodataRow)
                    tableBuilder.Append(rowBuilder.ToString());
                // rowCounter counts every row read, including rows that produced no cells, so such
                // rows still count against matchLimit.
                if (++rowCounter == matchLimit) break;

            }
            tableBuilder.AppendLine("</tbody>");
            // Only a reader with no rows at all raises the doSearchException. Rows whose cells
            // were all empty still count as data found.
            if (!dataFound) throw new doSearchException("אין תוצאות");



            return tableBuilder.ToString();
        }

        /// <summary>
        /// Creates a FeatureSet fragment with the feature that the Id is given
        /// </summary>
        /// <param name="Id"></param>
        private string GetSelectionXml(MgFeatureReader reader, string[] keys)
        {
            // The selection is bound to the page's map field, so this must run after the map has
            // been opened.
            MgSelection selection = new MgSelection(this.map);
            MgPropertyCollection collection = new MgPropertyCollection();

            // Fill the primary key collection
            for (int i = 0; i < keys.Length; i++)
            {
                // Key types other than the six handled here add nothing to the collection, so such
                // a key is left out of the feature id.
                switch (reader.GetPropertyType(keys[i]))
                {
                    case MgPropertyType.Int32:
                        collection.Add(new MgInt32Property(keys[i], reader.GetInt32(keys[i])));
                        break;
                    case MgPropertyType.String:
                        collection.Add(new MgStringProperty(keys[i], reader.GetString(keys[i])));
                        break;
                    case MgPropertyType.Int64:
                        collection.Add(new MgInt64Property(keys[i], reader.GetInt64(keys[i])));
                        break;
                    case MgPropertyType.Double:
                        collection.Add(new MgDoubleProperty(keys[i], reader.GetDouble(keys[i])));
                        break;
                    case MgPropertyType.Single:
                        collection.Add(new MgSingleProperty(keys[i], reader.GetSingle(keys[i])));
                        break;
                    case MgPropertyType.DateTime:
                        collection.Add(new MgDateTimeProperty(keys[i], reader.GetDateTime(keys[i])));
                        break;
                }
            }

            //select the feature so it will be highlighted
            selection.AddFeatureIds(this.layer, this.layer.FeatureClassName, collection);

            // HTML encoding keeps the quotes and angle brackets of the XML intact inside the
            // onclick attribute.
            return HttpUtility.HtmlEncode(selection.ToXml());
        }
        #endregion

        #region Functions/Methods
        /// <summary>
        /// error with Input.
        /// </summary>
        /// <param name="message"></param>
        private void ShowError(string message)
        {
            // Sets the flag so Page_Load's reset does not hide the message, replaces any earlier
            // message with a single label, and hides the results.
            _whithError = true;
            _ErrorMessage.Visible = true;
            _ErrorMessage.Controls.Clear();
            _ErrorMessage.Controls.Add(new Label() { Text = message, CssClass = "doErrorMessage" });
            ResultPanel.Visible = false;
        }
        /// <summary>
        /// Add values to listControl from Values
        /// </summary>
        /// <param name="Values">string[] to use for adding items to drop down </param>
        /// <param name="listControl">dropdownlist to add values to</param>
        /// <param name="drpid">string name of dropdown list. not in use </param>
        private void AdddrpMulti(string[] Values, ref HtmlSelect listControl, string drpid)
        {

            // Each value becomes both the text and the value of an option. Existing options are
            // not cleared, so a second call would append duplicates.
            foreach (string item in Values)
            {
                var listItem = new ListItem();
                listItem.Text = item;
                listItem.Value = item;

                listControl.Items.Add(listItem);

            }

        }
        /// <summary>
        /// Get all Options from a Select/dropdown list
        /// </summary>
        /// <param name="ControlToSearch">Full Multi Select (dropdownlist)</param>
        /// <returns>a dctionary filled with the controll value and is selected attribute.GetFieldValue(SearchFld)</returns>
        private StringCollection GetSelectedValuesOfSelect(HtmlSelect ControlToSearch)
        {
            // Produces one filter clause per selected option, keeping the order of the options.
            System.Collections.Specialized.StringCollection valuestoFilter = new System.Collections.Specialized.StringCollection();
            foreach (ListItem item in ControlToSearch.Items)
            {


                if (item.Selected)
                {
                    // Builds " FIELD LIKE 'value' " with single quotes doubled, so O'Neil becomes
                    // 'O''Neil'. No wildcards are added, so each clause matches the option text as
                    // written.
                    string _filter = " " + GetfieldSession_viewState(SearchFld1) + " LIKE '" + (item.Text ?? string.Empty).Replace("'", "''") + "' ";
                    valuestoFilter.Add(_filter);
                }
            }



            return valuestoFilter;
        }

        /// <summary>
        /// Joins the clauses with the operator between them. Three clauses a, b, c with "OR" give
        /// "a OR b OR c"; one clause is returned unchanged and an empty collection gives an empty
        /// string.
        /// </summary>
        private string SearchFilterBuilder(StringCollection valuestoFilter, string Operator)
        {
            string retFilter = string.Empty;
            int i = 0;
            foreach (string item in valuestoFilter)
            {
                i++;
                // The last item gets no trailing operator, which is why the running count is
                // compared with the collection size.
                if (i == valuestoFilter.Count)
                {
                    retFilter = retFilter + item;
                }
                else
                {


                    retFilter = retFilter + item + " " + Operator + " ";
                }

            }

            return retFilter;
        }
        /// <summary>
        /// Get the Layer To Search 
        /// </summary>
        /// <param name="_sessionid">MapGuide Session </param>
        /// <param name="_mapName"> MapGuide Map </param>
        /// <param name="_layer"> MapGuide Layer </param>
        /// <returns></returns>
        private MgLayer GetLayerToSearch(string _sessionid, string _mapName, string _layer)
        {

            try
            {
                // The web tier must be initialised before a site connection can be opened.
                utils.InitializeWebTier();

                // Besides returning the layer, this replaces the page's conn, resourceService,
                // featureService and map fields, which later calls in the same request rely on.
                conn = new MgSiteConnection();

                conn.Open(new MgUserInformation(_sessionid));

                resourceService = conn.CreateService(MgServiceType.ResourceService) as MgResourceService;
                featureService = conn.CreateService(MgServiceType.FeatureService) as MgFeatureService;

                map = new MgMap();
                map.Open(resourceService, _mapName);


                MgLayer layer = map.GetLayers().GetItem(_layer) as MgLayer;

                // A null result from the as cast raises a doSearchException whose message
                // ShowError displays.
                if (null == layer)
                {
                    throw new doSearchException("שכבה לא קיימת.");

                }

                return layer;

            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// WebSite Serach implementation - LIKE OPERATOR. 
        /// </summary>
        /// <param name="controlToSearch"></param>
        private void DoMultiSearch(ref HtmlSelect controlToSearch)
        {

            // The map from GetMapByName is replaced by the one GetLayerToSearch opens on the next
            // line.
            map = GetMapByName(GetfieldSession_viewState(KeyMapName), GetfieldSession_viewState(KeySession));

            layer = GetLayerToSearch(GetfieldSession_viewState(KeySession), GetfieldSession_viewState(KeyMapName), GetfieldSession_viewState(KeyLayer1));

            // Checks that SearchFld1 is a property of the layer's class before the name is placed
            // into a filter, and raises the generic query error otherwise.
            if (!IsLayerProperty(featureService, layer, GetfieldSession_viewState(SearchFld1)))
                throw new doSearchException("שגיאה, אנא וודא תקינות שאילתא.");

            // Each selected option becomes a LIKE clause, and the clauses are joined with OR so
            // features matching any selected value are returned.
            string multiFilter = SearchFilterBuilder(GetSelectedValuesOfSelect(controlToSearch), "OR");

            string filterSelection = GetMainFeatureSelection(GetfieldSession_viewState(KeyLayer1), multiFilter, featureService);
            // The selection XML is built first and then handed to SetSelectedMultiValuesOnMap,
            // which sends it to the browser.
            SetSelectedMultiValuesOnMap(GetXmlMultiselectFromFeature(multiFilter, map, layer, ref featureService), multiFilter, layer, ref featureService);
        }
        /// <summary>
        /// Ruun Query to get features to select  
        /// </summary>
        /// <param name="Filter">The Filter To Search.</param>
        /// <param name="_map">Map </param>
        /// <param name="_layer">Layer</param>
        /// <param name="_featureServ">r Feature service )</param>
        /// <returns></returns>
        private string GetXmlMultiselectFromFeature(string Filter, MgMap _map, MgLayer _layer, ref MgFeatureService _featureServ)
        {
            MgResourceIdentifier _featureResource = new MgResourceIdentifier(_layer.GetFeatureSourceId());
            string _featureClassName = _layer.GetFeatureClassName();
            string _geomPropertyName = _layer.GetObjectId();

            MgFeatureQueryOptions _query = new MgFeatureQueryOptions();
            _query.SetFilter(Filter);

            // Runs the OR filter against the layer's feature source and class.
            MgFeatureReader _iterator = _featureServ.SelectFeatures(_featureResource, _featureClassName, _query);

            MgSelection _MGMultSelect = new MgSelection(_map);

            // A count of 0 makes MgSelection add every feature the reader returns.
            _MGMultSelect.AddFeatures(_layer, _iterator, 0);
            _iterator.Close();

            return _MGMultSelect.ToXml();
        }
        /// <summary>
        /// Ads multilpe selected values to map.
        /// </summary>
        /// <param name="XmlSelected">Xml selected features.</param>
        /// <param name="filterq">query</param>
        /// <param name="_layer">Layer.</param>
        /// <param name="_featureServ">Fearture service</param>
        private void SetSelectedMultiValuesOnMap(string XmlSelected, string filterq, MgLayer _layer, ref MgFeatureService _featureServ)
        {
            MgFeatureQueryOptions _query = new MgFeatureQueryOptions();
            _query.SetFilter(filterq);

            MgFeatureReader _iterator = _featureServ.SelectFeatures(new MgResourceIdentifier(_layer.FeatureSourceId), _layer.FeatureClassName, _query);
            _iterator.Close();


            // Passes the selection XML as a single-quoted argument to the client function
            // CellClicked when the page loads in the browser.
            string JSScript = string.Format(@"<script language='javascript'>CellClicked('{0}')</script>", XmlSelected);
            // Registering under the fixed key "JSScript2" means at most one such script is emitted
            // per page response.
            ClientScript.RegisterStartupScript(this.GetType(), "JSScript2", JSScript);

        }



        /// <summary>
        /// Search Button
        /// </summary>

        public void SearchMulti(Object sender, EventArgs e)
        {
            // Sets the column count to 1 for this search.
            numCols = 1;

            try
            {
                // txtCities is passed so the current multi-select choices drive the filter.
                DoMultiSearch(ref txtCities);
                StringBuilder resultsBuilder = new StringBuilder();

                // The result panel is shown with an empty text; the selection itself reaches the
                // map through the startup script.
                ResultPanel.Visible = true;
                ResultContainer.Text = resultsBuilder.ToString();
            }
            catch (doSearchException ex)
            {
                // doSearchException messages are meant for users and are always shown as they are.
                _whithError = true;
                ShowError(ex.Message);
            }
            catch (MgException ex)
            {
                _whithError = true;
                // In debug mode the MapGuide message is shown; otherwise a generic query error
                // replaces it. Exceptions of other types are not caught here.
                if (__debugMode)
                    ShowError(ex.Message);
                else
                    ShowError("שגיאה, אנא וודא תקינות שאילתא.");
            }
        }


        /// <summary>
        /// Return a comma delimeted string[]  of Propertytosearch   .
        /// </summary>
        /// <param name="filtertoseach">Filter To Search .</param>
        /// <param name="LayertoSearch">Layer To Search </param>
        /// <param name="Propertytosearch">Property To Search</param>
        /// <param name="sessionIdstr">Session Id</param>
        /// <param name="MapName">Map To Use</param>
        /// <returns></returns>
        public string[] GetDistincList(string filtertoseach, string LayertoSearch, string Propertytosearch, string sessionIdstr, string MapName)
        {

            // Any exception from the connection or query becomes one entry of the returned list
            // instead of propagating.
            System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();

            try
            {

                MgSiteConnection _siteConn = new MgSiteConnection();

                _siteConn.Open(new MgUserInformation(sessionIdstr));

                MgResourceService _resServ = _siteConn.CreateService(MgServiceType.ResourceService) as MgResourceService;
                MgFeatureService _featureServ = _siteConn.CreateService(MgServiceType.FeatureService) as MgFeatureService;

                MgMap _map = new MgMap();

                _map.Open(_resServ, MapName);

                MgLayer _layer = (MgLayer)_map.GetLayers().GetItem(LayertoSearch);

                MgFeatureAggregateOptions _query = new MgFeatureAggregateOptions();

                // The aggregate selects distinct values of the STREET property only, filtered by
                // the given where clause; the loop then reads Propertytosearch from each row.
                _query.SelectDistinct(true);
                _query.AddFeatureProperty("STREET");

                _query.SetFilter(filtertoseach);


                MgDataReader _iterator = _featureServ.SelectAggregate(new MgResourceIdentifier(_layer.GetFeatureSourceId()), _layer.GetFeatureClassName(),
                     _query);

                while (_iterator.ReadNext())
                {

                    string PropertyValue = _iterator.GetString(Propertytosearch);

                    items.Add(PropertyValue);

                }


                _iterator.Close();
                _iterator.Dispose();
            }
            catch (Exception ex)
            {
               // The error text is sorted together with any values already collected.
               items.Add(ex.Message);
            }
            // OrderBy uses the current culture's string comparison.
            items = items.OrderBy(k => k).ToList();
            return items.ToArray();

        }

        /// <summary>
        /// Return a comma delimeted string[]  of Propertytosearch   .
        /// </summary>
        /// <param name="filtertoseach">Filter To Search .</param>
        /// <param name="LayertoSearch">Layer To Search </param>
        /// <param name="Propertytosearch">Property To Search</param>
        /// <param name="sessionIdstr">Session Id</param>
        /// <param name="MapName">Map To Use</param>
        /// <returns></returns>
        public string[] GetAllCompletionList(string filtertoseach, string LayertoSearch, string Propertytosearch, string sessionIdstr, string MapName)
        {

            // Same flow as GetDistincList but without DISTINCT, so a value shared by several
            // features appears once per feature.
            System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();

            try
            {

                MgSiteConnection _siteConn = new MgSiteConnection();

                _siteConn.Open(new MgUserInformation(sessionIdstr));

                MgResourceService _resServ = _siteConn.CreateService(MgServiceType.ResourceService) as MgResourceService;
                MgFeatureService _featureServ = _siteConn.CreateService(MgServiceType.FeatureService) as MgFeatureService;

                MgMap _map = new MgMap();

                _map.Open(_resServ, MapName);

                // The direct cast throws when the item is not an MgLayer, and the catch below
                // turns that into a list entry.
                MgLayer _layer = (MgLayer)_map.GetLayers().GetItem(LayertoSearch);

                MgFeatureQueryOptions _query = new MgFeatureQueryOptions();

                // Page_Load passes " FeatId > 0 " here, selecting every feature with a positive
                // FeatId.
                _query.SetFilter(filtertoseach);


                MgFeatureReader _iterator = _featureServ.SelectFeatures(new MgResourceIdentifier(_layer.GetFeatureSourceId()), _layer.GetFeatureClassName(),
                     _query);

                while (_iterator.ReadNext())
                {

                    string PropertyValue = _iterator.GetString(Propertytosearch);

                    items.Add(PropertyValue);

                }


                _iterator.Close();
                _iterator.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure, including GetString on a non-string property, ends the loop and
                // adds its message as an entry.
                items.Add(ex.Message);
            }

            items = items.OrderBy(k => k).ToList();
            return items.ToArray();

        }
        /// <summary>
        /// Static page method called from client script with the autocomplete signature. It has no
        /// page instance, so all state comes from Session.
        /// </summary>
        [WebMethod]
        [ScriptMethod]
        public static string[] GetCompletionList(string prefixText, int count, string contextKey)
        {

            // These reads sit outside the try block, so a missing Session entry throws to the
            // caller instead of becoming a list entry.
            string filterprop = HttpContext.Current.Session[KeyACProperty].ToString();
            bool isfiterpropstring = (bool)HttpContext.Current.Session[KeyIsString];
            // A count of 0 is replaced with 10.
            if (count == 0)
                count = 10;

            System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();

            try
            {

                MgSiteConnection _siteConn = new MgSiteConnection();

                _siteConn.Open(new MgUserInformation(HttpContext.Current.Session[KeySession].ToString()));

                MgResourceService _resServ = _siteConn.CreateService(MgServiceType.ResourceService) as MgResourceService;
                MgFeatureService _featureServ = _siteConn.CreateService(MgServiceType.FeatureService) as MgFeatureService;

                MgMap _map = new MgMap();

                _map.Open(_resServ, HttpContext.Current.Session[KeyMapName].ToString());

                MgLayer _layer = (MgLayer)_map.GetLayers().GetItem(HttpContext.Current.Session[KeyACLayer].ToString());

                MgFeatureQueryOptions _query = new MgFeatureQueryOptions();
                string filtertoseach = string.Empty;
                // The LIKE filter is used only when the property is a string and exists on the
                // layer's class; otherwise the filter stays empty and every feature is read.
                // Prefix "Ab" gives "NAME LIKE '%Ab%'" for property NAME.
                if (isfiterpropstring && IsLayerProperty(_featureServ, _layer, filterprop))
                    filtertoseach = string.Format("{0} LIKE '%{1}%'", filterprop, (prefixText ?? string.Empty).Replace("'", "''"));

                _query.SetFilter(filtertoseach);


                MgFeatureReader _iterator = _featureServ.SelectFeatures(new MgResourceIdentifier(_layer.GetFeatureSourceId()), _layer.GetFeatureClassName(),
                     _query);

                while (_iterator.ReadNext())
                {

                    // GetPropertyValue converts any type to text and returns an empty string for
                    // null, so non-string properties can still be compared.
                    string PropertyValue = GetPropertyValue(_iterator, filterprop);
                    // The LIKE clause matches anywhere in the text, and this check keeps only
                    // values that begin with the prefix. "Main Ab St" passes the filter for "Ab"
                    // but is dropped here. Duplicates are kept out.
                    if (PropertyValue.StartsWith(prefixText))
                        if (!items.Contains(PropertyValue))
                            items.Add(PropertyValue);

                    // Reading stops once count distinct values are collected, for example 10 with
                    // the default.
                    if (items.Count >= count)
                        break;

                }


                _iterator.Close();
                _iterator.Dispose();
            }
            catch (Exception ex)
            {
                items.Add(ex.Message);
            }

            // Sorting happens after the cutoff, so the result is the first matches in reader
            // order, then sorted.
            items = items.OrderBy(k => k).ToList();
            return items.ToArray();
        }

        private static bool IsLayerProperty(MgFeatureService featureServ, MgLayer layer, string propertyName)
        {
            // An empty name can never match, so it returns false without querying the server.
            if (string.IsNullOrEmpty(propertyName)) return false;
            string[] classParts = layer.GetFeatureClassName().Split(':');
            // "Schema:Class" is split into the schema "Schema" and the class "Class"; a name with
            // no colon uses an empty schema and the whole name as the class.
            MgClassDefinition classDef = featureServ.GetClassDefinition(new MgResourceIdentifier(layer.GetFeatureSourceId()), classParts.Length > 1 ? classParts[0] : string.Empty, classParts[classParts.Length - 1]);
            return classDef.GetProperties().Contains(propertyName);
        }

        private static string GetPropertyValue(MgFeatureReader reader, string propertyName)
        {

            string retVal = string.Empty;
            // Null values become the empty string before any typed getter is called.
            if (reader.IsNull(propertyName))
                return retVal;

            // Numbers and dates are formatted with the current culture. Blob, Clob, Feature,
            // Geometry and Raster values give an empty string.
            switch (reader.GetPropertyType(propertyName))
            {
                case MgPropertyType.Boolean:
                    retVal = reader.GetBoolean(propertyName).ToString();
                    break;
                case MgPropertyType.Byte:
                    retVal = reader.GetByte(propertyName).ToString();
                    break;
                case MgPropertyType.Single:
                    retVal = reader.GetSingle(propertyName).ToString();
                    break;
                case MgPropertyType.Double:
                    retVal = reader.GetDouble(propertyName).ToString();
                    break;
                case MgPropertyType.Int16:
                    retVal = reader.GetInt16(propertyName).ToString();
                    break;
                case MgPropertyType.Int32:
                    retVal = reader.GetInt32(propertyName).ToString();
                    break;
                case MgPropertyType.Int64:
                    retVal = reader.GetInt64(propertyName).ToString();
                    break;
                case MgPropertyType.String:
                    retVal = reader.GetString(propertyName);
                    break;
                case MgPropertyType.DateTime:
                    retVal = reader.GetDateTime(propertyName).ToString();
                    break;
                case MgPropertyType.Null:
                    break;
                case MgPropertyType.Blob:
                    break;
                case MgPropertyType.Clob:
                    break;
                case MgPropertyType.Feature:
                    break;
                case MgPropertyType.Geometry:

                    break;
                case MgPropertyType.Raster:

                    break;

            }


            return retVal;


        }


        private static bool checkProperty(string property, string layerName)
        {
            // Any failure in the lookup falls through to return false, which makes
            // GetCompletionList skip its LIKE filter.
            try
            {
                MgSiteConnection _siteConn = new MgSiteConnection();
                _siteConn.Open(new MgUserInformation(HttpContext.Current.Session[KeySession].ToString()));

                MgResourceService _resServ = _siteConn.CreateService(MgServiceType.ResourceService) as MgResourceService;
                MgFeatureService _featureServ = _siteConn.CreateService(MgServiceType.FeatureService) as MgFeatureService;

                MgMap _map = new MgMap();
                _map.Open(_resServ, HttpContext.Current.Session[KeyMapName].ToString());

                MgLayer _layer = (MgLayer)_map.GetLayers().GetItem(layerName);

                // Creates a feature query options to define what features should be returned by a query...
                MgFeatureQueryOptions _query = new MgFeatureQueryOptions();
                // Only the named property is requested, and only for the feature with FeatId 1,
                // which is enough to read its type.
                _query.AddFeatureProperty(property);
                _query.SetFilter(string.Format("FeatId=1", property, "NAME"));


                MgFeatureReader _iterator = _featureServ.SelectFeatures(new MgResourceIdentifier(_layer.GetFeatureSourceId()), _layer.GetFeatureClassName(),
                     _query);


                // The type is taken from the row read here, after the single ReadNext call.
                _iterator.ReadNext();

                int isproptype = _iterator.GetPropertyType(property);


                return isproptype == MgPropertyType.String;


            }
            catch (Exception)
            {


            }
            return false;


        }

        /// <summary>
        /// Uses the layer stored under ACLayer in Session, so Page_Load must store it before
        /// calling this overload.
        /// </summary>
        private static bool checkProperty(string property)
        {

            return checkProperty(property, HttpContext.Current.Session[KeyACLayer].ToString());

        }

        private string GetMainFeatureSelection(string layerName, string filter, MgFeatureService _featureService)
        {
            string selection = string.Empty;

            // Returns an empty string when either the layer name or the filter is empty.
            if (string.IsNullOrEmpty(layerName) || string.IsNullOrEmpty(filter)) return selection;

            // Reads the layer from the page's map field, so the map must already be opened.
            MgLayer layer = map.GetLayers().GetItem(layerName) as MgLayer;
            MgFeatureQueryOptions queryOptions = new MgFeatureQueryOptions();
            queryOptions.SetFilter(filter);
            MgFeatureReader reader = _featureService.SelectFeatures(new MgResourceIdentifier(layer.FeatureSourceId), layer.FeatureClassName, queryOptions);
            MgSelection mgSelection = new MgSelection();
            // At most 20 matching features are added to the selection XML.
            mgSelection.AddFeatures(layer, reader, 20);

            selection = mgSelection.ToXml();
            reader.Close();
            reader.Dispose();
            return selection;
        }


        #endregion
    }

}
