/*
 * Loads one feature of a named map layer into a dictionary of FeatProperty objects keyed by
 * property name, exposes it as a one-row DataSet for editing, and writes edited values back to the
 * feature source. The constructor runs a fixed sequence: it reads the property mappings from the
 * layer definition XML, flags identity and read-only fields from the class definition, and fills
 * values from the first feature matching the filter. That fill step also takes enumeration values
 * from the reader's schema. The constructor then re-sorts the entries by alias and builds the
 * DataSet. On the way back, UpdateFeature(DataSet) copies the edited row into the properties and
 * builds an identity filter. UpdateFeature(string) then groups properties by the class in their
 * qualified name and issues one update per class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using OSGeo.MapGuide;
using System.Xml;
using System.Data;
using System.Web.UI;
using AjaxControlToolkit;
using GalveNix.SdfEditor;
using System.Web.Services;
using System.Web.Configuration;

namespace GalveNix
{
    /// <summary>
    /// Holds the property set of a single feature, plus the layer and site services needed to read
    /// and update it.
    /// </summary>
    public class FeatPropertyCollection
    {
        /// <summary>
        /// After construction this holds the mapped properties plus any identity fields, minus the
        /// calculated and hyperlink fields removed by FillValues.
        /// </summary>
        private Dictionary<string, FeatProperty> mPropertiesCollection;
        private DataSet mDataSet;
        private SiteUtilities mSiteUtilities;
        private MgLayer mLayer;

        public Dictionary<string, FeatProperty> PropertiesCollection
        {
            get { return mPropertiesCollection; }        
        }

        /// <summary>
        /// Every read rebuilds the DataSet from the current property values. A DataSet returned
        /// earlier is not updated by later changes.
        /// </summary>
        public DataSet FeatureDataSet
        {
            get
            {
                mDataSet = GenerateDataSet();
                return mDataSet;
                
            }
        }


        public string LegendLabel
        {
            get { return mLayer.LegendLabel; }
        }

        
        /// <summary>
        /// Starts as "FeatId" and is replaced by the last data property whose description marks it
        /// as an identity field.
        /// </summary>
        private string IdentityFieldName = "FeatId";

        #region constructor
        public FeatPropertyCollection(SiteUtilities siteUtilities, string layerName, string Filter)
        {
            mSiteUtilities = siteUtilities;

            mLayer = mSiteUtilities.Map.GetLayers().GetItem(layerName) as MgLayer;
            //initial the dictionary
            mPropertiesCollection = new Dictionary<string, FeatProperty>();
            
            // Mapped fields must be loaded first, because GetAdditionalValues only adjusts the
            // read-only flag of properties that already exist, apart from identity fields, which
            // it adds.
            GetPropertiesFields();
            GetAdditionalValues();

            // Runs after both loaders so that every known key is probed against the feature
            // reader. Keys the reader cannot resolve are dropped here.
            FillValues(Filter);

            // The sorted pairs are copied into a fresh dictionary, whose enumeration then drives
            // the column order in GenerateDataSet.
            var sortingPropList = from p in mPropertiesCollection orderby p.Value.Alias ascending select p;

            Dictionary<string, FeatProperty> temp = new Dictionary<string, FeatProperty>();
            
            foreach (var item in sortingPropList)
            {
                temp.Add(item.Key, item.Value);
            }

            mPropertiesCollection = temp;

            mDataSet = GenerateDataSet();
        }
        #endregion

        //get the fields mapped in the layer definition
        private void GetPropertiesFields()
        {
            // The layer definition is fetched as XML text, and the byte reader is disposed once it
            // has been read into a string.
            MgByteReader rdr = mSiteUtilities.ResourceService.GetResourceContent(mLayer.LayerDefinition);
            string xml = rdr.ToString();
            rdr.Dispose();

            //read the property mappings of the layer definition
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xml);
            // Each PropertyMapping's Name becomes the dictionary key, and both Name and Value are
            // passed to FeatProperty. A Name repeated in the XML makes Add throw
            // ArgumentException.
            XmlNodeList xl = xd.GetElementsByTagName("PropertyMapping");
         
            foreach (XmlNode node in xl)
            {
                string property = node.SelectSingleNode("Name").InnerText;
                string value = node.SelectSingleNode("Value").InnerText;

                PropertiesCollection.Add(property, new FeatProperty(property, value));
                PropertiesCollection[property].IsDisplayed = true;
            }
        }


        private void GetAdditionalValues()
        {
            // FeatureClassName is expected in "schema:class" form. Without a colon, layerClass[1]
            // throws IndexOutOfRangeException.
            string[] layerClass = mLayer.FeatureClassName.Split(':');
            MgClassDefinition classDefinition = mSiteUtilities.FeatureService.GetClassDefinition(new MgResourceIdentifier(mLayer.FeatureSourceId), layerClass[0], layerClass[1]);

            MgPropertyDefinitionCollection propertiesDefi = classDefinition.GetProperties();

            for (int i = 0; i < propertiesDefi.Count; i++)
            {
                if (propertiesDefi[i].PropertyType == MgFeaturePropertyType.DataProperty)
                {
                    MgDataPropertyDefinition datapropDefi = (MgDataPropertyDefinition)propertiesDefi[i];

                    // A field counts as an identity field when its description equals either of
                    // two fixed strings. If it is not already mapped, it is added hidden. In every
                    // case it is forced read-only and marked as identity.
                    if (datapropDefi.Description == "FieldID" || datapropDefi.Description == "מזהה מערכת")
                    {
                        if (!PropertiesCollection.ContainsKey(datapropDefi.Name))
                        {
                            PropertiesCollection.Add(datapropDefi.Name, new FeatProperty(datapropDefi.Name, datapropDefi.Name));
                            PropertiesCollection[datapropDefi.Name].IsDisplayed = false;
                        }

                        PropertiesCollection[datapropDefi.Name].IsReadOnly = true; 
                        PropertiesCollection[datapropDefi.Name].IsIdentity = true;
                        IdentityFieldName = datapropDefi.Name;
                    }
                    else if (PropertiesCollection.ContainsKey(datapropDefi.Name))
                    {
                        PropertiesCollection[datapropDefi.Name].IsReadOnly = datapropDefi.ReadOnly;                        
                    }
                }
            }
        }


        private void FillValues(string Filter)
        {
            MgFeatureQueryOptions query = new MgFeatureQueryOptions();
            query.SetFilter(Filter);
            MgFeatureReader read = mLayer.SelectFeatures(query);
            // Only the first feature matching the filter is read. Any further matches are ignored,
            // and with no match every property reads as null.
            bool found = read.ReadNext();

            // Removals are collected and applied after the loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            List<string> propToRemove = new List<string>();

            foreach (var item in PropertiesCollection)
            {
                try
                {
                    // For a name the reader does not expose, such as a calculated field, this
                    // throws MgObjectNotFoundException, and the catch below drops that property.
                    int propType = read.GetPropertyType(item.Key);
                    item.Value.PropertyType = propType;

                    // Names like uid or Id are matched case-insensitively, but "FeatId" only in
                    // that exact casing. These fields are locked even if the schema allows
                    // writing.
                    if (item.Key.ToUpper() == "UID" || item.Key.ToUpper() == "ID" || item.Key == "FeatId")
                    {
                        item.Value.IsReadOnly = true;
                    }

                    // When no feature matched, every property takes this branch, but its
                    // PropertyType has still been set from the reader above.
                    if (!found || read.IsNull(item.Key))
                    {
                        // A null string gets an empty string. Nulls of any other type keep
                        // whatever value the property already had.
                        if (propType == MgPropertyType.String) { item.Value.Value = string.Empty; }
                        continue;
                    }

                    switch (propType)
                    {
                        case MgPropertyType.Boolean:
                            item.Value.LoadValue(read.GetBoolean(item.Key));                           
                            break;

                        case MgPropertyType.Byte:
                            item.Value.LoadValue(read.GetByte(item.Key));                            
                            break;

                        case MgPropertyType.Double:
                            item.Value.LoadValue(read.GetDouble(item.Key));                            
                            break;

                        case MgPropertyType.Int16:
                            item.Value.LoadValue(read.GetInt16(item.Key));                            
                            break;

                        case MgPropertyType.Int32:
                            item.Value.LoadValue(read.GetInt32(item.Key));                            
                            break;

                        case MgPropertyType.Int64:
                            item.Value.LoadValue(read.GetInt64(item.Key));
                            break;

                        case MgPropertyType.Single:
                            item.Value.LoadValue(read.GetSingle(item.Key));
                            break;

                        case MgPropertyType.DateTime:
                            string date = "";

                            MgDateTime dt = read.GetDateTime(item.Key);
                            if (dt != null)
                            {
                                // Only the date part is kept, as day/month/year without zero
                                // padding. For example, Day 5 and Month 3 give "5/3/" followed by
                                // the year.
                                date = string.Format("{0}/{1}/{2}", dt.Day, dt.Month, dt.Year);
                            }
                            item.Value.LoadValue(date);
                            break;

                        case MgPropertyType.String:
                            item.Value.LoadValue(read.GetString(item.Key));
                            // A string containing an anchor tag is treated as a hyperlink and
                            // removed from the collection once the loop ends.
                            if (item.Value.Value.ToString().IndexOf("<a ") >= 0)
                            {
                                propToRemove.Add(item.Key);
                            }
                            
                            break;
                    }
                }
                catch (MgObjectNotFoundException)
                {
                    //remove calculated fields
                    propToRemove.Add(item.Key);
                }
            }

            foreach (string prop in propToRemove)
            {
                mPropertiesCollection.Remove(prop);
            }

            // The reader's XML schema is parsed for enumeration restrictions before the reader is
            // closed. This step runs even when no feature matched.
            GetAviableValues(read.ToXml().ToString());
            read.Close();
        }

        #region Get the new values
        private void GetAviableValues(string xmlSchema)
        {
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xmlSchema);

            XmlNamespaceManager xnm = new XmlNamespaceManager(xd.NameTable);
            xnm.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");

            // The lookup matches the literal qualified name, so it finds elements only when the
            // schema uses the "xs" prefix.
            XmlNodeList xNL = xd.GetElementsByTagName("xs:element");

            foreach (XmlNode item in xNL)
            {
                XmlNodeList childNodes = item.SelectNodes("xs:simpleType/xs:restriction/xs:enumeration", xnm);

                if (childNodes.Count > 0)
                {
                    // The three ParentNode hops climb from enumeration through restriction and
                    // simpleType back to the xs:element, whose name attribute is the property
                    // name.
                    string property = childNodes[0].ParentNode.ParentNode.ParentNode.Attributes["name"].Value;

                    if (PropertiesCollection.ContainsKey(property))
                    {

                        // Any existing list is replaced rather than extended, so it ends up
                        // holding exactly the enumeration values in schema order.
                        PropertiesCollection[property].AviableValues = new List<string>();
                        foreach (XmlNode enumItem in childNodes)
                        {
                            PropertiesCollection[property].AviableValues.Add(enumItem.Attributes["value"].Value);
                        }
                    }
                }
            }
        }


        public void FillLookUpValues(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) { return; }            
            
            foreach (var item in PropertiesCollection)
            {
                if (item.Key.StartsWith("FK_"))
                {
                    // The table name is the segment after the first underscore. For example,
                    // "FK_Streets_Id" gives "Streets", and "FK_" gives an empty name.
                    string tableName = item.Key.Split('_')[1];

                    //get data from XML file.
                    SdfEditor.SdfEditor se = new SdfEditor.SdfEditor();

                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(se.NfcAllEntriesToXml(fileName, tableName));

                    XmlNodeList xnodes = xmldoc.GetElementsByTagName("entry");

                    // When the table returns no entries, LookUpValues is left as it was instead of
                    // being reset.
                    if (xnodes.Count > 0)
                    {
                        item.Value.LookUpValues = new Dictionary<int, string>();
                    }

                    foreach (XmlNode itemNode in xnodes)
                    {

                        // Each entry key must parse as an int, or int.Parse throws
                        // FormatException. A key repeated within one table makes Add throw
                        // ArgumentException.
                        int key = int.Parse(itemNode.SelectSingleNode("key").InnerText);
                        string value = itemNode.SelectSingleNode("value").InnerText;
                        item.Value.LookUpValues.Add(key, value);
                    }
                }

            }
        }

        #endregion

        #region data

        //generate DS & DT in order to update later
        public DataSet GenerateDataSet()
        {
            // Columns are named by property Name with the Alias as caption. Each column uses the
            // default string type, so UpdateFeature can read every value back as a string.
            DataSet ds = new DataSet("dsFeature");
            DataTable dt = new DataTable("dtFeature");

            List<System.Data.DataColumn> identityFelid = new List<System.Data.DataColumn>();
            foreach (var item in PropertiesCollection)
            {
                //this to handle hyperlink property that display in the webTable
                if (item.Value.Value == null || item.Value.Value.ToString().IndexOf("<a ") < 0)
                {
                    DataColumn column = new DataColumn(item.Value.Name);
                    column.Caption = item.Value.Alias;
                    column.ReadOnly = item.Value.IsReadOnly;
                    dt.Columns.Add(column);
                    if (item.Value.IsIdentity)
                    {
                        identityFelid.Add(column);
                    }
                }
            }


            // An empty array leaves the table without a primary key, and several identity columns
            // form a composite key. Key columns reject nulls, so a null identity value makes
            // Rows.Add throw.
            dt.PrimaryKey = identityFelid.ToArray();

            DataRow dr = dt.NewRow();

            foreach (var item in PropertiesCollection)
            {
                //this to handle hyperlink property that display in the webTable
                if (item.Value.Value == null || item.Value.Value.ToString().IndexOf("<a ") < 0)
                {
                    // A null property value is stored as DBNull.
                    dr.SetField(item.Value.Name, item.Value.Value);
                }
            }


            dt.Rows.Add(dr);
            ds.Tables.Add(dt);

            return ds;
        }

        //update the feature
        public void UpdateFeature(DataSet ds)
        {
            string Filter = string.Empty;           

            foreach (var item in PropertiesCollection)
            {
                // The column is looked up by the dictionary key, which relies on the key matching
                // the column name that GenerateDataSet took from Name. DBNull comes back as null.
                item.Value.Value = ds.Tables[0].Rows[0].Field<System.String>(item.Key);

                if (item.Value.IsIdentity || item.Key == IdentityFieldName)
                {
                    // The last identity field encountered, or the identity field when none is
                    // marked, determines the filter used for all classes.
                    Filter = string.Format("{0}={1}", item.Key, FilterLiteral(item.Value.Value));                 
                }
            }

            UpdateFeature(Filter);
        }

        public void UpdateFeature(string Filter)
        {
            MgResourceIdentifier featureResId = new MgResourceIdentifier(mLayer.GetFeatureSourceId());
            MgClassDefinition classDefinition = mSiteUtilities.FeatureService.GetClassDefinition(featureResId, mLayer.FeatureClassName.Split(':')[0], mLayer.FeatureClassName.Split(':')[1]);

            Dictionary<string, Dictionary<string, FeatProperty>> updateInParts = new Dictionary<string, Dictionary<string, FeatProperty>>();
            // Properties are grouped by the class prefix of their qualified name, keyed inside
            // each group by the bare name. For example, "Parcels.Owner" goes to group "Parcels"
            // under key "Owner".
            foreach (MgPropertyDefinition propDefi in classDefinition.GetProperties())
            {
                if (PropertiesCollection.ContainsKey(propDefi.Name))
                {
                    string[] definedAt = propDefi.QualifiedName.Split('.');

                    if (!updateInParts.ContainsKey(definedAt[0]))
                    {
                        updateInParts.Add(definedAt[0], new Dictionary<string, FeatProperty>());
                    }

                    updateInParts[definedAt[0]].Add(propDefi.QualifiedName.Split('.')[1], PropertiesCollection[propDefi.Name]);
                }
            }

            foreach (var item in updateInParts)
            {
                string _Filter = Filter;
                // A class group that carries its own UID is updated with a UID filter instead of
                // the shared identity filter.
                if (item.Value.ContainsKey("UID"))
                {
                    _Filter = "UID=" + FilterLiteral(item.Value["UID"].Value);
                }
                UpdatingFeature(featureResId, item.Key, _Filter, item.Value);
            }
        }

        /// <summary>
        /// Renders a value as a filter literal. Integer text is emitted bare and normalised, so "
        /// -7 " gives -7. Anything else is single-quoted with inner quotes doubled: "a'b" gives
        /// 'a''b', "1.5" gives '1.5', and null gives ''.
        /// </summary>
        private static string FilterLiteral(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            long number;
            if (long.TryParse(text.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            return "'" + text.Replace("'", "''") + "'";
        }

        private void UpdatingFeature(MgResourceIdentifier featureResId, string FeatureClassName, string Filter, Dictionary<string, FeatProperty> propCollection)
        {
            string QFilter = "FeatId LIKE '%%'";
            MgFeatureQueryOptions query = new MgFeatureQueryOptions();
            query.SetFilter(QFilter);
            MgFeatureReader reader = mSiteUtilities.FeatureService.SelectFeatures(featureResId, FeatureClassName.Split(':')[1], null);
            reader.Close();
            reader = mSiteUtilities.FeatureService.SelectFeatures(featureResId, FeatureClassName.Split(':')[1], query);
            reader.ReadNext();
            reader.Close();

            MgFeatureCommandCollection commands = new MgFeatureCommandCollection();

            MgPropertyCollection Properties = new MgPropertyCollection();

            //prepare the data for update
            foreach (var item in propCollection)
            {
                try
                {
                    // A property whose GenerateProperty returns null or throws
                    // InvalidOperationException is left out of the update without any report.
                    MgProperty property = item.Value.GenerateProperty();

                    if (property != null)
                    {
                        property.Name = item.Key;
                        Properties.Add(property);
                    }
                }
                catch (System.InvalidOperationException)
                {
                    ;
                }
            }

            // An empty group name falls back to the layer's full class name.
            if (FeatureClassName == string.Empty)
            {
                FeatureClassName = mLayer.FeatureClassName;
            }
            // No command is sent when nothing was generated. Otherwise the single update runs
            // without a transaction, and the map is saved after each class group is written.
            if (Properties.Count > 0)
            {
                MgUpdateFeatures update = new MgUpdateFeatures(FeatureClassName, Properties, Filter);
                commands.Add(update);

                mSiteUtilities.FeatureService.UpdateFeatures(featureResId, commands, false);
                mSiteUtilities.Map.Save(mSiteUtilities.ResourceService);
            }
        }
        #endregion

    }
}
