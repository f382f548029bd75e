/*
 * Manages MapGuide markup layers using request arguments read through GetParameter.
 * MarkupManager's constructor opens a site connection for the SESSION argument and settles
 * libraryPath, the folder that holds markup resources. CreateMarkup writes an SDF feature source
 * and a styled layer definition there. OpenMarkup and CloseMarkup add or remove that layer in the
 * map named by MAPNAME and save the map, and DeleteMarkup removes the stored resources.
 * GetAvailableMarkup lists layer definitions in the library folder, GetOpenMarkup lists those on
 * the map, and MarkupSchemaFactory supplies the schema CreateMarkup stores.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Web;
using OSGeo.MapGuide;
using System.Xml;
using System.Diagnostics;
using System.Reflection;

namespace CALVETIA.Extensions.markup
{    
	public class MarkupManager : utilityfunctions
	{
        /// <summary>
        /// Well-known-text projected coordinate system: a transverse Mercator grid in metres on the
        /// GRS1980 spheroid.
        /// </summary>
        public const string LL84WKT = "PROJCS[\"Israel.IsraeliGrid\",GEOGCS[\"Israel.LL\",DATUM[\"Israel\",SPHEROID[\"GRS1980\",6378137.000,298.25722210],TOWGS84[-48.0000,55.0000,52.0000,0.000000,0.000000,0.000000,0.00000000]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.017453292519943295]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"false_easting\",219529.584],PARAMETER[\"false_northing\",626907.390],PARAMETER[\"scale_factor\",1.000006700000],PARAMETER[\"central_meridian\",35.20451694444445],PARAMETER[\"latitude_of_origin\",31.73439361111111],UNIT[\"Meter\",1.00000000000000]]";
        /// <summary>
        /// Returns IsJITTrackingEnabled from the first DebuggableAttribute declared directly on the
        /// assembly, or false when it has none.
        /// </summary>
        public static bool IsDebugAssembly(Assembly assm) 
        {
            foreach (object attr in assm.GetCustomAttributes(false))
            {
                if (attr is DebuggableAttribute) {
                    return ((DebuggableAttribute)attr).IsJITTrackingEnabled;
                }
            }
            return false;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so a missing MarkupLibraryPath
        /// setting throws NullReferenceException outside the constructor's try. Paths are joined by
        /// plain concatenation below, so the value should end with a folder separator.
        /// </summary>
        private string libraryPath = ConfigurationManager.AppSettings["MarkupLibraryPath"].ToString();
        private NameValueCollection args = null;
        /// <summary>
        /// Opened by the constructor with the SESSION argument; every method except CreateMarkup
        /// uses this connection.
        /// </summary>
        private MgSiteConnection site = null;

        public MarkupManager(NameValueCollection incomingArgs)
        {
            try
            {
                args = incomingArgs;
                site = new MgSiteConnection();
                site.Open(
                    new MgUserInformation(
                    GetParameter(this.args, "SESSION")
                    )
                    );
                // A non-empty DIR argument replaces the configured library path for this instance.
                if (!String.IsNullOrEmpty(GetParameter(args, "DIR")))
                    libraryPath = GetParameter(args, "DIR");
                else {
                    MgResourceService resourceService = (MgResourceService)site.CreateService(MgServiceType.ResourceService);

                    MgMap map = new MgMap();
                    map.Open(resourceService, GetParameter(args, "MAPNAME"));
                    string path = map.MapDefinition.Path;
                    if (path.ToLower().EndsWith("maps"))
                        path = path.Substring(0, path.Length-4);
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        //get a list of other available "library" markup definitions that haven't been added to the map
        //returns a hash of [path/name-resourceidentifier]=>[friendlyName] values
        public Hashtable GetAvailableMarkup()
        {
            // Keys are full resource identifier strings and values their bare names, so a repeated
            // identifier overwrites its earlier entry.
            Hashtable resultList = new Hashtable();

            MgResourceService resourceService = (MgResourceService)site.CreateService(
				MgServiceType.ResourceService);

            #region Recurse through folder looking for Layer Definition files
            MgResourceIdentifier libraryIdentifier = new MgResourceIdentifier(libraryPath);
            try
            {
                // Depth 1 limits the listing to the folder's direct contents, filtered to layer
                // definitions. The reply is XML with one ResourceId element per resource.
                MgByteReader availMarkup = resourceService.EnumerateResources(libraryIdentifier, 1, "LayerDefinition"); ;
                string availMarkupString = availMarkup.ToString();
                System.Xml.XmlDocument result = new System.Xml.XmlDocument();
                result.LoadXml(availMarkupString);
                System.Xml.XmlNodeList resourceIDs = result.GetElementsByTagName("ResourceId");
                foreach (System.Xml.XmlElement id in resourceIDs)
                {
                    MgResourceIdentifier mgResID = new MgResourceIdentifier(id.InnerText);
                    resultList[mgResID.ToString()] = mgResID.GetName();
                }
            }
            catch (MgResourceNotFoundException)
            {
                // When the library folder is missing it is created with no content or header, and
                // the empty table is returned.
                resourceService.SetResource(libraryIdentifier, null, null);
            }
            #endregion Recurse through folder looking for Layer Definition files

            return resultList;
        }

        /// <summary>
        /// Adds the layer definition named by MARKUPLAYER to the MAPNAME map inside the "_Markup"
        /// group, creating the group on first use.
        /// </summary>
        public void OpenMarkup()
        {
            //Create a mapguide object
            MgResourceService resourceService = (MgResourceService)site.CreateService(
				MgServiceType.ResourceService);

            MgMap mgMap = new MgMap();
            mgMap.Open(
				resourceService,
				GetParameter(this.args, "MAPNAME")
				);

            MgLayerGroup layerGroup = null;
            MgLayerGroupCollection groups = mgMap.GetLayerGroups();

            // An existing group is reused, so several markup layers share one folder, which is
            // kept out of the legend.
            if (groups.Contains("_Markup")) {
                layerGroup = groups.GetItem("_Markup");
            } else {
                //Create a new MgLayerGroup (folder) to put our new layer in
                layerGroup = new MgLayerGroup("_Markup");
                layerGroup.SetVisible(true);
                layerGroup.SetLegendLabel("Markup");
                layerGroup.SetDisplayInLegend(false);
                //Add the layer group to the map
                groups.Add(layerGroup);
            }

            MgResourceIdentifier layerDefinition = new MgResourceIdentifier(GetParameter(args, "MARKUPLAYER"));
            MgLayer layer = new MgLayer(layerDefinition, resourceService);
            //_MyMarkup
            layer.SetName("_"+layerDefinition.GetName());
            layer.SetLegendLabel(layerDefinition.GetName());
            layer.SetDisplayInLegend(false);
            layer.SetSelectable(true);
            layer.SetGroup(layerGroup);

            //Add the layer to the map
            mgMap.GetLayers().Insert(0, layer);
            // Without Save, the layer inserted at index 0 would exist only in this request's copy
            // of the map.
            mgMap.Save(resourceService);
        }

        /// <summary>
        /// Removes the map layer that OpenMarkup added for the OPENMARKUP identifier, found by the
        /// same "_" plus resource-name rule, then saves the map. The library resources are left in
        /// place.
        /// </summary>
        public void CloseMarkup()
        {
            MgResourceService resourceService = (MgResourceService)site.CreateService(
				MgServiceType.ResourceService);
            MgMap mgMap = new MgMap();
            mgMap.Open(
				resourceService,
				GetParameter(this.args, "MAPNAME"));
            MgResourceIdentifier markupDefinition = new MgResourceIdentifier(GetParameter(args, "OPENMARKUP"));
            int layerPos = mgMap.GetLayers().IndexOf("_"+markupDefinition.GetName());
            mgMap.GetLayers().RemoveAt(layerPos);
            mgMap.Save(resourceService);
        }

        /// <summary>
        /// Creates both library resources for a markup named MARKUPNAME: an SDF feature source and
        /// a layer definition that points at it. It opens its own connection from mgSessionId, and
        /// mgMap names the map whose coordinate system the SDF takes.
        /// </summary>
        public void CreateMarkup(string mgSessionId, string mgMap)
        {
            MgUserInformation mgUserInfo = new MgUserInformation(mgSessionId);
            MgSiteConnection mgSiteConnection = new MgSiteConnection();
            mgSiteConnection.Open(mgUserInfo);

            MgResourceService resourceService = (MgResourceService)mgSiteConnection.CreateService(MgServiceType.ResourceService);
            MgFeatureService featureService = (MgFeatureService)mgSiteConnection.CreateService(MgServiceType.FeatureService);

            MgMap map = new MgMap();
            map.Open(resourceService, mgMap);

            //Create an SDF feature source. The SDF will contain the feature just added.
            MgResourceIdentifier featureSource = new MgResourceIdentifier(libraryPath
                + GetParameter(args, "MARKUPNAME") + ".FeatureSource");

            MgFeatureSchema schema = MarkupSchemaFactory.CreateMarkupSchema();

            //Create using the selected spatial context and the schema created above
            MgCreateSdfParams createSdfParams = new MgCreateSdfParams("XY-M", map.MapSRS, schema);
            featureService.CreateFeatureSource(featureSource, createSdfParams);
            // Plain quotes: HtmlEncode below escapes the expression once for the XML.
            string urlWCS = "concat('" + GetParameter(args, "MARKUPURL") + "', " +
                                         "concat('?key=', \"ID\")" +
                                         ")";
            // Turns a transparency percentage into a two-digit hex alpha using integer division:
            // 25 gives 255*75/100 = 191, "BF"; 0 gives "FF" and 100 gives "00". An empty or
            // non-numeric value makes int.Parse throw.
            String fillTransparency = String.Format("{0:X2}", (255*(100-int.Parse(GetParameter(args, "FILLTRANSPARENCY"))))/100);
            // These flags test only for a non-empty argument, so any value, even "false", turns
            // them on. The background alpha is either fully opaque or fully clear.
            String fillBackAlpha = GetParameter(args, "FILLBACKTRANS").Length>0 ? "FF" : "00";
            String labelBold = GetParameter(args, "LABELBOLD").Length>0 ? "true" : "false";
            String labelItalic = GetParameter(args, "LABELITALIC").Length>0 ? "true" : "false";
            String labelUnderline = GetParameter(args, "LABELUNDERLINE").Length>0 ? "true" : "false";

            // The template is read from disk on every call, under the application's physical root.
            string layerDefinitionTemplate = File.ReadAllText(
                HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"]
                +"Extensions\\markup\\templates\\markuplayerdefinition.xml");
            // Placeholders are positional: {0} is the feature source, 1–24 point styling with
            // labels, 25–37 line styling, 38–44 polygon fill and border, and 45 the link
            // expression. Because String.Format is used, literal braces in the template must be
            // doubled. Colours get an alpha prefix, "FF" for opaque, so they are expected as six
            // hex digits.
            layerDefinitionTemplate = String.Format(layerDefinitionTemplate,
                featureSource.ToString(),	
				//Point
                /*1*/GetParameter(args, "LABELSIZEUNITS"), GetParameter(args, "LABELFONTSIZE"), GetParameter(args, "LABELFONTSIZE"),
                /*4*/"FF"+GetParameter(args, "LABELFORECOLOR"), "FF"+GetParameter(args, "LABELBACKCOLOR"), GetParameter(args, "LABELBACKSTYLE"),
                /*7*/labelBold, labelItalic, labelUnderline,
                /*10*/GetParameter(args, "MARKERSIZEUNITS"), GetParameter(args, "MARKERSIZE"), GetParameter(args, "MARKERSIZE"),
                /*13*/GetParameter(args, "MARKERTYPE"), "FF"+GetParameter(args, "MARKERCOLOR"), "FF"+GetParameter(args, "MARKERCOLOR"),
                /*16*/GetParameter(args, "LABELSIZEUNITS"), GetParameter(args, "LABELFONTSIZE"), GetParameter(args, "LABELFONTSIZE"),
                /*19*/"FF"+GetParameter(args, "LABELFORECOLOR"), "FF"+GetParameter(args, "LABELBACKCOLOR"), GetParameter(args, "LABELBACKSTYLE"),
                /*22*/labelBold, labelItalic, labelUnderline,
                //Line
                /*25*/GetParameter(args, "LINEPATTERN"), GetParameter(args, "LINETHICKNESS"), "FF"+GetParameter(args, "LINECOLOR"), GetParameter(args, "LINESIZEUNITS"),
                /*29*/GetParameter(args, "LABELSIZEUNITS"), GetParameter(args, "LABELFONTSIZE"), GetParameter(args, "LABELFONTSIZE"),
                /*32*/"FF"+GetParameter(args, "LABELFORECOLOR"), "FF"+GetParameter(args, "LABELBACKCOLOR"), GetParameter(args, "LABELBACKSTYLE"),
                /*35*/labelBold, labelItalic, labelUnderline,
                //Polygon
                /*38*/GetParameter(args, "FILLPATTERN"), fillTransparency+GetParameter(args, "FILLFORECOLOR"), fillBackAlpha+GetParameter(args, "FILLBACKCOLOR"),
                /*41*/GetParameter(args, "BORDERPATTERN"), GetParameter(args, "BORDERTHICKNESS"), "FF"+GetParameter(args, "BORDERCOLOR"), GetParameter(args, "BORDERSIZEUNITS"),
                //Custom URLs
                /*45*/HttpContext.Current.Server.HtmlEncode(urlWCS)
                );//end of format layer definition
            // The filled XML is stored as the layer definition beside its feature source.
            MgByteReader content = new MgByteReader(layerDefinitionTemplate, "text/xml");
            resourceService.SetResource(new MgResourceIdentifier(libraryPath
                + GetParameter(args, "MARKUPNAME") + ".LayerDefinition"), content, null);
        }//end of CreateMarkup()

        /// <summary>
        /// Deletes the layer definition named by MARKUPLAYER and the feature source with the same
        /// bare name under libraryPath. The map is opened but neither changed nor saved, so taking
        /// the layer off the map is CloseMarkup's job. Failures propagate as exceptions, so a
        /// return always carries true.
        /// </summary>
        public bool DeleteMarkup()
        {
            //Create a mapguide object
            bool rslt = false;
            MgResourceService resourceService = (MgResourceService)site.CreateService(
				MgServiceType.ResourceService);
            MgFeatureService featureService = (MgFeatureService)site.CreateService(
                MgServiceType.FeatureService);

            MgResourceIdentifier layerDefinition = new MgResourceIdentifier(GetParameter(args, "MARKUPLAYER"));
            MgResourceIdentifier featureSource = new MgResourceIdentifier(libraryPath
				+ layerDefinition.GetName() + ".FeatureSource");
            MgMap mgMap = new MgMap();
            mgMap.Open(
                resourceService,
                GetParameter(args, "MAPNAME")
                );

            resourceService.DeleteResource(layerDefinition);
            resourceService.DeleteResource(featureSource);
            rslt = true;

            return rslt;
        }

        //get a list of other available "library" markup definitions that have been added to the map
        //returns a hash of [path/name-resourceidentifier]=>[friendlyName] values
        public Hashtable GetOpenMarkup()
        {
            // Keys are rebuilt from libraryPath and each layer's legend label, which OpenMarkup
            // sets to the resource name. A key therefore matches the real identifier only when the
            // layer came from libraryPath.
            Hashtable resultList = new Hashtable();

            MgResourceService resourceService = (MgResourceService)site.CreateService(
				MgServiceType.ResourceService);

            MgMap mgMap = new MgMap();
            mgMap.Open(
				resourceService,
				GetParameter(args, "MAPNAME"));
            MgLayerGroupCollection groups = mgMap.GetLayerGroups();
            if (groups.Contains("_Markup"))
            {
                #region Loop through map layers looking for layers in the "_Markup" group
                MgLayerCollection mapLayers = mgMap.GetLayers();
                for (int i = 0; i < mapLayers.GetCount(); ++i)
                {
                    MgLayer mapLayer = (MgLayer)mapLayers.GetItem(i);
                    // Layers that belong to no group are skipped by the null check.
                    if (mapLayer.GetGroup() != null && mapLayer.GetGroup().GetName().Equals("_Markup")) {
                        resultList[libraryPath + mapLayer.GetLegendLabel()
                               + ".LayerDefinition"] = mapLayer.GetLegendLabel();
                    }
                }
                #endregion Loop through map layers looking for layers in the "_Markup" group
            }

            return resultList;
        }
	}//class MarkupManager

    public class MarkupSchemaFactory {
        public static MgDataPropertyDefinition CreateIDProperty() {
            MgDataPropertyDefinition propertyID = new MgDataPropertyDefinition("ID");
            propertyID.SetDataType(MgPropertyType.Int32);
            propertyID.SetReadOnly(true);
            propertyID.SetNullable(false);
            // Turn on autogeneration for this property
            propertyID.SetAutoGeneration(true);
            return propertyID;
        }

        public static MgDataPropertyDefinition CreateIntProperty(String name, bool autoGeneration) {
            MgDataPropertyDefinition propertyID = new MgDataPropertyDefinition(name);
            propertyID.SetDataType(MgPropertyType.Int32);
            // Only a generated value is read-only; the caller supplies the others, as ProjectId.
            propertyID.SetReadOnly(autoGeneration);
            propertyID.SetNullable(false);
            // Turn on autogeneration for this property
            propertyID.SetAutoGeneration(autoGeneration);
            return propertyID;
        }

        public static MgDataPropertyDefinition CreateTextProperty(int length){
            MgDataPropertyDefinition propertyText = new MgDataPropertyDefinition("Text");
            propertyText.SetDataType(MgPropertyType.String);
            propertyText.SetLength(length);
            return propertyText;
        }

        public static MgDataPropertyDefinition CreateReverseTextProperty(int length){
            MgDataPropertyDefinition propertyText = new MgDataPropertyDefinition("ReverseText");
            propertyText.SetDataType(MgPropertyType.String);
            propertyText.SetLength(length);
            return propertyText;
        }

        /// <summary>
        /// geomType is a bit mask of MgFeatureGeometricType values; the property carries no
        /// elevation or measure.
        /// </summary>
        public static MgGeometricPropertyDefinition CreateGeometryProperty(int geomType){
            MgGeometricPropertyDefinition propertyGeom = new MgGeometricPropertyDefinition("Geometry");
            propertyGeom.SetGeometryTypes(geomType);
            propertyGeom.SetHasElevation(false);
            propertyGeom.SetHasMeasure(false);
            propertyGeom.SetReadOnly(false);
            propertyGeom.SetSpatialContextAssociation("LL84");
            return propertyGeom;
        }
        public static MgClassDefinition CreateMarkupClass() {
            MgClassDefinition theClass = new MgClassDefinition();

            // set class name and default geometry property
            theClass.SetName("Markup");

            // create ID property and make it the identity property
            MgPropertyDefinitionCollection properties = theClass.GetProperties();

            MgDataPropertyDefinition propertyID = CreateIDProperty();
            properties.Add(propertyID);
            properties.Add(CreateIntProperty("UID", true));
            properties.Add(CreateTextProperty(255));
            properties.Add(CreateReverseTextProperty(255));
            properties.Add(CreateIntProperty("ProjectId", false));
            
            // Create the geometry property for the class. It accepts points, curves
            // and surfaces, and the geometry will be associated with the LL84 spatial context
            properties.Add(CreateGeometryProperty(MgFeatureGeometricType.Point|MgFeatureGeometricType.Curve|MgFeatureGeometricType.Surface));
            
            // The same property object added above is registered as identity, so ID is both a
            // stored property and the key.
            theClass.GetIdentityProperties().Add(propertyID);
            theClass.SetDefaultGeometryPropertyName("Geometry");
            return theClass;
        }//end of CreateMarkupClass()

        //Create the MarkupSchema feature schema.
        public static MgFeatureSchema CreateMarkupSchema() {
            MgFeatureSchema schema = new MgFeatureSchema();

            schema.SetName("MarkupSchema");
            schema.GetClasses().Add(CreateMarkupClass());
            return schema;
        }//end of CreateMarkupSchema()
    }//class MarkupSchemaFactory
}//namespace CALVETIA.Extensions.markup
