/*
 * Runs a cascading search page over a MapGuide map. On first load, the session id, map name, layer
 * names and field names from the query string are copied into Session and ViewState, and the
 * txtCities select is filled with the sorted values of one property of the first layer. On
 * postback, SearchMulti builds an OR of LIKE clauses from the selected options and opens the layer
 * through a site connection, which also sets the shared conn, service, map and layer fields. It
 * then turns the matching features into selection XML and hands that XML to the client-side
 * CellClicked through a startup script. Other helpers render feature rows as an HTML table body
 * whose cells carry per-feature selection XML built from the class's key fields, and errors are
 * routed through ShowError.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Collections.Specialized;
using OSGeo.MapGuide;
using System.Xml;
using System.Configuration;
using System.Text;
using System.Linq;
using System.Web.Security;
using System.Web.Services;

namespace CALVETIA.Extensions.SearchInBlock
{
	public partial class Cascade : utilityfunctions
	{

		public const string KeySession = "SESSION";
		public const string KeyMapName = "MAPNAME";
		public const string KeyLayer1 = "LAYER1";
		public const string KeyLayer2 = "LAYER2";
        public const string KeyFilter = "FILTER";

		const string KeyMatchLimit = "MR";
		const string KeyProperty = "Property";
		const string KeyFilterOperation = "FILTER_OPERATOP";
		const string KeyACLayer = "ACLayer";
		public const string KeyACProperty = "ACProperty";
		const string KeyIsString = "IsString";
        const string KeyDistinct = "DISTINCT";

		const string IdField1 = "IdField1";
		public const string SearchFld1 = "SearchFld1";

		const string IdField2 = "IdField2";
		public const string SearchFld2 = "SearchFld2";

		/// <summary>
		/// Read once per page instance; bool.Parse throws if the DEBUG_MODE setting is missing or
		/// is not "true" or "false", so the page cannot be created without it.
		/// </summary>
		bool __debugMode = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["DEBUG_MODE"]);
		public string AppName = "";
		private string sessionId = string.Empty;
		/// <summary>
		/// Checked by GetValuesTable after each row; 0 means no cap, because the pre-incremented
		/// row index starts at 1 and never equals 0.
		/// </summary>
		public int matchLimit = 0;///גבול מקסימאלי של תוצאות
		public int numCols = 0;///ק. כמה עמודות יש בטבלת תוצאות
		public string locale = string.Empty;
		public string layerId = string.Empty;
		public string mapName = string.Empty;
		public string filter = string.Empty;
		public string acProperty = string.Empty;
		public string acLayer = string.Empty;
		public string property = string.Empty;
        /// <summary>
        /// Holds the IdField1 request value; it is stored in ViewState so postbacks can restore it.
        /// </summary>
        public string NullFiledVal = string.Empty;
		private bool distinct = false;
		///Service Objects

		private MgSiteConnection conn;
		/// <summary>
		/// Set by GetLayerToSearch, and read by IsLayerProperty, GetPrimaryKeyFieldName and
		/// GetMainFeatureSelection, so one of those search paths must open the layer first.
		/// </summary>
		private MgFeatureService featureService;
		private MgResourceService resourceService;
		private MgMap map;
		private MgLayer layer;

		///Input Controls & Display Data
		public Dictionary<string, string> displayProperties;

		/// <summary>
		/// A separate instance, used only to call InitializeWebTier before a site connection is
		/// opened in GetLayerToSearch.
		/// </summary>
		utilityfunctions utils = new utilityfunctions();
		/// <summary>
		/// Each request gets a new page instance, so this flag is false when Page_Load runs and the
		/// error panel starts out hidden. Only ShowError, called later from the click handler,
		/// turns the panel back on.
		/// </summary>
		bool _whithError = false;


		/// <summary>
		/// Forces both selects to single selection on every render, whatever the markup says.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			txtCities.Multiple = false;
			txtStreets.Multiple = false;
		}

		/// <summary>
		/// Copies one query-string value into both ViewState and Session under the same key. A
		/// missing parameter stores null, which GetfieldSession_viewState later reads as an empty
		/// string.
		/// </summary>
		public void setfieldSession_viewState(string fieldName)
		{
			string strfield = string.Empty;
			strfield = Request[fieldName];
			ViewState.Add(fieldName, strfield);
			Session[fieldName] = strfield;
		}

		/// <summary>
		/// ViewState is read after Session, so it wins: if Session holds "A" and ViewState holds
		/// "B", the result is "B". If neither holds the key, the result is an empty string.
		/// </summary>
		public string GetfieldSession_viewState(string fieldName)
		{
			string strfield = string.Empty;
			if (null != Session[fieldName])
			{
				strfield = Session[fieldName].ToString();
			}
			if (null != ViewState[fieldName])
			{
				strfield = ViewState[fieldName].ToString();
			}
			return strfield;
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			AppName = ConfigurationManager.AppSettings["appname"];           
			if (!IsPostBack)
			{               
				InitializeWebTier();
                #region load values

				// The session id and map name are written to Session before checkProperty runs
				// below, because that method opens its connection from these Session entries.
				sessionId = Request[KeySession];
				Session[KeySession] = sessionId;
				ViewState.Add(KeySession, sessionId);

				mapName = Request[KeyMapName];
				Session[KeyMapName] = mapName;
				ViewState.Add(KeyMapName, mapName);

                ViewState.Add("UserMassage", Request["UserMassage"]);

				setfieldSession_viewState(SearchFld1);
				setfieldSession_viewState(SearchFld2);
                setfieldSession_viewState(IdField1);
				setfieldSession_viewState(IdField2);
				setfieldSession_viewState(KeyLayer1);
				setfieldSession_viewState(KeyLayer2);

				acLayer = Request[KeyACLayer];
				Session[KeyACLayer] = acLayer;
				NullFiledVal = Request[IdField1];
				ViewState.Add(IdField1, NullFiledVal);
				Session[IdField1] = NullFiledVal;
				// Falls back to the "Property" parameter when no ACProperty parameter is given.
				acProperty = Request[KeyACProperty] ?? Request[KeyProperty];
				Session[KeyACProperty] = acProperty;

				// Also relies on Session[KeyACLayer], set just above; this order has to stay as it
				// is.
				bool isStr = checkProperty(acProperty);
				Session[KeyIsString] = isStr;

                #endregion

				// The " FeatId > 0 " filter takes every feature with a positive id. The SearchFld1
				// value of each one becomes an option, so repeated values give repeated options.
				AdddrpMulti(GetAllCompletionList(" FeatId > 0 ", GetfieldSession_viewState(KeyLayer1), GetfieldSession_viewState(SearchFld1), GetfieldSession_viewState(KeySession), GetfieldSession_viewState(KeyMapName)), ref txtCities, "");
			}
			else
			{
				// Postbacks restore these values from ViewState only; the query string is not read
				// again.
				sessionId = ViewState[KeySession].ToString();
				mapName = ViewState[KeyMapName].ToString();
				NullFiledVal = ViewState[IdField1].ToString();
			}

			if (!_whithError)
			{
				_ErrorMessage.Visible = false;
			}
			_whithError = false;
		}

        #region Protocol

        /// <summary>
        /// Reads the layer definition XML and adds each PropertyMapping Name/Value pair to the
        /// dictionary. Dictionary.Add throws if a Name repeats or is already present.
        /// </summary>
        void GetPropertiesFields(Dictionary<string, string> columnCollection)
        {
            MgByteReader byteReader = resourceService.GetResourceContent(layer.LayerDefinition);
            string strXml = byteReader.ToString();
            byteReader.Dispose();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXml);

            XmlNodeList list = doc.GetElementsByTagName("PropertyMapping");
            string name;
            string value;
            foreach (XmlNode item in list)
            {
                name = item.SelectSingleNode("Name").InnerText;
                value = item.SelectSingleNode("Value").InnerText;

                columnCollection.Add(name, value);
            }

        }

        /// <summary>
        /// Uses the part of the class name before ':' as the schema name, for example "Default"
        /// from "Default:Parcels". It returns the xpath attributes of the fields under the first
        /// xs:key element of the described schema, in document order.
        /// </summary>
        string[] GetPrimaryKeyFieldName()
        {
            string layerClass = layer.FeatureClassName.Split(':')[0];
            MgFeatureSchemaCollection schemaCollection = featureService.DescribeSchema(new MgResourceIdentifier(layer.FeatureSourceId), layerClass);

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(featureService.SchemaToXml(schemaCollection));

            XmlNamespaceManager mgr = new XmlNamespaceManager(xDoc.NameTable);
            mgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
            XmlNodeList listOfKeys = xDoc.GetElementsByTagName("xs:key");
            XmlNodeList list = listOfKeys[0].SelectNodes("xs:field", mgr);

            List<string> keys = new List<string>();

            foreach (XmlNode item in list)
            {
                keys.Add(item.Attributes["xpath"].Value);
            }

            return keys.ToArray();
        }

        /// <summary>
        /// Builds a tbody with one row per feature read and one cell per non-empty column value.
        /// Each cell's onclick passes that feature's selection XML to CellClicked. Throws
        /// doSearchException when the reader yields no rows at all.
        /// </summary>
        string GetValuesTable(MgFeatureReader reader, Dictionary<string, string> columnsCollection)
        {
            string[] keys = GetPrimaryKeyFieldName();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<tbody>");
            bool isEven = true;
            int rowIndex = 0;
            bool hasValues = false;

            List<string> valueOfResult = new List<string>();

            while (reader.ReadNext())
            {
                hasValues = true;

                bool found = true;
                StringBuilder rowSB = new StringBuilder();
                // Row classes start at resultRow0 and flip for every row read, including rows that
                // end up not being written.
                rowSB.AppendLine(string.Format("<tr class='resultRow{0}'>", isEven ? "0" : "1"));

                isEven = !isEven;
                int cellIndex = 0;
                
                foreach (KeyValuePair<string, string> item in columnsCollection)
                {
                    string value = string.Empty;
                    
                    try
                    {
                        value = GetPropertyValue(reader, item.Key);

                        // With the distinct flag, a value already seen anywhere in this result is
                        // skipped, even if it appeared in a different column or row.
                        if ((bool)ViewState[KeyDistinct] && valueOfResult.Contains(value))
                        {
                            continue;
                        }
                        valueOfResult.Add(value);

                        if (!string.IsNullOrEmpty(value))
                        { 
                        // Cell ids take the form "row:cell". The cell index advances only for
                        // cells that are written, so for a row with values "", "X", "Y" the ids
                        // are 0:0 and 0:1.
                        rowSB.AppendFormat("<td id='{1}:{2}' onclick=\"CellClicked('{3}')\">{0}</td>", 
                                            value,
                                            rowIndex, 
                                            cellIndex++,
                                            GetSelectionXml(reader, keys));

                        // A row whose cells were all empty or skipped is dropped whole.
                        found = false;
                        }
                    }
                    catch
                    {
                        throw;
                    }
           
                   
                }

                rowSB.AppendLine("</tr>");
                
                if (!found) 
                    sb.Append(rowSB.ToString());
                
                //Limits ...
                if (++rowIndex == matchLimit)
                {
                    break;
                }
            }

            sb.AppendLine("</tbody>");

            if (!hasValues) throw new doSearchException("אין תוצאות");


            return sb.ToString();
        }

        /// <summary>
        /// Builds an MgSelection holding the current reader row, identified by its key property
        /// values. Key types not handled in the switch are left out of the id collection.
        /// </summary>
        string GetSelectionXml(MgFeatureReader reader, string[] keys)
        {
            MgSelection select = new MgSelection(map);
            MgPropertyCollection properties = new MgPropertyCollection();

            for (int i = 0; i < keys.Length; i++)
            {
                switch (reader.GetPropertyType(keys[i]))
                {
                    case MgPropertyType.Int32:
                        properties.Add(new MgInt32Property(keys[i], reader.GetInt32(keys[i])));
                        break;
                    case MgPropertyType.String:
                        properties.Add(new MgStringProperty(keys[i], reader.GetString(keys[i])));
                        break;
                    case MgPropertyType.Int64:
                        properties.Add(new MgInt64Property(keys[i], reader.GetInt64(keys[i])));
                        break;
                    case MgPropertyType.Double:
                        properties.Add(new MgDoubleProperty(keys[i], reader.GetDouble(keys[i])));
                        break;
                    case MgPropertyType.Single:
                        properties.Add(new MgSingleProperty(keys[i], reader.GetSingle(keys[i])));
                        break;

                    case MgPropertyType.DateTime:
                        properties.Add(new MgDateTimeProperty(keys[i], reader.GetDateTime(keys[i])));
                        break;
                }
            }

            select.AddFeatureIds(layer, layer.FeatureClassName, properties);

            // The XML is HTML-encoded before GetValuesTable places it inside an onclick attribute.
            return HttpUtility.HtmlEncode(select.ToXml());
        }

        #endregion

        /// <summary>
        /// Replaces any earlier error content with a single label and hides the results. Setting
        /// the flag keeps the error state for the rest of the request.
        /// </summary>
        private void ShowError(string message)
		{
			_whithError = true;
			_ErrorMessage.Visible = true;
			_ErrorMessage.Controls.Clear();
			_ErrorMessage.Controls.Add(new System.Web.UI.WebControls.Label()
			{
				Text = message,
				CssClass = "doErrorMessage"
			});
			ResultPanel.Visible = false;
		}

		void AdddrpMulti(string[] Values, ref System.Web.UI.HtmlControls.HtmlSelect listControl, string drpid)
		{
			foreach (string strof in Values)
			{
				ListItem li = new ListItem();
				li.Text = strof;
				li.Value = strof;
				listControl.Items.Add(li);
			}

		}

        /// <summary>
        /// Checks that SearchFld1 is a real property of the layer's class, which needs the layer
        /// and featureService fields to be set already. It then makes one LIKE clause per selected
        /// option, doubling single quotes, so O'Hara becomes 'O''Hara'.
        /// </summary>
        StringCollection GetSelectedValuesOfSelect(System.Web.UI.HtmlControls.HtmlSelect ControlToSearch)
		{
			StringCollection searchValues = new StringCollection();
			string searchField = GetfieldSession_viewState(SearchFld1);
			if (!IsLayerProperty(searchField))
			{
				throw new doSearchException("שדה לא קיים.");
			}
			foreach (ListItem item in ControlToSearch.Items)
			{
				if (item.Selected)
				{
					searchValues.Add(" " + searchField + " LIKE '" + (item.Text ?? string.Empty).Replace("'", "''") + "' ");
				}
			}
			return searchValues;
		}

		/// <summary>
		/// Returns false for a null or empty name. The class name is split on ':': "Default:Roads"
		/// gives schema "Default" and class "Roads", while "Roads" gives an empty schema and class
		/// "Roads".
		/// </summary>
		private bool IsLayerProperty(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName))
				return false;
			string[] parts = layer.FeatureClassName.Split(':');
			string schemaName = parts.Length > 1 ? parts[0] : string.Empty;
			MgClassDefinition classDef = featureService.GetClassDefinition(new MgResourceIdentifier(layer.FeatureSourceId), schemaName, parts[parts.Length - 1]);
			return classDef.GetProperties().IndexOf(propertyName) >= 0;
		}

		/// <summary>
		/// Joins the clauses with the operator between them. For a, b, c and "OR" the result is "a
		/// OR b OR c"; one clause is returned unchanged, and none gives an empty string.
		/// </summary>
		string SearchFilterBuilder(StringCollection valuestoFilter, string Operator)
		{
			string filter = string.Empty;
			int valueIndex = 0;

			foreach (string str in valuestoFilter)
			{
				valueIndex++;
				if (valueIndex == valuestoFilter.Count)
				{
					filter += str;
				}
				else
				{
					filter += str + " " + Operator + " ";
				}
			}

            return filter;
		}

        /// <summary>
        /// Opens a new site connection for the given session id and stores it in conn,
        /// resourceService, featureService and map; later helpers read these stored objects. Throws
        /// doSearchException when the name does not resolve to an MgLayer.
        /// </summary>
        MgLayer GetLayerToSearch(string _sessionid, string _mapName, string _layer)
		{
			try
			{
				utils.InitializeWebTier();
				conn = new MgSiteConnection();
				conn.Open(new MgUserInformation(_sessionid));
				resourceService = conn.CreateService(MgServiceType.ResourceService) as MgResourceService;
				featureService = conn.CreateService(MgServiceType.FeatureService) as MgFeatureService;
				map = new MgMap();
				map.Open(resourceService, _mapName);

				MgLayer layerResult = map.GetLayers().GetItem(_layer) as MgLayer;

				if (layerResult == null)
				{
					throw new doSearchException("שכבה לא קיימת.");
				}

				return layerResult;

			}
			catch (Exception)
			{
				throw;
			}

		}

        /// <summary>
        /// The order of steps matters. GetLayerToSearch replaces the map from GetMapByName and sets
        /// the layer and services that the filter validation and both selections use.
        /// </summary>
        void DoMultiSearch( ref System.Web.UI.HtmlControls.HtmlSelect controlToSearch)
        {
            map = GetMapByName(GetfieldSession_viewState(KeyMapName), GetfieldSession_viewState(KeySession));
		    layer = GetLayerToSearch(GetfieldSession_viewState(KeySession), GetfieldSession_viewState(KeyMapName), GetfieldSession_viewState(KeyLayer1));
		    string selectedFilter = SearchFilterBuilder(GetSelectedValuesOfSelect(controlToSearch), "OR");
		    string xml = GetMainFeatureSelection(GetfieldSession_viewState(KeyLayer1), selectedFilter, featureService);
		    SetSelectedMultiValuesOnMap(GetXmlMultiselectFromFeature(selectedFilter, map, layer, ref featureService), selectedFilter, layer, ref featureService);
        }

		/// <summary>
		/// Selects every feature that matches the filter into a new selection. A count of 0 in
		/// AddFeatures adds all rows the reader returns.
		/// </summary>
		string GetXmlMultiselectFromFeature(string Filter, MgMap _map, MgLayer _layer, ref MgFeatureService _featureServ)
		{
			MgResourceIdentifier featureSourceId = new MgResourceIdentifier(_layer.GetFeatureSourceId());
			string className = _layer.GetFeatureClassName();
			string geometryName = _layer.GetObjectId();

			MgFeatureQueryOptions query = new MgFeatureQueryOptions();
			query.SetFilter(Filter);
			MgFeatureReader featureReader = _featureServ.SelectFeatures(featureSourceId, className, query);

			MgSelection selection = new MgSelection(_map);
            
			selection.AddFeatures(_layer, featureReader, 0);
			featureReader.Close();

			return selection.ToXml();
		}

		/// <summary>
		/// Emits a startup script that passes the selection XML straight into a single-quoted
		/// CellClicked call. The script key "JSScript2" means only one such script is registered
		/// per page.
		/// </summary>
		void SetSelectedMultiValuesOnMap(string XmlSelected, string filterq, MgLayer _layer, ref MgFeatureService _featureServ)
        {
            MgFeatureQueryOptions query = new MgFeatureQueryOptions();
            query.SetFilter(filterq);
            MgFeatureReader featureReader = _featureServ.SelectFeatures(new MgResourceIdentifier(_layer.FeatureSourceId), _layer.FeatureClassName, query);
            featureReader.Close();

            string script = string.Format("<script language='javascript'>CellClicked('{0}')</script>",
                                            XmlSelected);

            ClientScript.RegisterStartupScript(this.GetType(), "JSScript2", script);

        }

        /// <summary>
        /// Hooked to the search postback. Search errors show their own message. MapGuide errors
        /// show the raw message only in debug mode and a generic message otherwise. Any other
        /// exception type is not caught here.
        /// </summary>
        public void SearchMulti(object sender, EventArgs e)
        {            
			numCols = 1;

		    try
		    {
		        DoMultiSearch(ref txtCities);

		        StringBuilder sb = new StringBuilder();
			    ResultPanel.Visible = true;

			ResultContainer.Text = sb.ToString();
            }
		    catch (doSearchException ex)
		    {
		        _whithError = true;
		        ShowError(ex.Message);
		    }
		    catch (MgException ex)
		    {
		        _whithError = true;
                if (__debugMode)
                    ShowError(ex.Message);
                else
                    ShowError("שגיאה, אנא וודא תקינות שאילתא.");
		    }

		}

		/// <summary>
		/// Uses its own local connection, map and layer, so it does not change the page's shared
		/// fields. GetString is called on every matching feature. If any step throws, the exception
		/// message is added to the list as an item, after the values read so far. The list is then
		/// sorted with the default string comparer.
		/// </summary>
		public string[] GetAllCompletionList(string filtertoseach, string LayertoSearch, string Propertytosearch, string sessionIdstr, string MapName)
		{

			List<string> ValuesSuggestion = new List<string>();

			MgSiteConnection conn;
			MgResourceService resourceSrvc;
			MgFeatureService featureSrvc;
			MgMap map;
			MgLayer layer;
			MgFeatureQueryOptions queryOptions;
			MgFeatureReader reader;

			string resulttosearchfortable;



            try
            {
                conn = new MgSiteConnection();
                conn.Open(new MgUserInformation(sessionIdstr));
                resourceSrvc = conn.CreateService(MgServiceType.ResourceService) as MgResourceService;
                featureSrvc = conn.CreateService(MgServiceType.FeatureService) as MgFeatureService;

                map = new MgMap();
                map.Open(resourceSrvc, MapName);

                layer = (MgLayer)map.GetLayers().GetItem(LayertoSearch);


                queryOptions = new MgFeatureQueryOptions();
                queryOptions.SetFilter(filtertoseach);

                reader = featureSrvc.SelectFeatures(new MgResourceIdentifier(layer.GetFeatureSourceId()), layer.GetFeatureClassName(), queryOptions);


                while (reader.ReadNext())
                {
                    resulttosearchfortable = reader.GetString(Propertytosearch);

                    ValuesSuggestion.Add(resulttosearchfortable);

                }
                reader.Close();
                reader.Dispose();
            }
            catch (Exception ex)
            {
                ValuesSuggestion.Add(ex.Message);
            }

			return ValuesSuggestion.OrderBy(k => k).ToArray();
		}

		[WebMethod, System.Web.Script.Services.ScriptMethod]
		static string GetPropertyValue(MgFeatureReader reader, string propertyName)
		{
            string res = string.Empty;

			// Null values give an empty string. Numbers and dates are formatted with the current
			// culture, and blob, geometry, raster, feature and other types also give an empty
			// string.
			if (reader.IsNull(propertyName)) return res;

			switch (reader.GetPropertyType(propertyName))
			{
				case MgPropertyType.Boolean:
					res = reader.GetBoolean(propertyName).ToString();
					break;
				case MgPropertyType.Byte:
					res = reader.GetByte(propertyName).ToString();
					break;
				case MgPropertyType.Single:
					res = reader.GetSingle(propertyName).ToString();
					break;
				case MgPropertyType.Double:
					res = reader.GetDouble(propertyName).ToString();
					break;
				case MgPropertyType.Int16:
					res = reader.GetInt16(propertyName).ToString();
					break;
				case MgPropertyType.Int32:
					res = reader.GetInt32(propertyName).ToString();
					break;
				case MgPropertyType.Int64:
					res = reader.GetInt64(propertyName).ToString();
					break;
				case MgPropertyType.String:
					res = reader.GetString(propertyName);
					break;
				case MgPropertyType.DateTime:
					res = reader.GetDateTime(propertyName).ToString();
					break;
				case MgPropertyType.Null:
					break;
				case MgPropertyType.Blob:
					break;
				case MgPropertyType.Raster:
					break;
				case MgPropertyType.Clob:
					break;
				case MgPropertyType.Feature:
					break;
				case MgPropertyType.Geometry:
					break;
				default:
					break;
			}

			return res;
		}

		/// <summary>
		/// Opens a connection from the session id and map name in Session and reads only the given
		/// property from the feature whose FeatId is 1. It returns true when that property's type
		/// is String. Any failure along the way, such as a missing layer, no such row or missing
		/// Session entries, returns false.
		/// </summary>
		static Boolean checkProperty(string property, string layerName)
		{
			try
			{
				MgSiteConnection conn = new MgSiteConnection();
				conn.Open(new MgUserInformation(HttpContext.Current.Session[KeySession].ToString()));
				MgResourceService resourceService = conn.CreateService(MgServiceType.ResourceService) as MgResourceService;
				MgFeatureService featureService = conn.CreateService(MgServiceType.FeatureService) as MgFeatureService;
				MgMap map = new MgMap();
				map.Open(resourceService, HttpContext.Current.Session[KeyMapName].ToString());
				MgLayer layer = (MgLayer)map.GetLayers().GetItem(layerName);

				MgFeatureQueryOptions options = new MgFeatureQueryOptions();
				options.AddFeatureProperty(property);
				options.SetFilter(string.Format("FeatId=1", property, "NAME"));
				MgFeatureReader read = featureService.SelectFeatures(new MgResourceIdentifier(layer.GetFeatureSourceId()), layer.GetFeatureClassName(), options);

				read.ReadNext();

				int type = read.GetPropertyType(property);


				return type == MgPropertyType.String;
			}
			catch (Exception)
			{

			}

			return false;
		}

		/// <summary>
		/// Uses the layer name that Page_Load stored in Session under ACLayer.
		/// </summary>
		static Boolean checkProperty(string property)
		{
			return checkProperty(property, HttpContext.Current.Session[KeyACLayer].ToString());
		}

        /// <summary>
        /// Returns an empty string when the layer name or filter is empty. Otherwise it looks the
        /// layer up in the map field, so that map must already be open, and puts at most 20
        /// matching features into the selection.
        /// </summary>
        string GetMainFeatureSelection(string layerName, string filter, MgFeatureService _featureService)
		{
			string xmlSelection = string.Empty;
			if (string.IsNullOrEmpty(layerName) || string.IsNullOrEmpty(filter))
				return xmlSelection;

			MgLayer layer = map.GetLayers().GetItem(layerName) as MgLayer;

			MgFeatureQueryOptions query = new MgFeatureQueryOptions();
			query.SetFilter(filter);
			MgFeatureReader reader = _featureService.SelectFeatures(new MgResourceIdentifier(layer.FeatureSourceId), layer.FeatureClassName, query);

			MgSelection selectFeature = new MgSelection();
			selectFeature.AddFeatures(layer, reader, 20);
			xmlSelection = selectFeature.ToXml();

			reader.Close();
			reader.Dispose();

			return xmlSelection;
		}

	}
}
