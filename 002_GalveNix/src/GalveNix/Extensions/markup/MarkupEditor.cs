/*
 * Edits the markup features of one MapGuide session, reading every input from the request
 * arguments held in args. The constructor must run first: it opens the site connection from
 * SESSION, creates the resource and feature services, settles libraryPath and records whether the
 * markup class has a ProjectId property. The markup feature source is always addressed as
 * libraryPath plus the markup name plus ".FeatureSource", with features in its "Markup" class. The
 * Add methods parse GEOMETRY, build a geometry, pass it through GetTransform, write it as AGF
 * bytes, wrap it with CreatePropertyCollection and insert it. Listing, updating, deleting and
 * selection all go by the markup feature ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections.Specialized;
using OSGeo.MapGuide;
using System.Configuration;

namespace GalveNix.Extensions.markup
{
    public class MarkupEditor:utilityfunctions
    {
        /// <summary>
        /// Request arguments, read through GetParameter by every operation instead of being copied
        /// into fields.
        /// </summary>
        NameValueCollection args;
        MgSiteConnection site;
       private bool _hasProjectIdField = false;
        private MgResourceService _resourceService = null;
        private MgFeatureService _featureService = null;

        /// <summary>
        /// Read when the instance is created; a missing MarkupLibraryPath setting makes the indexer
        /// return null, so ToString throws before the constructor body runs.
        /// </summary>
        string libraryPath = ConfigurationManager.AppSettings["MarkupLibraryPath"].ToString();

        /// <summary>
        /// Needs SESSION, and either DIR or MAPNAME; OPENMARKUP must be present too, because
        /// FeatureHasProjectIdField builds the feature source path from it at the end.
        /// </summary>
        public MarkupEditor(NameValueCollection incomingArgs)
        {
            args = incomingArgs;
            site = new MgSiteConnection();
            site.Open(new OSGeo.MapGuide.MgUserInformation(GetParameter(args,"SESSION")));
            _resourceService = (MgResourceService)site.CreateService(MgServiceType.ResourceService);
            _featureService = (MgFeatureService)site.CreateService(MgServiceType.FeatureService);

            // A non-empty DIR argument replaces the library path; otherwise it stays the
            // MarkupLibraryPath setting.
            if (!string.IsNullOrEmpty(GetParameter(args, "DIR")))
            {
                libraryPath = GetParameter(args, "DIR");
            }
            else
            {
                MgMap map = new MgMap();
                map.Open(_resourceService, GetParameter(args, "MAPNAME"));
                string mgPath = map.MapDefinition.Path;
              
                if (mgPath.ToLower().EndsWith("maps"))
                {
                    mgPath = mgPath.Substring(0, mgPath.Length - 4);
                }
                libraryPath = ConfigurationManager.AppSettings["MarkupLibraryPath"].ToString();
            }
            FeatureHasProjectIdField();

        }

        public string GetMarkupLayer()
        {
            return GetParameter(args, "OPENMARKUP");
        }
        /// <summary>
        /// Takes the name part of the OPENMARKUP resource identifier, e.g. an identifier ending in
        /// "Notes.LayerDefinition" gives "Notes", and the source is then libraryPath +
        /// "Notes.FeatureSource".
        /// </summary>
        public string GetMarkupName()
        {
            MgResourceIdentifier resId = new MgResourceIdentifier(GetMarkupLayer());
            return resId.GetName();
        }

        /// <summary>
        /// Maps each feature's ID, as a string, to its trimmed Text; if an ID repeats, the text
        /// read last wins.
        /// </summary>
        public Dictionary<string,string> GetMarkupFeatures()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            MgResourceIdentifier resId = new MgResourceIdentifier(libraryPath + GetMarkupName() + ".FeatureSource");
            MgFeatureReader featureReader = _featureService.SelectFeatures(resId, "Markup", null);
            while (featureReader.ReadNext())
            {
                string key = featureReader.GetInt32("ID").ToString();
                string value = featureReader.GetString("Text").Trim();
                dictionary[key] = value;
            }
            featureReader.Close();

            // The pairs are sorted by text in ascending order before a new dictionary is built
            // from them.
            return dictionary.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value); 
        }

        

        /// <summary>
        /// Both coordinate systems are created from the SRS of the MAPNAME map, so the transform
        /// goes from that system to the same system. It also replaces _resourceService with a
        /// freshly created service.
        /// </summary>
        public MgCoordinateSystemTransform GetTransform()
        {

            MgCoordinateSystemFactory csFactory = new MgCoordinateSystemFactory();
            _resourceService = (MgResourceService)site.CreateService(MgServiceType.ResourceService);
            MgMap map = new MgMap();
            map.Open(_resourceService, GetParameter(args, "MAPNAME"));

            MgCoordinateSystem mapCS = csFactory.Create(map.GetMapSRS());
            MgCoordinateSystem layerCS = csFactory.Create(map.GetMapSRS());

            MgCoordinateSystemTransform toMapCSTransform = csFactory.GetTransform(mapCS, layerCS);
            
            return toMapCSTransform;
        }

        public void AddPoint()
        {
            MgGeometryFactory geometryFactory = new MgGeometryFactory();
            MgAgfReaderWriter agfRW = new MgAgfReaderWriter();

            // GEOMETRY is "x,y", e.g. "10.5,20" gives the point (10.5, 20). Later values are
            // ignored, and a missing y throws IndexOutOfRangeException.
            string[] xy_acc = GetParameter(args,"GEOMETRY").Split(',');

            MgCoordinate mgCoordinate = geometryFactory.CreateCoordinateXY(double.Parse(xy_acc[0]), double.Parse(xy_acc[1]));
            MgPoint mgPoint = geometryFactory.CreatePoint(mgCoordinate);
            
            mgPoint = (MgPoint)mgPoint.Transform(GetTransform());
            MgByteReader reader = agfRW.Write(mgPoint);
            MgPropertyCollection props = CreatePropertyCollection(reader);
            InsertMarkupFeature(props);
        }

        public void AddLineString()
        {
            MgGeometryFactory geometryFactory = new MgGeometryFactory();
            MgAgfReaderWriter agfRW = new MgAgfReaderWriter();

            // GEOMETRY is a count followed by x,y pairs, e.g. "2,0,0,5,5" gives (0,0) and (5,5).
            // The count is parsed as a double and truncated, so "2.0" also means 2. If there are
            // fewer than count pairs, the index goes out of range.
            string[] xy_acc = GetParameter(args, "GEOMETRY").Split(',');
            int coord_count = (int)double.Parse(xy_acc[0]);
            MgCoordinateCollection coordinates = new MgCoordinateCollection();
            
            for (int i = 0; i < coord_count; i++)
            {
                MgCoordinate mgCoordinate = geometryFactory.CreateCoordinateXY(double.Parse(xy_acc[i*2+1]), double.Parse(xy_acc[i*2 +2]));
                coordinates.Add(mgCoordinate);
            }

            MgLineString mgLineString = geometryFactory.CreateLineString(coordinates);

            mgLineString = (MgLineString)mgLineString.Transform(GetTransform());
            MgByteReader reader = agfRW.Write(mgLineString);
            MgPropertyCollection props = CreatePropertyCollection(reader);
            InsertMarkupFeature(props);


        }
        public void AddPolygon()
        {
            MgGeometryFactory geometryFactory = new MgGeometryFactory();
            MgAgfReaderWriter agfRW = new MgAgfReaderWriter();

            // Same GEOMETRY format as AddLineString; the ring is built from the points in the
            // order given.
            string[] xy_acc = GetParameter(args, "GEOMETRY").Split(',');
            int coord_count = (int)double.Parse(xy_acc[0]);
            MgCoordinateCollection coordinates = new MgCoordinateCollection();
            
            for (int i = 0; i < coord_count; i++)
            {
                MgCoordinate mgCoordinate = geometryFactory.CreateCoordinateXY(double.Parse(xy_acc[i * 2 + 1]), double.Parse(xy_acc[i * 2 + 2]));
                coordinates.Add(mgCoordinate);
            }

            MgLinearRing mgLinearRing = geometryFactory.CreateLinearRing(coordinates);

            // A null interior ring collection gives a polygon without holes.
            MgPolygon mgPolygon = geometryFactory.CreatePolygon(mgLinearRing, null);

            mgPolygon = (MgPolygon)mgPolygon.Transform(GetTransform());
            MgByteReader reader = agfRW.Write(mgPolygon);
            MgPropertyCollection props = CreatePropertyCollection(reader);
            InsertMarkupFeature(props);
        }

        public void AddBuffer()
        {
            MgMap map = new MgMap();
            map.Open(_resourceService,GetParameter(args, "MAPNAME"));

            MgSelection selection = new MgSelection(map);
            selection.Open(_resourceService, map.Name);

            MgReadOnlyLayerCollection layers = selection.GetLayers();
            // Buffers only when the saved selection spans exactly one layer; otherwise nothing is
            // inserted.
            if (layers!= null && layers.Count == 1)
            {
                
                //Get the selected features and collect their geometries
                MgFeatureQueryOptions query = new MgFeatureQueryOptions();
                query.SetFilter(selection.GenerateFilter(layers[0],layers[0].FeatureClassName));
                MgFeatureReader featureReader = _featureService.SelectFeatures(new MgResourceIdentifier(layers[0].FeatureSourceId), layers[0].FeatureClassName, query);

                MgAgfReaderWriter agfRW = new MgAgfReaderWriter();
                MgGeometryCollection geomColl = new MgGeometryCollection();

                // FeatureClassName must have the form "Schema:Class", e.g. "Parcels:Parcel";
                // without a colon, the [1] index throws.
                MgClassDefinition classDefinition = _featureService.GetClassDefinition(new MgResourceIdentifier(layers[0].FeatureSourceId),
                    layers[0].FeatureClassName.Split(':')[0], layers[0].FeatureClassName.Split(':')[1]);

                while (featureReader.ReadNext())
                {
                    // Each feature's geometry is read from the class's default geometry property,
                    // so other geometry properties are ignored.
                    MgByteReader byteReader = featureReader.GetGeometry(classDefinition.DefaultGeometryPropertyName);
                    MgGeometry geometry =  agfRW.Read(byteReader);
                    geomColl.Add(geometry);
                }
                featureReader.Close();

                if (geomColl.Count > 0)
                {
                    MgCoordinateSystemFactory csFactory = new MgCoordinateSystemFactory();
                    MgCoordinateSystem mapCS = csFactory.Create(map.MapSRS);

                    // A 7 metre distance is converted to map units, e.g. 7 in a metre-based
                    // system. The measure lets Buffer work in that system.
                    double bufferMeters = mapCS.ConvertMetersToCoordinateSystemUnits(7d);
                    MgCoordinateSystemMeasure csMeasure = mapCS.GetMeasure();


                    MgGeometryFactory geometryFactory = new MgGeometryFactory();
                    // All selected geometries are merged into one multi-geometry, so a single
                    // buffer feature covers all of them.
                    MgGeometry buff = geometryFactory.CreateMultiGeometry(geomColl).Buffer(bufferMeters, csMeasure);

                    if (buff != null)
                    {
                        MgByteReader reader = agfRW.Write(buff);

                        MgPropertyCollection props = CreatePropertyCollection(reader);
                        InsertMarkupFeature(props);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the property values for an insert: Text and ReverseText both come from TEXT, and
        /// Geometry from the AGF bytes. ProjectId is added only when the constructor found that
        /// property in the class.
        /// </summary>
        private MgPropertyCollection CreatePropertyCollection(MgByteReader byteReader)
        {
            MgPropertyCollection props = new MgPropertyCollection();
            props.Add(new MgStringProperty("Text", GetParameter(args, "TEXT")));
            props.Add(new MgStringProperty("ReverseText", ReverseString(GetParameter(args, "TEXT"))));
            if (_hasProjectIdField)
            {
                props.Add(new MgInt32Property("ProjectId", GetProjectId()));
            }
            props.Add(new MgGeometryProperty("Geometry", byteReader));
            return props;
        }
       
        

        /// <summary>
        /// Sends a single insert command to the "Markup" class; false asks UpdateFeatures not to
        /// use a transaction.
        /// </summary>
        public void InsertMarkupFeature(MgPropertyCollection propertyValues)
        {
            MgResourceIdentifier resId = new MgResourceIdentifier(libraryPath + GetMarkupName() + ".FeatureSource");
            var commands = new MgFeatureCommandCollection();

            commands.Add(new MgInsertFeatures("Markup", propertyValues));

            _featureService.UpdateFeatures(resId, commands, false);
        }
        
        /// <summary>
        /// Returns false, and changes nothing, when a maintenance record points at this markup
        /// feature; otherwise it deletes the feature and returns true.
        /// </summary>
        public bool DeleteMarkup()
        {
            MgResourceIdentifier resId = new MgResourceIdentifier(libraryPath + GetMarkupName() + ".FeatureSource");

            MgMap map = new MgMap();
            map.Open(_resourceService,GetParameter(args, "MAPNAME"));
            string mgPath = map.MapDefinition.Path;
            if (mgPath.ToLower().EndsWith("maps"))
            {
                mgPath = mgPath.Substring(0, mgPath.Length - 4);
            }
            // libraryPath is reset to the configured setting, so later calls on this instance no
            // longer use a DIR override. resId was built earlier and keeps the previous path.
            libraryPath = ConfigurationManager.AppSettings["MarkupLibraryPath"].ToString() ;
            mgPath = libraryPath + "Maintenance/Data/Maintenance.FeatureSource";
            MgResourceIdentifier maintenanceResId = new MgResourceIdentifier(mgPath);

            //Check if a maintenance feature exists for the feature, if yes, abort
            if (MaintenanceForFeatureExists(resId, maintenanceResId))
                return false;

            //Delete associated project data
            DeleteProjectDataFormDatabase(resId, GetParameter(args, "MARKUPFEATURE"));

            //Delete the feature
            var commands = new MgFeatureCommandCollection();

            // GetMarkupFeatureId turns a non-numeric MARKUPFEATURE into "0", so the filter becomes
            // "ID = 0".
            commands.Add(new MgDeleteFeatures("Markup", "ID = " + GetMarkupFeatureId()));

            _featureService.UpdateFeatures(resId, commands, false);

            return true;
        }

       

        /// <summary>
        /// Rewrites Text and ReverseText of the feature with the MARKUPFEATURE ID, both taken from
        /// UPDATETEXT.
        /// </summary>
        public void UpdateMarkup()
        {
            MgResourceIdentifier resId = new MgResourceIdentifier(libraryPath + GetMarkupName() + ".FeatureSource");
            var props = new MgPropertyCollection();
            props.Add(new MgStringProperty("Text", GetParameter(args,"UPDATETEXT")));
            props.Add(new MgStringProperty("ReverseText",ReverseString(GetParameter(args, "UPDATETEXT"))));
            var commands = new MgFeatureCommandCollection();

            commands.Add(new MgUpdateFeatures("Markup", props, "ID = " + GetMarkupFeatureId()));

            _featureService.UpdateFeatures(resId, commands, false);
        }

        public string GetSelectionXML()
        {
            MgMap map = new MgMap();
            map.Open(_resourceService, GetParameter(args, "MAPNAME"));
            // The map layer for a markup is named with a leading underscore, e.g. markup "Notes"
            // is layer "_Notes".
            MgLayerBase lyr = map.GetLayers().GetItem("_"+GetMarkupName());

            MgSelection sel = new MgSelection(map);
            // int.Parse throws on a non-integer MARKUPFEATURE, unlike GetMarkupFeatureId, which
            // falls back to 0.
            sel.AddFeatureIdInt32(lyr,lyr.FeatureClassName, Int32.Parse(GetParameter(args, "MARKUPFEATURE")));

            return sel.ToXml();
        }

        /// <summary>
        /// Integer text comes back in normalised form: "007" gives "7" and " 42 " gives "42". Null
        /// converts to 0 and gives "0". Any other text fails to convert and is reversed character
        /// by character, e.g. "abc" gives "cba", while "" gives "".
        /// </summary>
        public string ReverseString(string str)
        {
            try
            {
                int num = Convert.ToInt32(str);
                return Convert.ToString(num);
            }
            catch (Exception ex)
            {
                int n = str.Length;
                char[] resultChar = new char[n];
                for (int i = 0; i < n; i++)
                {
                    resultChar[i] = str[n - 1 - i];
                }
                return new string(resultChar);
            }
        }

        /// <summary>
        /// Reads the property list of MarkupSchema:Markup. It must run after libraryPath is final,
        /// because it builds the source path from it.
        /// </summary>
        private void FeatureHasProjectIdField()
        {
            MgResourceIdentifier resId = new MgResourceIdentifier(libraryPath + GetMarkupName() + ".FeatureSource");
            MgClassDefinition featureClassDefinition = _featureService.GetClassDefinition(resId, "MarkupSchema", "Markup");
            _hasProjectIdField = featureClassDefinition.GetProperties().Contains("ProjectId");
        }

        private int GetProjectId()
        {
            int projectId = 0;

            if (_hasProjectIdField)
            {
                MgResourceIdentifier resId = new MgResourceIdentifier(libraryPath + GetMarkupName() + ".FeatureSource");
            }

            return projectId;
        }

        private int GetLastUID(MgResourceIdentifier resId)
        {
            int uid = 0;
            MgFeatureAggregateOptions options = new MgFeatureAggregateOptions();
            options.AddComputedProperty("UID", "MAX(\"UID\")");
            var reader = _featureService.SelectAggregate(resId, "MarkupSchema:Markup", options);
            if (reader.ReadNext())
            {
                uid = reader.GetInt32("UID");
            }
            reader.Close();

            return uid;
        }

        /// <summary>
        /// Returns false when the maintenance feature source does not exist. Otherwise a match
        /// needs both the same markup source identifier and a UID equal to the markup feature ID.
        /// </summary>
        private bool MaintenanceForFeatureExists(MgResourceIdentifier featureSourceId, MgResourceIdentifier maintenanceResId)
        {
            bool maintenanceExists = false;

            if (_resourceService.ResourceExists(maintenanceResId))
            {
                MgFeatureQueryOptions options = new MgFeatureQueryOptions();
                // Single quotes in the identifier are doubled for the filter literal, e.g. a'b
                // becomes a''b.
                options.SetFilter(string.Format("FeatureSource='{0}' AND UID = {1}", featureSourceId.ToString().Replace("'", "''"), GetMarkupFeatureId()));
                var reader = _featureService.SelectFeatures(maintenanceResId, "Maintenance:Maintenance", options);
                if (reader.ReadNext())
                {
                    maintenanceExists = true;
                }
                reader.Close();
            }

            return maintenanceExists;
        }

        /// <summary>
        /// TryParse leaves 0 on failure, so "12" gives "12" and "abc" gives "0".
        /// </summary>
        private string GetMarkupFeatureId()
        {
            int id;
            int.TryParse(GetParameter(args, "MARKUPFEATURE"), out id);
            return id.ToString();
        }

        private void DeleteProjectDataFormDatabase(MgResourceIdentifier featureId, string uid)
        {
        }
    }
}
