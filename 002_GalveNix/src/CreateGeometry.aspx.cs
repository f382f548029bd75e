using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using OSGeo.MapGuide;

public partial class filter_classes_CreateGeometry : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["COMMAND"] == "ClearGeom")
        {
            ClearSpatialFilter();
        }
        else
        {
            ShowSpatialFilter();
        }
        Response.Write("<script>try{parent.mapFrame.Refresh();}catch(e){}</script>");
    }

    public bool ClearSpatialFilter()
    {
        bool ret = true;
        MgUserInformation userInfo = new MgUserInformation(Request["SESSION"]);
        MgSiteConnection con = new MgSiteConnection();

        con.Open(userInfo);

        MgResourceIdentifier fsId = new MgResourceIdentifier("Session:" + Request["SESSION"] + "//Filter.FeatureSource");

        MgResourceService resourceService = con.CreateService(MgServiceType.ResourceService) as MgResourceService;

        MgFeatureService svcFeature = con.CreateService(MgServiceType.FeatureService) as MgFeatureService;

        MgMap map = new MgMap();
        map.Open(resourceService, Request["MAPNAME"]);

        MgFeatureCommandCollection featCmdCol = new MgFeatureCommandCollection();
        MgLayer lyr = null;
        MgLayerCollection lc = map.GetLayers();
        if (lc.Contains("_QuerySpatialFilter"))
        {
            lyr = (MgLayer)lc.GetItem("_QuerySpatialFilter");

            featCmdCol.Add(new MgDeleteFeatures("Filter", "ID > 0"));
            svcFeature.UpdateFeatures(fsId, featCmdCol, false);


            lc.Remove(lyr);
            map.Save(resourceService);
        }


        return ret;

    }

    public bool ShowSpatialFilter()
    {
        bool ret = true;
        MgUserInformation userInfo = new MgUserInformation(Request["SESSION"]);
        MgSiteConnection con = new MgSiteConnection();

        con.Open(userInfo);

        MgResourceIdentifier fsId = new MgResourceIdentifier("Session:" + Request["SESSION"] + "//Filter.FeatureSource");

        MgResourceService resourceService = con.CreateService(MgServiceType.ResourceService) as MgResourceService;

        MgFeatureService svcFeature = con.CreateService(MgServiceType.FeatureService) as MgFeatureService;

        MgFeatureCommandCollection featCmdCol = new MgFeatureCommandCollection();

        MgMap map = new MgMap();
        map.Open(resourceService, Request["MAPNAME"]);

        MgLayer lyr = null;
        MgLayerCollection lc = map.GetLayers();
        if (lc.Contains("_QuerySpatialFilter"))
        {
            lyr = (MgLayer)lc.GetItem("_QuerySpatialFilter");
        }
        else
        {
            //new layer
            MgFeatureSchema schema = CreateFilterSchema();

            MgCreateSdfParams param = new MgCreateSdfParams("MAPCS", map.GetMapSRS(), schema);

            svcFeature.CreateFeatureSource(fsId, param);

            MgResourceIdentifier ldfId = new MgResourceIdentifier("Session:" + Request["SESSION"] + "//Filter.LayerDefinition");
            string ldfTemplate = System.IO.File.ReadAllText(GetQueryXmlTemplatePath());

            ldfTemplate = ldfTemplate.Replace("%s", fsId.ToString());

            MgByteReader reader = new MgByteReader(ldfTemplate, "text/xml");

            resourceService.SetResource(ldfId, reader, null);

            lyr = new MgLayer(ldfId, resourceService);
            lyr.SetName("_QuerySpatialFilter");
            lyr.SetLegendLabel("תחום זמני");
            lyr.SetDisplayInLegend(true);
            lyr.SetSelectable(true);
            lyr.ForceRefresh();
            lyr.NeedsRefresh();

            lc.Insert(0, lyr);
        }
        lyr.SetVisible(true);
        map.Save(resourceService);

        MgPolygon pg = CreatePolygonFromGeomText(Request["GEOMTEXT"].ToString());
        MgAgfReaderWriter agfReadWrite = new MgAgfReaderWriter();
        MgByteReader geomReader = agfReadWrite.Write(pg);

        MgPropertyCollection propCol = new MgPropertyCollection();
        propCol.Add(new MgGeometryProperty("Geometry", geomReader));

        try
        {
            featCmdCol.Add(new MgInsertFeatures("Filter", propCol));
            svcFeature.UpdateFeatures(fsId, featCmdCol, false);
        }
        catch
        {

        }

        return ret;

    }

    private MgFeatureSchema CreateFilterSchema()
    {
        MgFeatureSchema schema = new MgFeatureSchema();
        schema.SetName("FilterSchema");

        MgClassDefinition clsDef = new MgClassDefinition();
        clsDef.SetName("Filter");

        MgPropertyDefinitionCollection clsProps = clsDef.GetProperties();

        MgDataPropertyDefinition idProp = new MgDataPropertyDefinition("ID");
        idProp.SetDataType(MgPropertyType.Int32);
        idProp.SetReadOnly(true);
        idProp.SetNullable(false);
        idProp.SetAutoGeneration(true);
        clsProps.Add(idProp);


        MgGeometricPropertyDefinition geomProp = new MgGeometricPropertyDefinition("Geometry");
        geomProp.SetGeometryTypes((int)MgFeatureGeometricType.Surface);
        geomProp.SetHasElevation(false);
        geomProp.SetHasMeasure(true);
        geomProp.SetReadOnly(false);
        geomProp.SetSpatialContextAssociation("MAPCS");
        clsProps.Add(geomProp);

        MgPropertyDefinitionCollection idProps = clsDef.GetIdentityProperties();
        idProps.Add(idProp);

        clsDef.SetDefaultGeometryPropertyName("Geometry");

        MgClassDefinitionCollection classes = schema.GetClasses();
        classes.Add(clsDef);


        return schema;
    }

    private MgPolygon CreatePolygonFromGeomText(string geomText)
    {
        MgGeometryFactory geomFac = new MgGeometryFactory();
        string[] points = geomText.Split(',');
        int cnt = int.Parse(points[0]);
        MgCoordinateCollection coordinates = new MgCoordinateCollection();
        for (int i = 0; i < cnt; i++)
        {
            MgCoordinate coord = geomFac.CreateCoordinateXY(double.Parse(points[i * 2 + 1]), double.Parse(points[i * 2 + 2]));
            coordinates.Add(coord);
        }

        MgLinearRing lnr = geomFac.CreateLinearRing(coordinates);
        MgPolygon pol = geomFac.CreatePolygon(lnr, null);



        return pol;
    }

    private string GetQueryXmlTemplatePath()
    {
        string path = Request.ServerVariables["APPL_PHYSICAL_PATH"] + "templates\\measurelayerdefinition.xml";
        return path;
    }
}
