/*
 * Draws a temporary query polygon on a MapGuide map, or clears it, in the session named by the
 * SESSION request value. Page_Load picks ClearSpatialFilter when COMMAND is "ClearGeom" and
 * ShowSpatialFilter in every other case, then tells the parent map frame to refresh. Both methods
 * open the map named by MAPNAME. They also share the session resource Filter.FeatureSource and the
 * layer name "_QuerySpatialFilter", so these strings must stay the same in both. ShowSpatialFilter
 * creates the feature source and the layer on first use and then inserts one polygon, which it
 * parses from GEOMTEXT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using OSGeo.MapGuide;

public partial class filter_classes_CreateGeometry : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // this page creates and draws a query geometry on the map
        // 
        GalveNix.utilityfunctions.InitializeWebTiers();
        // A missing COMMAND gives null, which is not equal to "ClearGeom", so a request without
        // COMMAND draws. Neither method's return value is checked.
        if (Request["COMMAND"] == "ClearGeom") ClearSpatialFilter();
        else ShowSpatialFilter();

        // This line is reached only if the chosen method does not throw, because neither method
        // catches errors from opening the session or the map.
        Response.Write("<script>try{parent.mapFrame.Refresh();}catch(e){}</script>");

    }

    /// <summary>
    /// Returns true on every path. If the filter layer is not in the map, nothing is deleted and
    /// the map is not saved.
    /// </summary>
    public bool ClearSpatialFilter()
    {
        bool bResult = true;

        MgUserInformation UserInfo = new MgUserInformation(Request["SESSION"]);
        MgSiteConnection m_mgSiteConnection = new MgSiteConnection();
        m_mgSiteConnection.Open(UserInfo);

        //the feature source that holds our filter geometry
        MgResourceIdentifier filterFeatSource =
                             new MgResourceIdentifier("Session:"
                                                      + Request["SESSION"]
                                                      + "//Filter.FeatureSource");


        MgResourceService resSvc = (MgResourceService)m_mgSiteConnection.CreateService(MgServiceType.ResourceService);
        MgFeatureService ftrSvc = (MgFeatureService)m_mgSiteConnection.CreateService(MgServiceType.FeatureService);

        MgMap currentMap = new MgMap();
        currentMap.Open(resSvc, Request["MAPNAME"]);

        MgFeatureCommandCollection mgFeatCmdColl = new MgFeatureCommandCollection();

        MgLayer filterLayer = null;
        MgLayerCollection allLayers = currentMap.GetLayers();
        if (allLayers.Contains("_QuerySpatialFilter"))
        {
            filterLayer = (MgLayer)allLayers.GetItem("_QuerySpatialFilter");

            mgFeatCmdColl.Add(new MgDeleteFeatures("Filter", "ID > 0"));

            ftrSvc.UpdateFeatures(filterFeatSource, mgFeatCmdColl, false);
            // Removing the layer changes only the map opened in memory. The Save below is what
            // stores the change in the session repository.
            allLayers.Remove(filterLayer);

            currentMap.Save(resSvc);
        }
        return bResult;
    }

    /// <summary>
    /// Returns false only when inserting the polygon fails. Errors in opening the map, creating
    /// resources or parsing GEOMTEXT are thrown to the caller.
    /// </summary>
    public bool ShowSpatialFilter()
    {
        bool bResult = true;

        MgUserInformation UserInfo = new MgUserInformation(Request["SESSION"]);
        MgSiteConnection m_mgSiteConnection = new MgSiteConnection();
        m_mgSiteConnection.Open(UserInfo);

        //the feature source that holds our filter geometry
        MgResourceIdentifier filterFeatSource =
                             new MgResourceIdentifier("Session:"
                                                      + Request["SESSION"]
                                                      + "//Filter.FeatureSource");


        MgResourceService resSvc = (MgResourceService)m_mgSiteConnection.CreateService(MgServiceType.ResourceService);
        MgFeatureService ftrSvc = (MgFeatureService)m_mgSiteConnection.CreateService(MgServiceType.FeatureService);
        MgFeatureCommandCollection mgFeatCmdColl = new MgFeatureCommandCollection();

        //------------------------------------------------------
        //Open the map requested and (if it doesn't already exist)
        //add the _Filter layer to the map under the selection
        //------------------------------------------------------
        MgMap currentMap = new MgMap();
        currentMap.Open(resSvc, Request["MAPNAME"]);
        MgLayer filterLayer = null;
        MgLayerCollection allLayers = currentMap.GetLayers();

        // An existing layer is reused as it is. No earlier polygons are deleted here, so each call
        // adds one more feature to the same source.
        if (allLayers.Contains("_QuerySpatialFilter"))
        {
            filterLayer = (MgLayer)allLayers.GetItem("_QuerySpatialFilter");
        }
        else
        {
            //create a feature source to hold our filter geometry
            MgFeatureSchema mgFeatSchema = CreateFilterSchema();
            // The spatial context is named "MAPCS" and takes the map's own coordinate system. The
            // geometry property in CreateFilterSchema refers to it by that same name.
            MgCreateSdfParams mgcreateSDFParams = new MgCreateSdfParams("MAPCS", currentMap.GetMapSRS(), mgFeatSchema);

            ftrSvc.CreateFeatureSource(filterFeatSource, mgcreateSDFParams);

            //create a runtime layer to display the filter geometry on the map

            //create a layer definition for the new layer
            MgResourceIdentifier queryLDfrId = new MgResourceIdentifier("Session:"
                                                                        + Request["SESSION"]
                                                                        + "//Filter.LayerDefinition");

            string strLdfContent = System.IO.File.ReadAllText(GetQueryXmlTemplatePath());
            // Every "%s" in the template is replaced by the feature source identifier, which binds
            // the layer definition to this session's filter data.
            strLdfContent = strLdfContent.Replace("%s", filterFeatSource.ToString());
            MgByteReader ldfByteReader = new MgByteReader(strLdfContent, "text/xml");

            resSvc.SetResource(queryLDfrId, ldfByteReader, null);

            //create the new layer
            filterLayer = new MgLayer(queryLDfrId, resSvc);
            // This name is the key that both methods look up, so changing it here breaks both the
            // reuse check and the clearing.
            filterLayer.SetName("_QuerySpatialFilter");
            filterLayer.SetLegendLabel("תחום זמני");
            filterLayer.SetDisplayInLegend(true);
            filterLayer.SetSelectable(true);
            filterLayer.ForceRefresh();
            filterLayer.NeedsRefresh();
            // Inserting at index 0 puts the filter layer first in the map's layer collection.
            allLayers.Insert(0, filterLayer);
        }
        //ensure the filter checkbox is checked so we will see the geometry
        //heere on the map and in the legend
        filterLayer.SetVisible(true);

        //Save the updated map
        currentMap.Save(resSvc);


        //create a polygon from the geometry string
        MgPolygon filterPolygon = CreatePolygonFromGeomText(Request["GEOMTEXT"].ToString());

        //convert the polygon to AGF format, then into a byte reader
        MgAgfReaderWriter agfReaderWriter = new MgAgfReaderWriter();
        MgByteReader agfBytes = agfReaderWriter.Write(filterPolygon);

        //create a property collection with the geometry byte reader property
        MgPropertyCollection mgFeatProps = new MgPropertyCollection();
        // "Geometry" must match the geometric property name set in CreateFilterSchema.
        MgGeometryProperty geomProp = new MgGeometryProperty("Geometry", agfBytes);
        mgFeatProps.Add(geomProp);


        //add a feature with the geometry property to the feature source

        try
        {
            mgFeatCmdColl.Add(new MgInsertFeatures("Filter", mgFeatProps));
            ftrSvc.UpdateFeatures(filterFeatSource, mgFeatCmdColl, false);
        }
        catch { bResult = false; }

        return bResult;
    }

    private MgFeatureSchema CreateFilterSchema()
    {
        MgFeatureSchema mgFeatSchema = new MgFeatureSchema();
        mgFeatSchema.SetName("FilterSchema");

        MgClassDefinition mgClassDef = new MgClassDefinition();
        mgClassDef.SetName("Filter");

        MgPropertyDefinitionCollection mgPropDefs = mgClassDef.GetProperties();

        MgDataPropertyDefinition mgIdPropDef = new MgDataPropertyDefinition("ID");
        mgIdPropDef.SetDataType(MgPropertyType.Int32);
        mgIdPropDef.SetReadOnly(true);
        mgIdPropDef.SetNullable(false);
        mgIdPropDef.SetAutoGeneration(true);
        mgPropDefs.Add(mgIdPropDef);

        MgGeometricPropertyDefinition mgGeomPropDef = new MgGeometricPropertyDefinition("Geometry");
        // Surface is the geometry type that allows the polygons written by ShowSpatialFilter.
        mgGeomPropDef.SetGeometryTypes(MgFeatureGeometricType.Surface);
        mgGeomPropDef.SetHasElevation(false);
        mgGeomPropDef.SetHasMeasure(true);
        mgGeomPropDef.SetReadOnly(false);
        mgGeomPropDef.SetSpatialContextAssociation("MAPCS");
        mgPropDefs.Add(mgGeomPropDef);

        MgPropertyDefinitionCollection mgIdProps = mgClassDef.GetIdentityProperties();
        mgIdProps.Add(mgIdPropDef);

        mgClassDef.SetDefaultGeometryPropertyName("Geometry");

        mgFeatSchema.GetClasses().Add(mgClassDef);
        return mgFeatSchema;
    }

    /// <summary>
    /// Expects a point count followed by x,y pairs. For example, "3,0,0,10,0,10,10" gives iPoints 3
    /// and the coordinates (0,0), (10,0) and (10,10), read from indexes c*2+1 and c*2+2. Too few
    /// values throw IndexOutOfRangeException, and non-numeric values throw FormatException.
    /// </summary>
    private MgPolygon CreatePolygonFromGeomText(string geomText)
    {
        MgGeometryFactory geomFactory = new MgGeometryFactory();
        string[] CoordArr = geomText.Split(',');
        int iPoints = int.Parse(CoordArr[0]);

        //create the polygon geometry
        MgCoordinateCollection mgCoords = new MgCoordinateCollection();
        for (int c = 0; c < iPoints; c++)
        {
            // The coordinates are used exactly as given. No closing point is added here, so
            // closing the ring is left to the caller's input.
            MgCoordinate mgCoord = geomFactory.CreateCoordinateXY(double.Parse(CoordArr[(c * 2) + 1]), double.Parse(CoordArr[(c * 2) + 2]));
            mgCoords.Add(mgCoord);
        }
        MgLinearRing mgRing = geomFactory.CreateLinearRing(mgCoords);
        // Passing null for the inner rings gives a polygon with no holes.
        MgPolygon mgPolygon = geomFactory.CreatePolygon(mgRing, null);
        return mgPolygon;
    }

    private string GetQueryXmlTemplatePath()
    {
        // The template path is built by plain string concatenation onto the application's physical
        // path from the server variables.
        string xmlPath = Request.ServerVariables["APPL_PHYSICAL_PATH"] + "templates\\measurelayerdefinition.xml";

        return xmlPath;
    }
}
