/*
 * Loads one feature of a MapGuide map layer into a dictionary of FeatureProperty objects. It
 * exposes that feature as a one-row DataSet and writes edited values back through the feature
 * service. The constructor first reads the layer definition's property mappings, then marks
 * identity and read-only fields from the class definition, then applies display order from an
 * optional FIELDS_ORDER class. FillValues copies values from a positioned reader. The static
 * GetFeatures methods build one prototype per call and clone it for each row, so the schema work
 * is done once. UpdateFeature groups properties by the class part of their qualified names and
 * sends one update per group, with an optional log insert in the same command batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Xml;
using OSGeo.MapGuide;
using GalveNix.SdfEditor;

namespace GalveNix.Core
{
    /// <summary>
    /// Instances come either from the public constructor, which queries the schema, or from Clone,
    /// which copies a prototype. FillValues must run before the values, FeatId or UID mean
    /// anything.
    /// </summary>
    public class Feature : ICloneable
    {
        /// <summary>
        /// Holds the last result of GenerateDataSet. It is refreshed on every read of
        /// FeatureDataSet and handed to clones, which are its only other readers.
        /// </summary>
        private DataSet _dataSet;
        private ZenvivelMgHelper _helper;
        /// <summary>
        /// Column that FillValues reads into FeatId. It starts as FeatId, is replaced by the
        /// class's first identity property in GetAdditionalValues, and then by any data property
        /// whose description marks it as the identifier.
        /// </summary>
        private string _identityFieldName;
        /// <summary>
        /// Column that FillValues reads into UID. A null or empty key given to the constructor
        /// falls back to UID.
        /// </summary>
        private string _uidKey;

        /// <summary>
        /// Used only by Clone, which assigns every other field itself.
        /// </summary>
        private Feature()
        {
            _identityFieldName = "FeatId";
        }

        /// <summary>
        /// Uses the default UID column name.
        /// </summary>
        public Feature(ZenvivelMgHelper helper, string layerName, string filter)
            : this(helper, layerName, filter, "UID")
        {
        }

        /// <summary>
        /// The order of the three calls matters. GetFeatureFields creates the properties,
        /// GetAdditionalValues then flags them and adds hidden identity properties, and
        /// GetOrderValues sets OrderId only on properties already present. If the named item is not
        /// an MgLayer, the as cast yields null and these calls fail.
        /// </summary>
        public Feature(ZenvivelMgHelper helper, string layerName, string filter, string uidKey)
        {
            _identityFieldName = "FeatId";

            _uidKey = string.IsNullOrEmpty(uidKey) ? "UID" : uidKey;

            _helper = helper;
            Layer = _helper.Map.GetLayers().GetItem(layerName) as MgLayer;
            Properties = new Dictionary<string, FeatureProperty>();
            GetFeatureFields();
            GetAdditionalValues();
            GetOrderValues();
        }

        /// <summary>
        /// Set from the identity column by FillValues. It stays 0 on a clone until that call.
        /// </summary>
        public int FeatId { get; private set; }

        /// <summary>
        /// Builds a new DataSet on every read, so edits made to an earlier result do not reach
        /// Properties. UpdateFeature(DataSet) pushes such edits back.
        /// </summary>
        public DataSet FeatureDataSet
        {
            get
            {
                _dataSet = GenerateDataSet();
                return _dataSet;
            }
        }

        /// <summary>
        /// True only when both the identity column and the UID column were read as Int32 in
        /// FillValues.
        /// </summary>
        public bool HaveUID { get; private set; }

        /// <summary>
        /// When set, UpdatingFeature also inserts a row into the class named with a Log suffix,
        /// carrying ItemId = FeatId and the log form of each property.
        /// </summary>
        public bool InsertToLog { get; set; }

        public MgLayer Layer { get; private set; }

        public string LegendLabel
        {
            get { return Layer.LegendLabel; }
        }

        public Dictionary<string, FeatureProperty> Properties { get; private set; }
        public int UID { get; set; }

        #region ICloneable Members

        public object Clone()
        {
            // The clone shares the layer, helper, UID key and cached data set, but gets copies of
            // each property. Its FeatId, UID and HaveUID are not copied and stay at their defaults
            // until FillValues.
            var clone = new Feature
                        {
                                Layer = Layer,
                                _helper = _helper,
                                _dataSet = _dataSet,
                                _identityFieldName = _identityFieldName,
                                _uidKey = _uidKey,
                                Properties = new Dictionary<string, FeatureProperty>()
                        };

            foreach (var item in Properties)
            {
                // Each property is cloned, so filling one copy's values leaves the prototype and
                // the other copies untouched.
                clone.Properties.Add(item.Key, (FeatureProperty) item.Value.Clone());
            }

            return clone;
        }

        #endregion

        /// <summary>
        /// Only properties whose key starts with FK_ get lookup tables. The text between the first
        /// and second underscore is passed as the id, so FK_12_Owner passes 12. Nothing happens
        /// when the helper returns no sdf file for the layer's source.
        /// </summary>
        public void FillLookUpValues()
        {
            string sdfFile = _helper.GetSdfFile(Layer.FeatureSourceId);

            if (!string.IsNullOrEmpty(sdfFile))
            {
                foreach (var property in Properties)
                {
                    if (property.Key.StartsWith("FK_"))
                    {
                        string _id = property.Key.Split('_')[1];
                        var sdfEditor = new SdfEditor.SdfEditor();
                        var doc = new XmlDocument();

                        // The returned XML is read as entry elements, each with key and value
                        // children. A key that is not an integer makes Convert.ToInt32 throw.
                        doc.LoadXml(sdfEditor.NfcAllEntriesToXmlWithCode(sdfFile, _id, "Code"));
                        XmlNodeList entries = doc.GetElementsByTagName("entry");

                        // With no entries, the property keeps whatever LookUpValues it already
                        // had.
                        if (entries.Count > 0)
                        {
                            property.Value.LookUpValues = new Dictionary<int, string>();

                            foreach (XmlNode node in entries)
                            {
                                var key = Convert.ToInt32(node.SelectSingleNode("key").InnerText);
                                string value = node.SelectSingleNode("value").InnerText;

                                // Dictionary.Add throws on a repeated key, so duplicate codes stop
                                // the fill partway through.
                                property.Value.LookUpValues.Add(key, value);
                            }

                            // An entry -1 = "yes" marks a lookup with codes; it is not a value.
                            property.Value.IsLookupWithCode = property.Value.LookUpValues.ContainsKey(-1) &&
                                                              property.Value.LookUpValues[-1] == "yes";
                            property.Value.LookUpValues.Remove(-1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current row of a reader that has already been advanced with ReadNext.
        /// Properties the reader does not carry are dropped from this instance, which is why the
        /// GetFeatures methods fill clones rather than the prototype.
        /// </summary>
        public void FillValues(MgFeatureReader reader)
        {
            var missingProperty = new List<string>();

            // If the identity read succeeds but the UID read throws, FeatId is set, UID keeps its
            // old value and HaveUID stays false. Either failure is caught here and ignored.
            try
            {
                FeatId = reader.GetInt32(_identityFieldName);
                UID = reader.GetInt32(_uidKey);

                HaveUID = true;
            }
            catch { }

            foreach (var item in Properties)
            {
                try
                {
                    item.Value.Value = _helper.GetFeaturePropertyValue(reader, item.Key, false);
                    item.Value.PropertyType = reader.GetPropertyType(item.Key);
                    // The flag is set only after both the value read and the type read succeed.
                    item.Value._initialized = true;
                }
                catch (MgObjectNotFoundException)
                {
                    // Missing keys are collected here and removed after the loop, because the
                    // dictionary cannot change while it is being enumerated.
                    missingProperty.Add(item.Key);
                }
            }

            foreach (string i in missingProperty)
            {
                Properties.Remove(i);
            }

            try
            {
                // The reader's XML is parsed as an XML schema to collect enumeration restrictions.
                // If it cannot be obtained or parsed, AviableValues stays unchanged.
                GetAviableValues(reader.ToXml().ToString());
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Queries through the layer itself rather than the feature service, and uses only the
        /// first matching feature.
        /// </summary>
        public void FillValues(string filter)
        {
            var options = new MgFeatureQueryOptions();

            options.SetFilter(filter);

            MgFeatureReader featureReader = Layer.SelectFeatures(options);

            featureReader.ReadNext();

            FillValues(featureReader);
        }

        /// <summary>
        /// Builds one column per property, named by Name and captioned by Alias. Identity
        /// properties form the primary key. Properties whose value contains "&lt;a " are left out
        /// of both the columns and the row.
        /// </summary>
        public DataSet GenerateDataSet()
        {
            var dataSet = new DataSet("dsFeature");
            var dataTable = new DataTable("dtFeature");
            var primaryKey = new List<DataColumn>();

            foreach (var item in Properties)
            {
                // A null value counts as having no anchor, so its column is created. For example,
                // "Road 5" is kept and "<a href=x>map</a>" is skipped; the row filter below
                // applies the same test.
                if (item.Value.Value == null || item.Value.Value.ToString().IndexOf("<a ") < 0)
                {
                    var dataColum = new DataColumn(item.Value.Name)
                                    {
                                            Caption = item.Value.Alias,
                                            ReadOnly = item.Value.IsReadOnly
                                    };
                    dataTable.Columns.Add(dataColum);

                    if (item.Value.IsIdentity)
                        primaryKey.Add(dataColum);
                }
            }
            // With no identity property, the primary key is an empty array.
            dataTable.PrimaryKey = primaryKey.ToArray();

            DataRow newRow = dataTable.NewRow();

            foreach (var item in Properties.Where(property => (property.Value.Value ?? string.Empty).ToString().IndexOf("<a ") < 0))
            {
                // DataRowExtensions.SetField stores DBNull for a null value.
                newRow.SetField(item.Value.Name, item.Value.Value);
            }

            dataTable.Rows.Add(newRow);
            dataSet.Tables.Add(dataTable);

            return dataSet;
        }

        /// <summary>
        /// Expects FeatureClassName in schema:class form; a name without a colon makes the [1]
        /// index throw.
        /// </summary>
        private void GetAdditionalValues()
        {
            string[] classNameSplit = Layer.FeatureClassName.Split(':');

            MgClassDefinition featureClassDef = _helper.FeatureService.
                GetClassDefinition(new MgResourceIdentifier(Layer.FeatureSourceId), classNameSplit[0], classNameSplit[1]);

            // Takes the first identity property; the loop below may override it.
            _identityFieldName = featureClassDef.GetIdentityProperties()[0].Name;


            MgPropertyDefinitionCollection properties = featureClassDef.GetProperties();

            foreach (var item in properties.Where(t => t.PropertyType == MgFeaturePropertyType.DataProperty).Cast<MgDataPropertyDefinition>())
            {
                // A data property with either identity description is treated as the identity. It
                // is added hidden if the layer definition did not map it, then marked read-only
                // and identity. If several properties match, the last one becomes the identity
                // field.
                if (item.Description == "FieldID" || item.Description == "מזהה מערכת")
                {
                    if (!Properties.ContainsKey(item.Name))
                    {
                        Properties.Add(item.Name, new FeatureProperty(item.Name, item.Name));
                        Properties[item.Name].IsDisplayed = false;
                    }

                    Properties[item.Name].IsReadOnly = true;
                    Properties[item.Name].IsIdentity = true;
                    _identityFieldName = item.Name;
                }
                else
                {
                    // Other properties take their read-only flag from the schema only if the layer
                    // definition mapped them; unmapped ones are not added.
                    if (Properties.ContainsKey(item.Name))
                        Properties[item.Name].IsReadOnly = item.ReadOnly;
                }
            }
        }

        /// <summary>
        /// For each element with simpleType/restriction/enumeration children, fills the matching
        /// property's AviableValues with every enumeration value, replacing any earlier list.
        /// Elements naming unknown properties are ignored.
        /// </summary>
        private void GetAviableValues(string xmlSchema)
        {
            var doc = new XmlDocument();

            doc.LoadXml(xmlSchema);

            var nsmgr = new XmlNamespaceManager(doc.NameTable);

            nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");

            // GetElementsByTagName matches the literal prefixed name, so only elements written
            // with the xs prefix are found. The namespace manager serves only the XPath below.
            XmlNodeList nodes = doc.GetElementsByTagName("xs:element");

            foreach (XmlNode node in nodes)
            {
                XmlNodeList enumerationNodes =
                        node.SelectNodes("xs:simpleType/xs:restriction/xs:enumeration", nsmgr);

                if (enumerationNodes.Count > 0)
                {
                    string propertyName =
                            enumerationNodes[0].ParentNode.ParentNode.ParentNode.Attributes["name"].Value;

                    if (Properties.ContainsKey(propertyName))
                    {
                        Properties[propertyName].AviableValues = new List<string>();

                        foreach (XmlNode enumerationItem in enumerationNodes)
                        {
                            Properties[propertyName].AviableValues.Add(enumerationItem.Attributes["value"].Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one displayed property per PropertyMapping, keyed by its Name, with its Value as
        /// the second constructor argument. A repeated Name makes Dictionary.Add throw.
        /// </summary>
        private void GetFeatureFields()
        {

            MgByteReader reader = _helper.ResourceService.GetResourceContent(Layer.LayerDefinition);
            string xml = reader.ToString();
            reader.Dispose();

            var doc = new XmlDocument();

            doc.LoadXml(xml);

            XmlNodeList nodes = doc.GetElementsByTagName("PropertyMapping");

            foreach (XmlNode node in nodes)
            {
                string name = node.SelectSingleNode("Name").InnerText;
                string value = node.SelectSingleNode("Value").InnerText;
                Properties.Add(name, new FeatureProperty(name, value));
                Properties[name].IsDisplayed = true;
            }
        }

        /// <summary>
        /// Without a selection, or with a selection that has no layers, every feature of the
        /// layer's class is read.
        /// </summary>
        public static List<Feature> GetFeatures(ZenvivelMgHelper helper, MgSelection selection, string layerName)
        {
            MgFeatureReader reader;

            var outCollection = new List<Feature>();
            var layer = (MgLayer)helper.Map.GetLayers().GetItem(layerName);

            if (selection != null && selection.GetLayers() != null)
            {
                string filter = selection.GenerateFilter(layer, layer.FeatureClassName);

                var filterOptions = new MgFeatureQueryOptions();

                filterOptions.SetFilter(filter);

                reader = helper.FeatureService.SelectFeatures
                        (new MgResourceIdentifier(layer.FeatureSourceId), layer.FeatureClassName, filterOptions);
            }
            else
                reader = helper.FeatureService.SelectFeatures
                        (new MgResourceIdentifier(layer.FeatureSourceId), layer.FeatureClassName, null);

            if (reader.ReadNext())
            {
                // The prototype is built only once a first row exists, so an empty result runs no
                // schema queries.
                var prototype = new Feature(helper, layerName, "");
                Feature temp = prototype.Clone() as Feature;
                temp.FillValues(reader);
                outCollection.Add(temp);

                while (reader.ReadNext())
                {
                    temp = prototype.Clone() as Feature;
                    temp.FillValues(reader);
                    outCollection.Add(temp);
                }
            }

            return outCollection;
        }

        /// <summary>
        /// An empty filter reads all features. Unlike the selection overload, the prototype is
        /// built before the query, so the schema work runs even when nothing matches. Features
        /// returned by either GetFeatures overload get no lookup values.
        /// </summary>
        public static List<Feature> GetFeatures(ZenvivelMgHelper helper, string filter, string layerName)
        {
            var outCollection = new List<Feature>();
            var layer = helper.Map.GetLayers().GetItem(layerName) as MgLayer;
            var prototype = new Feature(helper, layerName, "");

            var filterOptions = new MgFeatureQueryOptions();

            if(!string.IsNullOrEmpty(filter))
                filterOptions.SetFilter(filter);

            MgFeatureReader reader = helper.FeatureService.SelectFeatures
                    (new MgResourceIdentifier(layer.FeatureSourceId), layer.FeatureClassName, filterOptions);

            while (reader.ReadNext())
            {
                var temp = prototype.Clone() as Feature;
                temp.FillValues(reader);
                outCollection.Add(temp);
            }

            return outCollection;
        }

        /// <summary>
        /// If the schema holds a FIELDS_ORDER class, each of its rows whose FEAT_CLASS_NAME equals
        /// this layer's class gives ORDER_ID to the property named by PROPERTY_NAME. For example,
        /// layer class Parcels:Lots uses the rows with FEAT_CLASS_NAME = 'Lots'. Names not in
        /// Properties are ignored.
        /// </summary>
        private void GetOrderValues()
        {
            string schemaName = Layer.FeatureClassName.Split(':')[0];

            string filterStatement = string.Format("FEAT_CLASS_NAME = '{0}'",
                                                              Layer.FeatureClassName.Split(':')[1]);

            var featureOptions = new MgFeatureQueryOptions();

            featureOptions.SetFilter(filterStatement);

            MgStringCollection classes = _helper.FeatureService.GetClasses(new MgResourceIdentifier(Layer.FeatureSourceId), schemaName);
            if (classes.Contains(schemaName + ":" + "FIELDS_ORDER"))
            {
                // The existence check uses the schema-qualified name, but the select names
                // FIELDS_ORDER without the schema.
                MgFeatureReader reader = _helper.FeatureService.SelectFeatures(new MgResourceIdentifier(Layer.FeatureSourceId), "FIELDS_ORDER", featureOptions);

                while (reader.ReadNext())
                {
                    string propertyName = reader.GetString("PROPERTY_NAME");
                    int order = reader.GetInt32("ORDER_ID");
                    if (Properties.ContainsKey(propertyName))
                    {
                        Properties[propertyName].OrderId = order;
                    }
                }
            }
        }

        /// <summary>
        /// Both two-argument overloads use UID as the UID column.
        /// </summary>
        public static Feature GetSingleFeature(ZenvivelMgHelper helper, MgSelection selection, string layerName)
        {
            return GetSingleFeature(helper, selection, layerName, "UID");
        }

        public static Feature GetSingleFeature(ZenvivelMgHelper helper, string filter, string layerName)
        {
            return GetSingleFeature(helper, filter, layerName, "UID");
        }

        /// <summary>
        /// Returns null when there is no selection or the selection has no layers; otherwise the
        /// selection's filter for this layer is used.
        /// </summary>
        public static Feature GetSingleFeature(ZenvivelMgHelper helper, MgSelection selection, string layerName, string uidKey)
        {
            Feature outFeature = null;

            var layer = helper.Map.GetLayers().GetItem(layerName) as MgLayer;

            if (selection != null && selection.GetLayers() != null)
            {
                string filter = selection.GenerateFilter(layer, layer.FeatureClassName);

                outFeature = GetSingleFeature(helper, filter, layerName, uidKey);
            }

            return outFeature;
        }

        /// <summary>
        /// Returns null when the map has no layer with that name, when the filter is empty, or when
        /// nothing matches; only the first match is used. Unlike GetFeatures, this path builds a
        /// fresh Feature rather than a clone, and it also fills lookup values.
        /// </summary>
        public static Feature GetSingleFeature(ZenvivelMgHelper helper, string filter, string layerName, string uidKey)
        {
            Feature outFeature = null;

            if (helper.Map.GetLayers().Contains(layerName))
            {
                var layer = (MgLayer) helper.Map.GetLayers().GetItem(layerName);
                if (string.IsNullOrEmpty(filter))
                    return outFeature;

                var filterOptions = new MgFeatureQueryOptions();

                filterOptions.SetFilter(filter);

                MgFeatureReader reader = helper.FeatureService.SelectFeatures
                        (new MgResourceIdentifier(layer.FeatureSourceId), layer.FeatureClassName, filterOptions);

                if (reader.ReadNext())
                {
                    outFeature = new Feature(helper, layerName, "", uidKey);
                    outFeature.FillValues(reader);
                    outFeature.FillLookUpValues();
                }
            }

            return outFeature;
        }

        public void UpdateFeature(DataSet ds)
        {
            string filter = string.Empty;

            // Every property is overwritten with the string in the first row's column of the same
            // name; a property with no column (an anchor value) is left as it is. The filter is
            // rebuilt from each identity property in turn, so with several identity properties only
            // the last one is used.
            foreach (var item in Properties)
            {
                if (!ds.Tables[0].Columns.Contains(item.Key))
                    continue;
                // Columns built by GenerateDataSet have the default string type, so Field<string>
                // reads them directly; a DBNull cell gives null. An identity FeatId holding "42"
                // gives the filter FeatId=42.
                item.Value.Value = ds.Tables[0].Rows[0].Field<string>(item.Key);

                if (item.Value.IsIdentity)
                    filter = string.Format("{0}={1}", item.Key, item.Value.Value);
            }

            UpdateFeature(filter);
        }

        /// <summary>
        /// When the feature source has an AttributeRelate extension, properties of the related
        /// class are written to the related resource, filtered on the relate key. That key's value
        /// is first read from this feature. All other groups use the given filter on the layer's
        /// source.
        /// </summary>
        public void UpdateFeature(string filter)
        {
            var featureResId = new MgResourceIdentifier(Layer.GetFeatureSourceId());

            MgClassDefinition featureClassDef = _helper.FeatureService.
                GetClassDefinition(featureResId, Layer.FeatureClassName.Split(':')[0], Layer.FeatureClassName.Split(':')[1]);

            var poolPropertyDict = new Dictionary<string, Dictionary<string, FeatureProperty>>();

            var relatedFeatureProperty = "";
            var relatedClassProperty = "";
            var relatedClassName = "";
            var relatedResourceId = "";
            var classPropertyId = "";


            // Any failure while reading the extension leaves the relate fields empty, so every
            // group is then written to the layer's own source.
            try
            {
            
                var sourceXml = ResourceHelper.GetResourceXml(_helper, featureResId);

                var sourceExtensions = sourceXml.GetElementsByTagName("Extension");

                var extensionRelate = sourceExtensions[0].SelectSingleNode("AttributeRelate");

                if (extensionRelate != null && sourceExtensions.Count > 0)
                {
                    classPropertyId = extensionRelate.SelectSingleNode("RelateProperty/FeatureClassProperty").InnerText;
                    relatedClassProperty = extensionRelate.SelectSingleNode("RelateProperty/AttributeClassProperty").InnerText;
                    relatedClassName = extensionRelate.SelectSingleNode("AttributeClass").InnerText;
                    relatedResourceId = extensionRelate.SelectSingleNode("ResourceId").InnerText;

                    var queryOption = new MgFeatureQueryOptions();
                    queryOption.SetFilter(filter);

                    MgFeatureReader featureReader = _helper.FeatureService.SelectFeatures(featureResId, Layer.FeatureClassName, queryOption);
                    // Only the first feature matching the filter supplies the relate value.
                    featureReader.ReadNext();

                    relatedFeatureProperty = _helper.GetFeaturePropertyValue(featureReader, classPropertyId).ToString();

                    featureReader.Close();
                    featureReader.Dispose();
                }
            }
            catch (Exception)
            {
            }

            foreach (var propertyDef in featureClassDef.GetProperties())
            {
                if (Properties.ContainsKey(propertyDef.Name))
                {
                    // The first part of QualifiedName picks the group and the second becomes the
                    // property's name in the update. For example, Lots.Area goes to group Lots as
                    // Area.
                    var path = propertyDef.QualifiedName.Split('.');

                    if (!poolPropertyDict.ContainsKey(path[0]))
                        poolPropertyDict.Add(path[0], new Dictionary<string, FeatureProperty>());

                    poolPropertyDict[path[0]].Add(propertyDef.QualifiedName.Split('.')[1], Properties[propertyDef.Name]);
                }
            }

            foreach (var poolProp in poolPropertyDict)
            {
                string poolFilter = filter;
                MgResourceIdentifier updatedId = featureResId;

                // With AttributeClass Owners, AttributeClassProperty OwnerId and a relate value of
                // 7, the Owners group is updated in the related resource with the filter
                // OwnerId=7.
                if (poolProp.Key == relatedClassName && !string.IsNullOrEmpty(relatedFeatureProperty))
                {
                    poolFilter = string.Format("{0}={1}", relatedClassProperty, relatedFeatureProperty);
                    updatedId = new MgResourceIdentifier(relatedResourceId);
                }

                UpdatingFeature(updatedId, poolProp.Key, poolFilter, poolProp.Value);
            }
        }

        /// <summary>
        /// Sends one update for the given class and filter, plus an optional log insert, in a
        /// single UpdateFeatures call, then saves the map. Nothing is sent when no property yields
        /// an update value.
        /// </summary>
        private void UpdatingFeature(MgResourceIdentifier featureResId, string featureClassName, string filter,
                                     Dictionary<string, FeatureProperty> propCollection)
        {
            var updatedFeatures = new MgFeatureCommandCollection();

            var propertyUpdateCollection = new MgPropertyCollection();
            var propertyLogCollection = new MgPropertyCollection();

            if (InsertToLog)
                propertyLogCollection.Add(new MgInt32Property("ItemId", FeatId));

            foreach (var item in propCollection)
            {
                // GenerateProperty is called twice: the default form feeds the update and the
                // false form feeds the log. If either call throws InvalidOperationException before
                // anything is added, the property is skipped in both.
                try
                {
                    MgProperty prop = item.Value.GenerateProperty();
                    MgProperty propLog = item.Value.GenerateProperty(false);
                    if (propLog != null)
                    {
                        propLog.Name = item.Key;
                        if (InsertToLog)
                            propertyLogCollection.Add(propLog);
                    }

                    if (prop != null)
                    {
                        prop.Name = item.Key;
                        propertyUpdateCollection.Add(prop);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }

            // An empty class name falls back to the layer's own class.
            if (featureClassName == string.Empty)
                featureClassName = Layer.FeatureClassName;

            if (propertyUpdateCollection.Count > 0)
            {
                var updateFeature = new MgUpdateFeatures(featureClassName, propertyUpdateCollection, filter);

                updatedFeatures.Add(updateFeature);


                if (InsertToLog)
                {
                    // The log class name is the target class with Log appended, so Lots becomes
                    // LotsLog.
                    var logFeature = new MgInsertFeatures(featureClassName + "Log", propertyLogCollection);

                    updatedFeatures.Add(logFeature);
                }

                // Both commands go in one call with the transaction flag set to false.
                _helper.FeatureService.UpdateFeatures(featureResId, updatedFeatures, false);
                // The map is saved after each group's update, so a multi-group UpdateFeature saves
                // it more than once.
                _helper.Map.Save(_helper.ResourceService);
            }
        }
    }
}
