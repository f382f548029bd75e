/*
 * Lets a user type a coordinate pair and a scale, stores a point marker for it in a per-session
 * SDF feature source shown as a LocationMarker layer, and zooms the viewer to it. Page_Load reads
 * the session id and map name from the request on every request, and on the first, non-postback
 * request it removes any earlier marker layer and resets the inputs. Button2_Click opens a site
 * connection with that session, creates the feature source and layer the first time, inserts the
 * point, saves the map and writes browser script that zooms and refreshes the map frame.
 * Button3_Click repeats the reset on demand. The static helpers build feature classes, schemas and
 * point features and find layers; of these, the handlers call FindLayerByName and
 * EmitLocationResults.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using OSGeo.MapGuide;



namespace CALVETIA.Extensions.findlocation
{
    public class findlocationM : utilityfunctions
    {
        #region Data Members

        public findlocationfunctions jsonlf = new findlocationfunctions();
        /// <summary>
        /// Session id from the SESSION request parameter, set in Page_Load; every site connection
        /// here and the session feature source path are built from it.
        /// </summary>
        public string mgSessionId;
        /// <summary>
        /// Resource name of the runtime map from the MAP request parameter; each handler opens it
        /// and saves it back.
        /// </summary>
        public string mgMap;
        public string dblKanam;
        protected System.Web.UI.HtmlControls.HtmlForm locationForm;
        /// <summary>
        /// Hidden fields whose values, if they parse as numbers, become the zoom centre in the
        /// script written after a marker is added.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden px1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden py1;
        protected System.Web.UI.HtmlControls.HtmlInputText Xcoord;
        protected System.Web.UI.HtmlControls.HtmlInputText Ycoord;
        /// <summary>
        /// Used both as a required input of Button2_Click and as the scale passed to ZoomToView;
        /// the reset puts 10000 back into it.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputText kanam;
        protected System.Web.UI.WebControls.Button Button2;
        protected System.Web.UI.HtmlControls.HtmlGenericControl targetsnewTitle;
        /// <summary>
        /// Holds the markup of the latest found location; Button2_Click moves it into targetsold
        /// before writing a new one.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl targetsnew;
        protected System.Web.UI.HtmlControls.HtmlGenericControl targetsoldTitle;
        protected System.Web.UI.HtmlControls.HtmlGenericControl targetsold;
        protected System.Web.UI.WebControls.Button Button3;
        protected System.Web.UI.HtmlControls.HtmlGenericControl diverr;
        private bool showPreviousResults = false;
        public MgSiteConnection siteConnection = null;      // Site connection
        public decimal LatInput = 0;
        public decimal LonInput = 0;
        /// <summary>
        /// Supplies the feature source and layer creation that Button2_Click uses when the map has
        /// no LocationMarker layer.
        /// </summary>
        private findlocationfunctions lf = new findlocationfunctions();
        public bool success = false;
        #endregion

        #region Event Handlers

        /// <summary>
        /// ASP.NET runs Load before postback event handlers, so mgSessionId and mgMap are already
        /// set when a button handler connects.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            try
            {
                mgSessionId = GetRequestParameters()["SESSION"];
                mgMap = GetRequestParameters()["MAP"];
                dblKanam = kanam.Value;

                char[] _chars2 = new char[] { ',' };
                // Initialize the web tier, add the Configuration file.
                InitializeWebTier();

                //
                //  ********** This code block only executes once per page load  **********.
                if (!Page.IsPostBack)
                {
                    // Only on the first request: clears any marker layer left in the session map
                    // and resets the form, so a fresh page starts without markers.
                    ClearSessions();
                }
            }
            catch (MgException ex)
            {
            }
        }

        
        /// <summary>
        /// Utility method useful for determining if an assembly was built for debugging
        /// </summary>
        public static bool IsDebugAssembly(System.Reflection.Assembly assm)// here
        {
            //Walk through all the custom attributes for the System.Reflection.Assembly.
            foreach (object attr in assm.GetCustomAttributes(false))
            {
                //Check to see if the DebuggableAttribute is in the list.
                if (attr is System.Diagnostics.DebuggableAttribute)
                {
                    //Return value indicating whether the DebuggableAttribute is set to generate debuggable code.
                    return ((System.Diagnostics.DebuggableAttribute)attr).IsJITTrackingEnabled;
                }
            }

            // Reached only when the assembly carries no DebuggableAttribute; otherwise the result
            // is that attribute's IsJITTrackingEnabled flag.
            return false;
        }

        /// <summary>
        /// Reads the location markers stored for the target result
        /// </summary>
        public static void EmitLocationResults(MgFeatureService featureService,
                                               MgResourceIdentifier locationMarkerDataResId, string mgSessionId, HttpResponse response)
        {
            // Decodes the AGF byte stream of each marker's geometry into a point.
            MgAgfReaderWriter reader = new MgAgfReaderWriter();
            // Reads every LocationMarker feature in the session source; the null filter selects
            // them all.
            MgFeatureReader locationMarkers = featureService.SelectFeatures(locationMarkerDataResId, "LocationMarker", null);
            
            while (locationMarkers.ReadNext())
            {
                string address = locationMarkers.GetString("Address");
                MgByteReader geomReader = locationMarkers.GetGeometry("Location");
                MgPoint point = reader.Read(geomReader) as MgPoint;
                double x = point.GetCoordinate().GetX();
                double y = point.GetCoordinate().GetY();
            }

            // Closes the reader after the last row so the server releases it.
            locationMarkers.Close();
        }


        /// <summary>
        /// Convenience function for determining if the data source exists
        /// </summary>
        public static bool DataSourceExists(MgResourceService resourceSrvc, MgResourceIdentifier dataSourceId)
        {
            try
            {
                // The MGServerVersion app setting decides how existence is tested.
                string mgServerVersion = ConfigurationManager.AppSettings["MGServerVersion"];

                if (mgServerVersion == "2009")
                {
                    // With the setting "2009", existence is tested by fetching the content; a
                    // missing resource throws MgResourceNotFoundException, which the catch turns
                    // into false.
                    MgByteReader dummy = resourceSrvc.GetResourceContent(dataSourceId);
                    dummy = null;
                    return true;
                }
                else
                {
                    // Any other value, including an absent setting, asks the resource service
                    // directly.
                    return resourceSrvc.ResourceExists(dataSourceId);
                }
            }
            catch (MgResourceNotFoundException)
            {
                return false;
            }
        }
        /// <summary>
        /// Creates a feature source used to store results emanating from a place search (embodied in the LocationMarker feature type)
        /// </summary>
        private void CreateLocationMarkerFeatureSource(MgFeatureService featureService, MgResourceIdentifier locationMarkerDataResId)
        {
            // WKT for the LL84 latitude/longitude system; the SDF is created with it as its
            // spatial context, named LL84 to match the geometry property's association below.
            string wkt = "GEOGCS[\"LL84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.25722293287],TOWGS84[0,0,0,0,0,0,0]],PRIMEM[\"Greenwich\",0],UNIT[\"Degrees\",1]]";

            //Create our class definition
            MgClassDefinition clsDef = new MgClassDefinition();
            // LocationMarker is the class name that the insert and select calls use, so it must
            // match them.
            clsDef.SetName("LocationMarker");

            //Set up the property definition collection
            MgPropertyDefinitionCollection properties = clsDef.GetProperties();

            //ID property
            MgDataPropertyDefinition idProp = new MgDataPropertyDefinition("ID");
            idProp.SetDataType(MgPropertyType.Int32);
            idProp.SetReadOnly(true);
            idProp.SetNullable(false);
            // ID is filled in by the data store on insert, so inserts leave it out.
            idProp.SetAutoGeneration(true);
            properties.Add(idProp);

            //Address property (what did the user search for?)
            MgDataPropertyDefinition addressProp = new MgDataPropertyDefinition("Address");
            addressProp.SetDataType(MgPropertyType.String);
            // Address text is capped at 512 characters.
            addressProp.SetLength(512);
            properties.Add(addressProp);

            //Geometry Property
            MgGeometricPropertyDefinition geomProp = new MgGeometricPropertyDefinition("Location");
            geomProp.SetGeometryTypes(MgFeatureGeometricType.Point);
            geomProp.SetHasElevation(false);
            geomProp.SetHasMeasure(false);
            geomProp.SetReadOnly(false);
            // Binds the point geometry to the LL84 context that is created with the SDF below.
            geomProp.SetSpatialContextAssociation("LL84");
            properties.Add(geomProp);

            //Identify property collection (class identity in database parlance)
            MgPropertyDefinitionCollection idProps = clsDef.GetIdentityProperties();

            //Set identity property to the auto-generated ID property we created earlier
            idProps.Add(idProp);

            //Use the Location property as our geometry value for this class
            clsDef.SetDefaultGeometryPropertyName("Location");

            //Create a feature schema
            MgFeatureSchema schema = new MgFeatureSchema();
            schema.SetName("LocationMarkerSchema");
            schema.GetClasses().Add(clsDef);

            //Create the actual feature source
            MgCreateSdfParams createGeoSdf = new MgCreateSdfParams("LL84", wkt, schema);
            // Writes the SDF, with this schema and the LL84 context, at the given resource id.
            featureService.CreateFeatureSource(locationMarkerDataResId, createGeoSdf);
        }
        #endregion

        /// <summary>
        /// Adds a marker for the typed coordinates. The steps run in order: validate, show the
        /// result text, make sure the layer exists, insert the point, save the map, then zoom in
        /// script.
        /// </summary>
        protected void Button2_Click(object sender, EventArgs e)
        {

           
            // All three boxes are required; if any is empty, no connection is made and only the
            // client function zoomzfd is asked to run.
            if (string.IsNullOrEmpty(Xcoord.Value) || string.IsNullOrEmpty(Ycoord.Value) || string.IsNullOrEmpty(kanam.Value))
            {
                ClientScript.RegisterStartupScript(this.GetType(), "zoomme", "<script>try{ zoomzfd();}catch(e){}</script>");
            }
            else
            {
                try
                {
                    InitializeWebTier();
                    MgUserInformation userInfo = new MgUserInformation(mgSessionId);

                    MgSiteConnection siteConn = new MgSiteConnection();
                    // Connects as the viewer's session, so the session map and the session feature
                    // source can be reached.
                    siteConn.Open(userInfo);


                   


                    // Numbers are read with the invariant culture's '.' decimal point. Non-numeric
                    // text leaves 0, which skips the marker as a typed zero does.
                    decimal x, y;
                    decimal.TryParse(Xcoord.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out x);
                    decimal.TryParse(Ycoord.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out y);
                    // A zero in either box skips everything below, including the zoom; for
                    // example, X 0 and Y 31.5 adds nothing.
                    if (x != 0 && y != 0)
                    {
                        //Add coordinate to html output
                        if ( targetsnew.InnerHtml == "" )
                        {
                            targetsnewTitle.InnerHtml = "מיקום נוכחי :";
                            targetsoldTitle.InnerHtml = "";
                            targetsnew.InnerHtml = "<table>";
                            targetsnew.InnerHtml+="<tr><td><img src=\"../images/pushpinblue.jpg\">";
                            // The link passes the Ycoord value as X and the Xcoord value as Y, the
                            // same order used for the stored point, with a fixed scale of 2000.
                            targetsnew.InnerHtml+="<a href=\"gotopoint.aspx?X="+ y+ "&Y="+ x+ "&Scale=2000\" target=\"scriptFrame\">  מיקום נמצא </a></td></tr>";
                            targetsnew.InnerHtml+="<tr><td align=left>X: "+y+"</td></tr>";
                            targetsnew.InnerHtml+="<tr><td align=left>Y: "+x+"<hr></td></tr>";
                            targetsnew.InnerHtml+="</table>";
                        }
                        else 
                        {
                            targetsoldTitle.InnerHtml = "מיקום קודם :";
                            // Appends, so earlier results build up in targetsold with the oldest
                            // first.
                            targetsold.InnerHtml += targetsnew.InnerHtml ;
                            targetsnew.InnerHtml = "<table>";
                            targetsnew.InnerHtml+="<tr><td><img src=\"../images/pushpinblue.jpg\">";
                            targetsnew.InnerHtml+="<a href=\"gotopoint.aspx?X="+ y+ "&Y="+ x+ "&Scale=2000\" target=\"scriptFrame\">  מיקום נמצא </a></td></tr>";
                            targetsnew.InnerHtml+="<tr><td align=left>X: "+y+"</td></tr>";
                            targetsnew.InnerHtml+="<tr><td align=left>Y: "+x+"<hr></td></tr>";
                            targetsnew.InnerHtml+="</table>";
                        }

                        MgResourceService resourceService = (MgResourceService)siteConn.CreateService(MgServiceType.ResourceService);
                        MgFeatureService featureService = (MgFeatureService)siteConn.CreateService(MgServiceType.FeatureService);

                        MgMap map = new MgMap();
                        map.Open(resourceService, mgMap);

                        //Check the data sources
                        MgResourceIdentifier locationMarkerDataResId;

                        // Session: resources belong to one session, so each viewer session has its
                        // own marker store.
                        locationMarkerDataResId = new MgResourceIdentifier("Session:" + mgSessionId + "//LocationMarker.FeatureSource");

                        MgLayerCollection layers = map.GetLayers();

                        // The name is matched case-insensitively here, while the clearing code
                        // removes the layer only on an exact, case-sensitive name match.
                        MgLayer layer = FindLayerByName(layers, "LocationMarker");
                        if (layer == null)
                        {
                            // First marker of the session: the feature source and the layer are
                            // created, and the layer is put at position 0 of the layer collection.
                            lf.CreateLocationMarkerFeatureSource(featureService, locationMarkerDataResId, map);

                            //Rinse & Repeat for layer creation
                            layer = lf.CreateLocationMarkerLayer(resourceService, locationMarkerDataResId, mgSessionId);

                            map.GetLayers().Insert(0, layer);
                        }
                        else
                        {
                            if (layer.GetVisible())
                            {
                                // The layer already exists and is visible: its stored markers are
                                // read through before the insert.
                                EmitLocationResults(featureService, locationMarkerDataResId, mgSessionId, System.Web.HttpContext.Current.Response);
                            }
                        }

                        MgAgfReaderWriter agfRW = new MgAgfReaderWriter();
                        MgGeometryFactory factory = new MgGeometryFactory();
                        // The point's X is the Ycoord value and its Y is the Xcoord value; for
                        // example, Xcoord 31.7 and Ycoord 35.2 store the point (35.2, 31.7).
                        MgPoint location = factory.CreatePoint(factory.CreateCoordinateXY(Convert.ToDouble(y), Convert.ToDouble(x)));

                        MgPropertyCollection props = new MgPropertyCollection();
                        // Address is stored empty, and ID is left for the store to generate.
                        props.Add(new MgStringProperty("Address", ""));
                        props.Add(new MgGeometryProperty("Location", agfRW.Write(location)));

                        //Construct the commands
                        MgFeatureCommandCollection commands = new MgFeatureCommandCollection();
                        commands.Add(new MgInsertFeatures("LocationMarker", props));

                        // false runs the insert without a transaction. The reader of the inserted
                        // feature is closed so it does not stay open.
                        MgFeatureProperty inserted = featureService.UpdateFeatures(locationMarkerDataResId, commands, false).GetItem(0) as MgFeatureProperty;
                        if (inserted != null) inserted.GetValue().Close();

                        // Forces the layer on and marks it for redraw; the map save below keeps
                        // this, so the viewer's next refresh shows the new point.
                        layer.SetVisible(true);
                        layer.ForceRefresh();

                        map.Save(resourceService);

                        //Done in custom javascript to ensure it is called before map refresh (or map will snap back to previous location).
                        double zoomX, zoomY, zoomScale;
                        // px1, py1 and kanam must all parse, or no zoom script is written; the
                        // marker is still saved.
                        if (TryParseScriptNumber(px1.Value, out zoomX) && TryParseScriptNumber(py1.Value, out zoomY) && TryParseScriptNumber(kanam.Value, out zoomScale))
                        {
                            // The "R" format with the invariant culture writes round-trip digits
                            // with a '.' decimal point, so the numbers are valid JavaScript
                            // whatever the server culture; for example, 2000.5 is written as
                            // 2000.5, not 2000,5.
                            Response.Write("<script type='text/javascript'>try{ parent.parent.ZoomToView(" + zoomX.ToString("R", CultureInfo.InvariantCulture) + ", " + zoomY.ToString("R", CultureInfo.InvariantCulture) + ", " + zoomScale.ToString("R", CultureInfo.InvariantCulture) + ", true);parent.parent.mapFrame.Refresh();}catch(e){}</script>");
                        }
                    }
                }
                catch (MgException m)
                {
                    // Only the message is shown; the server's stack stays on the server.
                    Response.Write("<tr><td>" + HttpUtility.HtmlEncode(m.GetExceptionMessage()) + "</td></tr>");
                    Response.Write("<tr><td class=\"Spacer\"></td></tr>");
                }
            }
        }

        /// <summary>
        /// Accepts plain and exponent notation with '.' as the decimal point but no thousands
        /// separator; "1,000" fails and returns false with result 0.
        /// </summary>
        private static bool TryParseScriptNumber(string value, out double result)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// Only names and describes the class and points its default geometry at GEOM;
        /// SetGeometryProp adds the matching GEOM property, and AddFeatureClassProperty adds the
        /// others.
        /// </summary>
        public static MgClassDefinition CreateFeatureClass(string name, string desc)
        {
            MgClassDefinition classDef = new MgClassDefinition();
            classDef.SetName(name);
            classDef.SetDescription(desc);
            classDef.SetDefaultGeometryPropertyName("GEOM");

            return classDef;
        }

        /// <summary>
        /// Add a simple property to a feature class
        /// </summary>
        /// <param name="classDef">Class definition</param>
        /// <param name="name">Property name</param>
        /// <param name="itype">MgPropertyDefinition type</param>
        public static void AddFeatureClassProperty(MgClassDefinition classDef, string name, int itype, bool isKey)
        {

            MgDataPropertyDefinition prop = new MgDataPropertyDefinition(name);

            // itype is an MgPropertyType value passed as an int.
            prop.SetDataType(itype);
            if (isKey == true)
            {
                prop.SetAutoGeneration(true);
                classDef.GetIdentityProperties().Add(prop);
                prop.SetReadOnly(true);
            }
            else
                prop.Nullable = true;
            // Every property, key or not, ends up in the class property list.
            classDef.GetProperties().Add(prop);

        }

        /// <summary>
        /// Adds a GEOM geometry property to the feature class
        /// </summary>
        public static void SetGeometryProp(MgClassDefinition classDef)
        {
            MgGeometricPropertyDefinition prop = new MgGeometricPropertyDefinition("GEOM");
            // GEOM accepts the points that AddPointFeature writes.
            prop.SetGeometryTypes(MgFeatureGeometricType.Point);

            classDef.GetProperties().Add(prop);
        }

        public static MgFeatureSchema CreateSchema(MgClassDefinition classDef, string name, string desc)
        {
            // Wraps the single class in a named schema ready for creating a feature source.
            MgFeatureSchema schema = new MgFeatureSchema(name, desc);
            schema.GetClasses().Add(classDef);

            return schema;
        }


        /// <summary>
        /// Convenience for getting the projection for the map
        /// </summary>
        public static string GetMapSrs(MgMap map)
        {
            string wkt = map.GetMapSRS();
            // A map with no coordinate system gives an empty string; in that case a non-earth
            // metre system is returned, so callers always get WKT.
            if (wkt != "")
            {
                return wkt;
            }
            else
            {
                return "LOCALCS[\"Non-Earth (Meter)\",LOCAL_DATUM[\"Local Datum\",0],UNIT[\"Meter\", 1],AXIS[\"X\",EAST],AXIS[\"Y\",NORTH]]";
            }
        }

        public static void AddPointFeature(string FeatureName, MgPropertyCollection featureProps,
            MgPoint geom, MgFeatureService featureSrvc, MgResourceIdentifier dataSourceId)
        {

            MgAgfReaderWriter agfRW = new MgAgfReaderWriter();

            // The geometry is serialised to AGF bytes, the form that MgGeometryProperty carries.
            MgByteReader outGeom = agfRW.Write(geom);
            // add geometry property
            MgGeometryProperty geomProp = new MgGeometryProperty("GEOM", outGeom);
            // The GEOM property is added to the caller's own collection, which therefore still
            // holds it after the call.
            featureProps.Add(geomProp);

            // insert a new feature
            MgInsertFeatures feaInsert = new MgInsertFeatures(FeatureName, featureProps);

            MgFeatureCommandCollection featCmds = new MgFeatureCommandCollection();
            featCmds.Add(feaInsert);
            // Runs without a transaction; ReleaseReader raises an error result or closes the
            // returned reader.
            ReleaseReader(featureSrvc.UpdateFeatures(dataSourceId, featCmds, false));
        }


        /// <summary>
        /// Looks only at the first result item: a string property is thrown as an exception
        /// carrying its text, and otherwise its feature reader is closed. A null collection or a
        /// null first item does nothing.
        /// </summary>
        public static void ReleaseReader(MgPropertyCollection res)
        {
            if (res != null)
            {
                MgProperty id = res.GetItem(0);
                if (id != null)
                {
                    if (id is MgStringProperty)
                        throw new Exception((id as MgStringProperty).GetValue());
                    else
                    {
                        MgFeatureReader reader = (id as MgFeatureProperty).GetValue();
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the layer that has the given layerDef definition
        /// </summary>
        public static MgLayer FindLayer(MgLayerCollection layers, string layerDef)
        {
            for (int i = 0; i < layers.GetCount(); i++)
            {
                MgLayer layer = (MgLayer)layers.GetItem(i);
                // Compares the full resource id string exactly, so a layer is found by its
                // definition and not its display name; the first match wins, and null means none.
                if (layer.GetLayerDefinition().ToString() == layerDef)
                {
                    return layer;
                }
            }

            return null;
        }

        public static MgLayer FindLayerByName(MgLayerCollection layers, string layerName)
        {
            for (int i = 0; i < layers.GetCount(); i++)
            {

                // Both sides are lower-cased, so "locationmarker" matches "LocationMarker"; the
                // first match is returned.
                if (layers.GetItem(i).GetName().ToLower() == layerName.ToLower())
                {
                    return layers.GetItem(i) as MgLayer;
                }
            }

            return null;
        }

        /// <summary>
        /// Resets all viewer session variables to their defualt values. Also calls a function to clear
        /// all the session variables found in the users session.
        /// </summary>
        private void ClearSessions()
        {
            try
            {
                InitializeWebTier();
                MgUserInformation userInfo = new MgUserInformation(mgSessionId);

                MgSiteConnection siteConn = new MgSiteConnection();
                siteConn.Open(userInfo);

                MgResourceService resourceService = (MgResourceService)siteConn.CreateService(MgServiceType.ResourceService);
                MgFeatureService featureService = (MgFeatureService)siteConn.CreateService(MgServiceType.FeatureService);

                MgMap map = new MgMap();
                map.Open(resourceService, mgMap);

                MgLayerCollection layers = map.GetLayers();

                string layerDef = "LocationMarker";

                // Finds the marker layer by exact name; only the first match is removed.
                MgLayer locationMarkerLayer = null;
                foreach (MgLayer layer in layers)
                {
                    if (layer.Name == layerDef)
                    {
                        locationMarkerLayer = layer;
                        break;
                    }
                }

                if (locationMarkerLayer != null)
                {
                    // Only the map loses the layer; the session feature source itself is not
                    // deleted here.
                    layers.Remove(locationMarkerLayer);
                }

                // Saving is what makes the removal reach the map the viewer draws.
                map.Save(resourceService);

                // Restore the defaults
                Xcoord.Value = "";
                Ycoord.Value = "";
                // 10000 is the default scale put back into the kanam box.
                kanam.Value = "10000";

                targetsnewTitle.InnerHtml = "";
                targetsnew.InnerHtml = "";
                targetsold.InnerHtml = "";
                targetsoldTitle.InnerHtml = "";
                // Tells the map frame to redraw without the marker layer.
                Response.Write("<script>try{ parent.parent.mapFrame.Refresh();   parent.parent.mapFrame.ZoomToSelection();}catch(e){}</script>");


            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Manual reset with the same steps as ClearSessions, run on a button click instead of on
        /// first load.
        /// </summary>
        protected void Button3_Click(object sender, EventArgs e)
        {
            try
            {
                InitializeWebTier();
                MgUserInformation userInfo = new MgUserInformation(mgSessionId);

                MgSiteConnection siteConn = new MgSiteConnection();
                siteConn.Open(userInfo);

                MgResourceService resourceService = (MgResourceService)siteConn.CreateService(MgServiceType.ResourceService);
                MgFeatureService featureService = (MgFeatureService)siteConn.CreateService(MgServiceType.FeatureService);

                MgMap map = new MgMap();
                map.Open(resourceService, mgMap);

                MgLayerCollection layers = map.GetLayers();

                string layerDef = "LocationMarker";

                MgLayer locationMarkerLayer = null;
                foreach (MgLayer layer in layers)
                {
                    if (layer.Name == layerDef)
                    {
                        locationMarkerLayer = layer;
                        break;
                    }
                }

                if (locationMarkerLayer != null)
                {
                    layers.Remove(locationMarkerLayer);
                }

                map.Save(resourceService);

                // Restore the defaults
                Xcoord.Value = "";
                Ycoord.Value = "";
                kanam.Value = "10000";

                targetsnewTitle.InnerHtml = "";
                targetsnew.InnerHtml = "";
                targetsold.InnerHtml = "";
                targetsoldTitle.InnerHtml = "";
                Response.Write("<script>try{ parent.parent.mapFrame.Refresh();   parent.parent.mapFrame.ZoomToSelection();}catch(e){}</script>");
            }
            catch (Exception ex)
            {
            }

        }

       
    }
}
