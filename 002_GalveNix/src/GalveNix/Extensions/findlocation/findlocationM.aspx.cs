/*
 * Places a marker on the session map at a coordinate the user types in, and lists the found
 * positions on the page. Page_Load reads SESSION and MAP from the request before any button
 * handler runs, and on the first request ClearSessions removes the LocationMarker layer and resets
 * the form. Button2_Click checks the inputs and renders the current result, moving the earlier one
 * to the previous-results panel. It creates the marker feature source and layer when the layer is
 * absent, inserts a point, saves the map and writes script that makes the parent frames zoom and
 * refresh. Button3_Click repeats the clearing, and the static helpers build classes, schemas and
 * point inserts and look up layers.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Linq;
using OSGeo.MapGuide;
using System.Diagnostics;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Web;


namespace GalveNix.Extensions.findlocation
{
    /// <summary>
    /// GetRequestParameters and InitializeWebTier are called here unqualified, so they come from
    /// utilityfunctions.
    /// </summary>
    public class findlocationM : utilityfunctions
    {
        /// <summary>
        /// Bound by name to the page markup. px1, py1 and kanam feed the zoom script, Xcoord and
        /// Ycoord the marker, and the targets panels hold the rendered results.
        /// </summary>
        protected HtmlForm locationForm;
        protected HtmlInputHidden px1;
        protected HtmlInputHidden py1;
        protected HtmlInputText Xcoord;
        protected HtmlInputText Ycoord;
        protected HtmlInputText kanam;
        protected Button Button2;
        protected HtmlGenericControl targetsnewTitle;
        protected HtmlGenericControl targetsnew;
        protected HtmlGenericControl targetsoldTitle;
        protected HtmlGenericControl targetsold;
        protected Button Button3;
        protected HtmlGenericControl diverr;

        /// <summary>
        /// Set from the request on every load; each handler reopens the session's map with these
        /// two values.
        /// </summary>
        public string mgSessionId;
        public string mgMap;
        private bool showPreviousResults = false;
        public MgSiteConnection siteConnection;
        /// <summary>
        /// The raw text of the kanam field as read at load time, kept as a string.
        /// </summary>
        public string dblKanam;
        public findlocationfunctions jsonlf = new findlocationfunctions();
        public decimal LatInput, LonInput;
        public bool success = false;

        /// <summary>
        /// Supplies the feature source and layer creation that Button2_Click uses when the marker
        /// layer is missing.
        /// </summary>
        private findlocationfunctions lf = new findlocationfunctions();

        /// <summary>
        /// Runs before the click handlers on a postback, so mgSessionId and mgMap are already set
        /// when they run.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {

                mgSessionId = GetRequestParameters()["SESSION"];
                mgMap = GetRequestParameters()["MAP"];

                dblKanam = kanam.Value;

                InitializeWebTier();

                // Only the first request clears. On postbacks the layer stays, and the panels keep
                // their InnerHtml through view state, which Button2_Click relies on to tell a
                // first result from a later one.
                if (!Page.IsPostBack)
                {
                    ClearSessions();
                }
            }
            catch (MgException)
            {
            }
        }

        /// <summary>
        /// True only when the assembly carries a DebuggableAttribute with JIT tracking enabled; the
        /// first such attribute decides, and with none the result is false.
        /// </summary>
        public static bool IsDebugAssembly(Assembly assm)
        {
            foreach (var obj in assm.GetCustomAttributes(false))
            {
                if (obj is DebuggableAttribute)
                    return ((DebuggableAttribute)obj).IsJITTrackingEnabled;
            }
            return false;
        }
        /// <summary>
        /// Reads every LocationMarker feature from the given source and parses each Location
        /// geometry as a point. The reader is closed once the loop ends.
        /// </summary>
        public static void EmitLocationResults(MgFeatureService featureService, MgResourceIdentifier locationMarkerDataResId, string mgSessionId, HttpResponse response)
        {
            MgAgfReaderWriter agfRW = new MgAgfReaderWriter();

            MgFeatureReader featureReader = featureService
                .SelectFeatures(locationMarkerDataResId, "LocationMarker", null);

            while (featureReader.ReadNext())
            {
                string addr = featureReader.GetString("Address");
                MgByteReader geomReader = featureReader
                    .GetGeometry("Location");

                MgPoint geom = agfRW.Read(geomReader) as MgPoint;

                double x = geom.GetCoordinate().GetX();
                double y = geom.GetCoordinate().GetY();
            }

            featureReader.Close();
        }
        /// <summary>
        /// When MGServerVersion is "2009", existence is tested by fetching the content, which
        /// either returns or throws not-found. Any other setting, including a missing one, calls
        /// ResourceExists.
        /// </summary>
        public static bool DataSourceExists(MgResourceService resourceSrvc, MgResourceIdentifier dataSourceId)
        {
            try
            {
                string mgVer = ConfigurationManager.AppSettings["MGServerVersion"];
                if (mgVer == "2009")
                {
                    // ResourceExists() is corrupted before 2009R2, so we can only use an ugly hack here
                    resourceSrvc.GetResourceContent(dataSourceId);
                    return true;
                }
                else
                {
                    return resourceSrvc.ResourceExists(dataSourceId);
                }
            }
            catch (MgResourceNotFoundException)   //If the resource doesn't exist, GetResourceContent() throws this exception
            {
                // Only the not-found exception becomes false; other MapGuide errors reach the
                // caller.
                return false;
            }
        }

        private void CreateLocationMarkerFeatureSource(MgFeatureService featureService, MgResourceIdentifier locationMarkerDataResId)
        {
            String wktLL84 = "GEOGCS[\"LL84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.25722293287],TOWGS84[0,0,0,0,0,0,0]],PRIMEM[\"Greenwich\",0],UNIT[\"Degrees\",1]]";

            MgClassDefinition classDef = new MgClassDefinition();
            classDef.SetName("LocationMarker");

            MgPropertyDefinitionCollection tablePropsDef = classDef.GetProperties();

            MgDataPropertyDefinition idProp = new MgDataPropertyDefinition("ID");
            idProp.SetDataType(MgPropertyType.Int32);
            idProp.SetReadOnly(true);
            idProp.SetNullable(false);
            idProp.SetAutoGeneration(true);

            tablePropsDef.Add(idProp);

            MgDataPropertyDefinition textProp = new MgDataPropertyDefinition("Address");
            textProp.SetDataType(MgPropertyType.String);
            textProp.SetLength(512);

            tablePropsDef.Add(textProp);

            MgGeometricPropertyDefinition geomProp = new MgGeometricPropertyDefinition("Location");
            geomProp.SetGeometryTypes(MgFeatureGeometricType.Point);
            geomProp.SetHasElevation(false);
            geomProp.SetHasMeasure(false);
            geomProp.SetReadOnly(false);
            // This name must match the context name given to MgCreateSdfParams below, so the
            // geometry is tied to that coordinate system.
            geomProp.SetSpatialContextAssociation("LL84");

            tablePropsDef.Add(geomProp);

            // ID goes into the identity list as well as the property list, so features are keyed
            // by it.
            MgPropertyDefinitionCollection idPropDef = classDef.GetIdentityProperties();
            idPropDef.Add(idProp);
            classDef.SetDefaultGeometryPropertyName("Location");

            MgFeatureSchema schema = new MgFeatureSchema();
            schema.SetName("LocationMarkerSchema");
            schema.GetClasses().Add(classDef);
            MgCreateSdfParams sdfParams = new MgCreateSdfParams("LL84", wktLL84, schema);
            featureService.CreateFeatureSource(locationMarkerDataResId, sdfParams);

        }
        /// <summary>
        /// Needs mgSessionId and mgMap from Page_Load; a marker is stored only when all three
        /// fields are filled and both coordinates are non-zero.
        /// </summary>
        protected void Button2_Click(object sender, EventArgs e)
        {
            // With any field empty, only a client call to zoomzfd is emitted, with its errors
            // caught in the browser, and nothing is stored.
            if (string.IsNullOrEmpty(Xcoord.Value) || string.IsNullOrEmpty(Ycoord.Value) || string.IsNullOrEmpty(kanam.Value))
            {
                ClientScript.RegisterStartupScript(this.GetType(), "zoomme", "<script>try{ zoomzfd();}catch(e){}</script>");
                return;
            }
            try
            {
                InitializeWebTier();

                // A fresh connection opened from the session id; this local hides the
                // siteConnection field.
                MgUserInformation userInfo = new MgUserInformation(mgSessionId);
                MgSiteConnection siteConnection = new MgSiteConnection();
                siteConnection.Open(userInfo);

                // Numbers are read with the invariant culture's '.' decimal point; a non-numeric
                // value leaves 0, which skips the marker as a typed zero does.
                decimal x, y;
                decimal.TryParse(Xcoord.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out x);
                decimal.TryParse(Ycoord.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out y);

                // Ycoord's value (y) is used as X and Xcoord's (x) as Y, both in the links and in
                // the stored point. For example, Xcoord=200000 and Ycoord=600000 give the link
                // X=600000&Y=200000.
                if (x != 0 && y != 0)
                {

                    // An empty current panel means the first result since the last reset.
                    // Otherwise the current table is appended to the previous panel before being
                    // replaced, so earlier results pile up oldest first.
                    if (targetsnew.InnerHtml == "")
                    {
                        targetsnewTitle.InnerHtml = "מיקום נוכחי :";
                        targetsoldTitle.InnerHtml = "";
                        targetsnew.InnerHtml = "<table>";
                        targetsnew.InnerHtml += "<tr><td><img src=\"../images/pushpinblue.jpg\">";
                        targetsnew.InnerHtml += "<a href=\"gotopoint.aspx?X=" + y + "&Y=" + x + "&Scale=2000\" target=\"scriptFrame\">  מיקום נמצא </a></td></tr>";
                        targetsnew.InnerHtml += "<tr><td align=left>X: " + y + "</td></tr>";
                        targetsnew.InnerHtml += "<tr><td align=left>Y: " + x + "<hr></td></tr>";
                        targetsnew.InnerHtml += "</table>";
                    }
                    else
                    {
                        targetsoldTitle.InnerHtml = "מיקום קודם :";
                        targetsold.InnerHtml += targetsnew.InnerHtml;
                        targetsnew.InnerHtml = "<table>";
                        targetsnew.InnerHtml += "<tr><td><img src=\"../images/pushpinblue.jpg\">";
                        targetsnew.InnerHtml += "<a href=\"gotopoint.aspx?X=" + y + "&Y=" + x + "&Scale=2000\" target=\"scriptFrame\">  מיקום נמצא </a></td></tr>";
                        targetsnew.InnerHtml += "<tr><td align=left>X: " + y + "</td></tr>";
                        targetsnew.InnerHtml += "<tr><td align=left>Y: " + x + "<hr></td></tr>";
                        targetsnew.InnerHtml += "</table>";
                    }

                    MgResourceService resourceService = (MgResourceService)siteConnection
                            .CreateService(MgServiceType.ResourceService);
                    MgFeatureService featureService = (MgFeatureService)siteConnection
                            .CreateService(MgServiceType.FeatureService);


                    MgMap map = new MgMap();
                    map.Open(resourceService, mgMap);


                    // A session repository path: session abc gives
                    // Session:abc//LocationMarker.FeatureSource, so the source belongs to that
                    // session.
                    MgResourceIdentifier locationMarkerDataResId = new MgResourceIdentifier(
                            "Session:" + mgSessionId + "//" + "LocationMarker" + ".FeatureSource");

                    // look if LocationMarker is in session:
                    MgLayerCollection layers = map.GetLayers();
                    // The name match here is case-insensitive.
                    MgLayer locationMarkersLayer = FindLayerByName(layers, "LocationMarker");
                    if (locationMarkersLayer == null)
                    {
                        // Source and layer are created together only when the layer is absent, and
                        // the new layer is inserted at index 0 of the map's layer collection.
                        lf.CreateLocationMarkerFeatureSource(featureService, locationMarkerDataResId, map);
                        locationMarkersLayer = lf.CreateLocationMarkerLayer(resourceService, locationMarkerDataResId, mgSessionId);
                        map.GetLayers().Insert(0, locationMarkersLayer);
                    }
                    else
                    {
                        // For an existing layer, the stored markers are read back only while it is
                        // visible.
                        if (locationMarkersLayer.GetVisible())
                        {
                            // add all the exiting results to the Location Map:
                            EmitLocationResults(featureService, locationMarkerDataResId, mgSessionId, System.Web.HttpContext.Current.Response);
                        }

                    }
                    // create the new location result. Append it to the existing result (next to the preivous result):
                    MgAgfReaderWriter agf = new MgAgfReaderWriter();
                    MgGeometryFactory geometryFactory = new MgGeometryFactory();
                    MgPoint location;

                    // y becomes the X coordinate and x the Y, matching the link above.
                    location = geometryFactory.CreatePoint(geometryFactory.CreateCoordinateXY(Convert.ToDouble(y), Convert.ToDouble(x)));




                    MgPropertyCollection resultProps = new MgPropertyCollection();

                    // Address is stored empty; only the geometry carries data.
                    resultProps.Add(new MgStringProperty("Address", ""));
                    resultProps.Add(new MgGeometryProperty("Location", agf.Write(location)));

                    MgFeatureCommandCollection cmds = new MgFeatureCommandCollection();
                    cmds.Add(new MgInsertFeatures("LocationMarker", resultProps));

                    // The reader of the inserted feature is closed so it does not stay open.
                    MgFeatureProperty inserted = featureService.UpdateFeatures(locationMarkerDataResId, cmds, false).GetItem(0) as MgFeatureProperty;
                    if (inserted != null) inserted.GetValue().Close();

                    // now make sure the layer is visible

                    locationMarkersLayer.SetVisible(true);
                    locationMarkersLayer.ForceRefresh();
                    // Saving writes the layer insertion and visibility back to the session map, so
                    // the viewer frame sees them when it refreshes.
                    map.Save(resourceService);


                    // Each value passes through ToScriptNumber, so only a number or NaN reaches
                    // the script. The viewer zooms to px1/py1 at the kanam scale and then
                    // refreshes the map frame.
                    Response.Write("<script type='text/javascript'>try{ parent.parent.ZoomToView(" + ToScriptNumber(px1.Value) + ", " + ToScriptNumber(py1.Value) + ", " + ToScriptNumber(kanam.Value) + ", true);parent.parent.mapFrame.Refresh();}catch(e){}</script>");
                }
            }
            catch (MgException mgEx)
            {
                // The MapGuide error's message is written into the response as a table row, so it
                // shows up on the page; the server's stack stays on the server.
                Response.Write("<tr><td>" + HttpUtility.HtmlEncode(mgEx.GetExceptionMessage()) + "</td></tr>");
                Response.Write("<tr><td class=\"Spacer\"></td></tr>");
            }
        }
        /// <summary>
        /// Parses with the invariant culture and writes the round-trip form. For example, "1e3"
        /// gives 1000 and "abc" gives NaN, so no raw field text enters the emitted script.
        /// </summary>
        private static string ToScriptNumber(string value)
        {
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number.ToString("R", CultureInfo.InvariantCulture);
            return "NaN";
        }

        /// <summary>
        /// GEOM is only named as the default geometry here; SetGeometryProp adds the property of
        /// that name.
        /// </summary>
        public static MgClassDefinition CreateFeatureClass(string name, string desc)
        {

            MgClassDefinition classDefinition = new MgClassDefinition();


            classDefinition.SetName(name);
            classDefinition.SetDescription(desc);
            classDefinition.SetDefaultGeometryPropertyName("GEOM");
            //return the NewFeatureClass
            return classDefinition;
        }
        public static void AddFeatureClassProperty(MgClassDefinition classDef, string name, int itype, bool isKey)
        {
            MgDataPropertyDefinition newProp = new MgDataPropertyDefinition(name);
            newProp.SetDataType(itype);
            if (isKey)
            {
                newProp.SetAutoGeneration(true);
                classDef.GetIdentityProperties().Add(newProp);
                newProp.SetReadOnly(true);
            }
            else
            {
                newProp.Nullable = true;
            }
            classDef.GetProperties().Add(newProp);
        }

        /// <summary>
        /// Adds the GEOM property that CreateFeatureClass names as the default geometry.
        /// </summary>
        public static void SetGeometryProp(MgClassDefinition classDef)
        {
            MgGeometricPropertyDefinition geomPropOne = new MgGeometricPropertyDefinition("GEOM");
            // GEOM accepts the points that AddPointFeature writes.
            geomPropOne.SetGeometryTypes(MgFeatureGeometricType.Point);
            classDef.GetProperties().Add(geomPropOne);
            return;
        }

        /**************************************************************************
         CreateSchema
         This method will create a new FeatureSchema based on the inputs
         given. We will create a new SchemaInformation Class to store the 
         schema information
        **************************************************************************/
        public static MgFeatureSchema CreateSchema(MgClassDefinition classDef, string name, string desc)
        {
            // The schema holds just the one class passed in.
            MgFeatureSchema myFeatureSchema = new MgFeatureSchema(name, desc);
            myFeatureSchema.GetClasses().Add(classDef);
            return myFeatureSchema;
        }

        /**************************************************************************
         GetMapSRS
         This method will retrieve the coordinate wkt from a given map. If the
         map does not have a SRS it will create a non-earth projection string.
        **************************************************************************/
        public static string GetMapSrs(MgMap map)
        {
            //get the coordinate system wkt from the map
            String strMapSrs = map.GetMapSRS();
            //if the map srs is empty create the non-earth srs 
            if (strMapSrs == "")
                strMapSrs = "LOCALCS[\"Non-Earth (Meter)\",LOCAL_DATUM[\"Local Datum\",0],UNIT[\"Meter\", 1],AXIS[\"X\",EAST],AXIS[\"Y\",NORTH]]";

            //return the coordinate wkt
            return strMapSrs;
        }

        /// <summary>
        /// The caller's featureProps gains the GEOM property before the insert. The result goes
        /// through ReleaseReader, so an error string from the server surfaces as an exception.
        /// </summary>
        public static void AddPointFeature(string FeatureName, MgPropertyCollection featureProps, MgPoint geom, MgFeatureService featureSrvc, MgResourceIdentifier dataSourceId)
        {
            MgByteReader p_geomreader = new MgAgfReaderWriter().Write(geom);
            MgGeometryProperty geomProp = new MgGeometryProperty("GEOM", p_geomreader);

            featureProps.Add(geomProp);
            MgInsertFeatures insFeature = new MgInsertFeatures(FeatureName, featureProps);
            MgFeatureCommandCollection commands = new MgFeatureCommandCollection();
            commands.Add(insFeature);
            // we are not getting anything back 
            ReleaseReader(featureSrvc.UpdateFeatures(dataSourceId, commands, false));
        }


        /// <summary>
        /// Looks only at the first item. A string property is an error message and is thrown as
        /// Exception, and a feature property holds a reader, which is closed. A null collection or
        /// a null first item does nothing.
        /// </summary>
        public static void ReleaseReader(MgPropertyCollection res)
        {
            if (null != res)
            {
                MgProperty prop = res.GetItem(0);

                if (null != prop) // prop is null if there is no reader
                {
                    // check if it is an error string
                    if (prop is MgStringProperty)
                        throw new Exception(((MgStringProperty)prop).GetValue());

                    // otherwise we have a feature reader, close it
                    MgFeatureReader featReader = ((MgFeatureProperty)prop).GetValue();

                    if (null != featReader)
                    {
                        featReader.Close();
                        featReader = null;
                    }
                }
            }
        }

        /// <summary>
        /// Matches on the full layer definition identifier, exact and case-sensitive; returns the
        /// first match, or null.
        /// </summary>
        public static MgLayer FindLayer(MgLayerCollection layers, String layerDef)
        {
            for (int i = 0; i < layers.GetCount(); i++)
            {
                MgLayer layer = (MgLayer)layers.GetItem(i);

                if (layer.GetLayerDefinition().ToString() == layerDef)
                {
                    return layer;
                }
            }

            return null;
        }


        /// <summary>
        /// Compares lower-cased names under the current culture; the first match wins, and null
        /// means none.
        /// </summary>
        public static MgLayer FindLayerByName(MgLayerCollection layers, String layerName)
        {
            for (int i = 0; i < layers.GetCount(); i++)
            {
                if (layers.GetItem(i).GetName().ToLower() == layerName.ToLower())
                {
                    return layers.GetItem(i) as MgLayer;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the LocationMarker layer by exact, case-sensitive name, saves the map, resets
        /// the form with kanam at 10000 and emits script to refresh the map frame. The feature
        /// source stays in the session repository.
        /// </summary>
        private void ClearSessions()
        {
            try
            {
                InitializeWebTier();

                MgUserInformation userInfo = new MgUserInformation(mgSessionId);
                MgSiteConnection siteConnection = new MgSiteConnection();
                siteConnection.Open(userInfo);
                MgResourceService resourceService = (MgResourceService)siteConnection
                        .CreateService(MgServiceType.ResourceService);
                MgFeatureService featureService = (MgFeatureService)siteConnection
                        .CreateService(MgServiceType.FeatureService);

                MgMap map = new MgMap();
                map.Open(resourceService, mgMap);
                MgLayerCollection layers = map.GetLayers();

                string locationMarkerName = "LocationMarker";
                MgLayer locationMarkerLayer = null;
                foreach (MgLayer layer in layers)
                {
                    if (layer.Name == locationMarkerName)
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

        /// <summary>
        /// Does the same removal and reset as ClearSessions, on request; the two bodies are
        /// identical and must be changed together to stay so.
        /// </summary>
        protected void Button3_Click(object sender, EventArgs e)
        {
            try
            {
                InitializeWebTier();

                MgUserInformation userInfo = new MgUserInformation(mgSessionId);
                MgSiteConnection siteConnection = new MgSiteConnection();
                siteConnection.Open(userInfo);
                MgResourceService resourceService = (MgResourceService)siteConnection
                        .CreateService(MgServiceType.ResourceService);
                MgFeatureService featureService = (MgFeatureService)siteConnection
                        .CreateService(MgServiceType.FeatureService);

                MgMap map = new MgMap();
                map.Open(resourceService, mgMap);
                MgLayerCollection layers = map.GetLayers();

                string locationMarkerName = "LocationMarker";
                MgLayer locationMarkerLayer = null;
                foreach (MgLayer layer in layers)
                {
                    if (layer.Name == locationMarkerName)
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
