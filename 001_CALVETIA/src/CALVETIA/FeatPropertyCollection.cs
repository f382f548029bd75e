/*
 * Loads one feature of a MapGuide layer into a name-keyed set of FeatProperty objects, exposes it
 * as a one-row DataSet for editing, and writes edited values back. The constructor runs a fixed
 * sequence: properties named in the layer definition's PropertyMapping elements are seeded, the
 * feature class schema adds identity and read-only flags, and the first feature that matches the
 * caller's filter supplies the values. Properties the reader does not know, and strings containing
 * a link tag, are then dropped, and the dictionary is rebuilt in alias order. UpdateFeature takes
 * the edited DataSet back, builds a filter from the identity value and splits the properties into
 * groups by qualified-name prefix, sending one update command per group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using OSGeo.MapGuide;
using System.Xml;
using SdfEditor = GalveNix.SdfEditor;


namespace CALVETIA
{
    /// <summary>
    /// Holds the layer and site services used by every step; mPropertiesCollection is the single
    /// model that supplies DataSet columns, row values and update properties.
    /// </summary>
    public class FeatPropertyCollection
    {
        /// <summary>
        /// The site utilities.
        /// </summary>
        private SiteUtilities mSiteUtilities;
        /// <summary>
        /// The properties.
        /// </summary>
        private Dictionary<string, FeatProperty> mPropertiesCollection;
        /// <summary>
        /// The my data set.
        /// </summary>
        private DataSet mDataSet;

        private MgLayer mLayer;
        /// <summary>
        /// Starts as FeatId; GetAdditionalValues overwrites it with the last property whose
        /// description marks it as the identity, and UpdateFeature(DataSet) uses it to choose the
        /// filter column.
        /// </summary>
        private string IdentityFieldName = "FeatId";

        /// <summary>
        /// Gets the properties collection.
        /// </summary>
        /// <value>The properties collection.</value>
        public Dictionary<string, FeatProperty> PropertiesCollection
        {
            get
            {
                return mPropertiesCollection;
            }
        }

        /// <summary>
        /// Gets the properties data set.
        /// </summary>
        /// <value>The feature data set.</value>
        public DataSet FeatureDataSet
        {
            get
            {
                // Rebuilds on every read, so changes made to property values after construction
                // show up, and the cached mDataSet is replaced each time.
                mDataSet = GenerateDataSet();
                return mDataSet;
            }
        }

        /// <summary>
        /// Gets the legend label.
        /// </summary>
        public string LegendLabel
        {
            get
            {
                return this.mLayer.LegendLabel;
            }
        }


        public FeatPropertyCollection(SiteUtilities siteUtilities,string layerName ,string Filter)
        {
            this.mSiteUtilities = siteUtilities;
            // The as-cast gives null if the item is not an MgLayer, and every later step
            // dereferences mLayer.
            this.mLayer = this.mSiteUtilities.Map.GetLayers().GetItem(layerName) as MgLayer;
            this.mPropertiesCollection = new Dictionary<string, FeatProperty>();

            // Order matters: GetAdditionalValues sets flags on entries created from the layer
            // definition, and FillValues needs the full key set to read values and prune unknown
            // keys.
            this.GetPropertiesFields();
            this.GetAdditionalValues();
            this.FillValues(Filter);

            // The sorted pairs are copied into a fresh dictionary so that enumeration, and with it
            // the DataSet column order, follows alias order; aliases Zone and Area give columns
            // Area then Zone.
            var sortelements =
            from p in this.PropertiesCollection
            orderby p.Value.Alias
            select p;

            var newdic = new Dictionary<string, FeatProperty>();
            foreach (var p in sortelements)
            {
                newdic.Add(p.Key, p.Value);
            }
            this.mPropertiesCollection = newdic;

            // Built once here as well; FeatureDataSet rebuilds it on each access.
            this.mDataSet = GenerateDataSet();
        }
        

        private void GetPropertiesFields()
        {
            // Each PropertyMapping pairs a property Name with display text in Value, which becomes
            // the alias.
            MgByteReader byteReader = this.mSiteUtilities.ResourceService.GetResourceContent(this.mLayer.LayerDefinition);
            string xmlSchema = byteReader.ToString();
            byteReader.Dispose();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlSchema);
            XmlNodeList list = doc.GetElementsByTagName("PropertyMapping");
            foreach (XmlNode node in list)
            {
                string name = node.SelectSingleNode("Name").InnerText;
                string alias = node.SelectSingleNode("Value").InnerText;
                // Add throws ArgumentException if the same Name appears in two mappings.
                this.PropertiesCollection.Add(name, new FeatProperty(name, alias));
                this.PropertiesCollection[name].IsDisplayed = true;
            }
        }

        /// <summary>
        /// Gets the additional values.
        /// </summary>
        private void GetAdditionalValues()
        {
            // FeatureClassName is split as schema:class; without a colon, cln[1] throws
            // IndexOutOfRangeException.
            string[] cln = this.mLayer.FeatureClassName.Split(':');
            MgClassDefinition cld = this.mSiteUtilities.FeatureService.GetClassDefinition(new MgResourceIdentifier(this.mLayer.FeatureSourceId), cln[0], cln[1]);
            MgPropertyDefinitionCollection pdc = cld.GetProperties();

            for (int i = 0; i < pdc.Count; i++)
            {
                if (pdc[i].PropertyType == MgFeaturePropertyType.DataProperty)
                {
                    MgDataPropertyDefinition pd = (MgDataPropertyDefinition)pdc[i];
                    // A description equal to either marker string makes the property the identity:
                    // it is added hidden if it was not mapped, forced read-only and recorded in
                    // IdentityFieldName, with the last match winning.
                    if (pd.Description == "FieldID" || pd.Description == "מזהה מערכת")
                    {
                        if (!this.PropertiesCollection.ContainsKey(pd.Name))
                        {
                            // The alias is the property name, because an unmapped identity has no
                            // display text.
                            this.PropertiesCollection.Add(pd.Name, new FeatProperty(pd.Name, pd.Name));
                            this.PropertiesCollection[pd.Name].IsDisplayed = false;
                        }
                        this.PropertiesCollection[pd.Name].IsReadOnly = true;
                        this.PropertiesCollection[pd.Name].IsIdentity = true;
                        IdentityFieldName = pd.Name;
                    }
                    else if (this.PropertiesCollection.ContainsKey(pd.Name))
                    {
                        // Other mapped data properties take their read-only flag from the schema;
                        // unmapped ones are ignored.
                        this.PropertiesCollection[pd.Name].IsReadOnly = pd.ReadOnly;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the values.
        /// </summary>
        private void FillValues(string Filter)
        {
            MgFeatureQueryOptions fqo = new MgFeatureQueryOptions();
            fqo.SetFilter(Filter);

            // Only the first matching feature is read; found is false when the filter matches
            // nothing.
            MgFeatureReader fr = this.mLayer.SelectFeatures(fqo);
            bool found = fr.ReadNext();
            List<string> todel = new List<string>();
            int type;
            foreach (var item in this.PropertiesCollection)
            {
                try
                {
                    // GetPropertyType throws MgObjectNotFoundException for a key the reader does
                    // not return, which sends that key to todel.
                    type = fr.GetPropertyType(item.Key);
                    item.Value.PropertyType = type;
                    // UID or ID in any letter case, and FeatId exactly, are locked whatever the
                    // schema says.
                    if (item.Key.ToUpper() == "UID" || item.Key.ToUpper() == "ID" || item.Key=="FeatId")
                    {
                        item.Value.IsReadOnly = true;
                    }

                    // A null string becomes empty, while other null types keep whatever Value
                    // already held. A filter that matches no feature reads as all nulls.
                    if (!found || fr.IsNull(item.Key))
                    {
                        if (type== MgPropertyType.String )
                        {
                            item.Value.Value = string.Empty;
                        }
                        continue;
                    }

                    switch (type)
                    {
                        case MgPropertyType.Boolean:
                            item.Value.LoadValue(fr.GetBoolean(item.Key));
                            break;
                        case MgPropertyType.Byte:
                            item.Value.LoadValue(fr.GetByte(item.Key));
                            break;
                        case MgPropertyType.Double:
                            item.Value.LoadValue(fr.GetDouble(item.Key));
                            break;
                        case MgPropertyType.Int16:
                            item.Value.LoadValue(fr.GetInt16(item.Key));
                            break;
                        case MgPropertyType.Int32:
                            item.Value.LoadValue(fr.GetInt32(item.Key));
                            break;
                        case MgPropertyType.Int64:
                            item.Value.LoadValue(fr.GetInt64(item.Key));
                            break;
                        case MgPropertyType.Single:
                            item.Value.LoadValue(fr.GetSingle(item.Key));
                            break;
                        case MgPropertyType.DateTime:
                            // Dates become day/month/year without zero padding; day 7 and month 9
                            // give a string starting 7/9/.
                            string date = "";
                            MgDateTime datetime = fr.GetDateTime(item.Key);
                            if (datetime != null)
                                date = string.Format("{0}/{1}/{2}", datetime.Day, datetime.Month, datetime.Year);
                            item.Value.LoadValue(date);
                            break;
                        case MgPropertyType.String:
                            item.Value.LoadValue(fr.GetString(item.Key));
                            // A string containing an anchor tag start is queued for removal, so it
                            // never reaches the DataSet or an update.
                            if (item.Value.Value.ToString().IndexOf("<a ") >= 0)
                            {
                                todel.Add(item.Key);
                            }
                            break;

                    }
                }
                catch (MgObjectNotFoundException )
                {
                    todel.Add(item.Key);
                }

            }
            // Removal waits until after the loop because a dictionary cannot be changed while it
            // is being enumerated.
            foreach (var item in todel)
            {
                PropertiesCollection.Remove(item);
            }

            // The reader's XML carries its schema, where enumeration restrictions list the allowed
            // values; this runs after pruning, so removed keys are skipped.
            this.GetAviableValues(fr.ToXml().ToString());
            fr.Close();
        }

        private void GetAviableValues(string xmlSchema)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlSchema);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
            XmlNodeList elemList = doc.GetElementsByTagName("xs:element");
            foreach (XmlNode node in elemList)
            {
                XmlNodeList restrictions = node.SelectNodes("xs:simpleType/xs:restriction/xs:enumeration", nsmgr);
                if (restrictions.Count > 0)
                {
                    // An enumeration sits at element/simpleType/restriction/enumeration, so three
                    // ParentNode steps reach the element whose name attribute is the property
                    // name.
                    string name = restrictions[0].ParentNode.ParentNode.ParentNode.Attributes["name"].Value;
                    if (this.PropertiesCollection.ContainsKey(name))
                    {
                        // A new list replaces any earlier one, so the element's enumeration values
                        // become the complete allowed set.
                        this.PropertiesCollection[name].AviableValues = new List<string>();
                        foreach (XmlNode aviableValue in restrictions)
                        {
                            this.PropertiesCollection[name].AviableValues.Add(aviableValue.Attributes["value"].Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not called by the constructor; a null or empty file name leaves every lookup untouched.
        /// </summary>
        public void FillLookUpValues(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return;

            foreach (var item in this.PropertiesCollection)
            {
                if (item.Key.StartsWith("FK_"))
                {
                    // The table name is the text between the first and second underscores:
                    // FK_Streets_Id gives Streets, and FK_ alone gives an empty name.
                    string fk_table_name = item.Key.Split('_')[1];
                    SdfEditor.SdfEditor sdf = new SdfEditor.SdfEditor();
                    XmlDocument lukDoc = new XmlDocument();
                    lukDoc.LoadXml(sdf.NfcAllEntriesToXml(fileName, fk_table_name));
                    XmlNodeList nodeList = lukDoc.GetElementsByTagName("entry");
                    // LookUpValues is only created when entries exist; int.Parse throws on a
                    // non-integer key, and Add throws on a duplicate key.
                    if (nodeList.Count>0) item.Value.LookUpValues = new Dictionary<int, string>();
                    foreach (XmlNode node in nodeList)
                    {
                        int encKey = int.Parse(node.SelectSingleNode("key").InnerText);
                        string encValue = node.SelectSingleNode("value").InnerText;
                        item.Value.LookUpValues.Add(encKey, encValue);

                    }
                }
            }
        }

        /// <summary>
        /// Generates the data set.
        /// </summary>
        /// <returns></returns>
        public DataSet GenerateDataSet()
        {
            var ds = new DataSet("dsFeature");
            var dt = new DataTable("dtFeature");
            var identityFields = new List<DataColumn>();
            foreach (var item in this.PropertiesCollection)
            {

                // The same test skips the property in both the column loop and the row loop, so
                // the columns and row fields stay matched.
                if (item.Value.Value != null && item.Value.Value.ToString().IndexOf("<a ") >= 0)
                {
                    continue;
                }
                // Columns use the default string type, are named by property name and are
                // captioned by alias.
                var myDataColumn = new DataColumn(item.Value.Name);
                myDataColumn.Caption = item.Value.Alias;
                myDataColumn.ReadOnly = item.Value.IsReadOnly;
                dt.Columns.Add(myDataColumn);
                if (item.Value.IsIdentity)
                {
                    identityFields.Add(myDataColumn);
                }
            }
            // Every identity property joins the primary key; with none, the key is empty.
            dt.PrimaryKey = identityFields.ToArray();
            var myObject = new List<object>();
            var dtRow = dt.NewRow();
            foreach (var item in this.PropertiesCollection)
            {

                if (item.Value.Value != null && item.Value.Value.ToString().IndexOf("<a ") >= 0)
                {
                    continue;
                }

                // A null Value is stored as DBNull.
                dtRow.SetField<Object>(item.Value.Name, item.Value.Value);
            }
            // The table always holds exactly one row, the feature read by FillValues.
            dt.Rows.Add(dtRow);
            ds.Tables.Add(dt);
            return ds;
        }


        /// <summary>
        /// Updates the feature.
        /// </summary>
        /// <param name="ds">The ds.</param>
        public void UpdateFeature(DataSet ds)
        {
            string Filter = string.Empty;
            foreach (var item in this.PropertiesCollection)
            {
                // Every property needs a string-typed column of the same name in the first table,
                // and values are taken from its first row. The filter uses the last identity
                // property enumerated, or the identity field when none is marked.
                item.Value.Value = ds.Tables[0].Rows[0].Field<string>(item.Key);
                if (item.Value.IsIdentity || item.Key == IdentityFieldName)
                {
                    // FormatFilterValue shapes the literal by type, so an Int32 identity of 42
                    // gives FeatId=42 and a string gives FeatId='abc'.
                    Filter = string.Format("{0}={1}", item.Key, FormatFilterValue(item.Value));
                }
            }
            UpdateFeature(Filter);
        }

        /// <summary>
        /// Updates the feature.
        /// </summary>
        /// <param name="Filter">The filter.</param>
        public void UpdateFeature(string Filter)
        {
            MgResourceIdentifier featureResId = new MgResourceIdentifier(this.mLayer.GetFeatureSourceId());

            MgFeatureService featureSvc = this.mSiteUtilities.FeatureService;
            MgResourceIdentifier fsId = featureResId;
            string cln = this.mLayer.FeatureClassName;
            // The class definition is looked up by splitting schema:class, as GetAdditionalValues
            // does.
            MgClassDefinition pcd = featureSvc.GetClassDefinition(fsId, cln.Split(':')[0], this.mLayer.FeatureClassName.Split(':')[1]);

            var groups = new Dictionary<string, Dictionary<string, FeatProperty>>();
            foreach (MgPropertyDefinition pdi in pcd.GetProperties())
            {
                if (this.PropertiesCollection.ContainsKey(pdi.Name))
                {
                    // The qualified name is split on '.': the first part picks the group and the
                    // second becomes the property name in the update, so Parcels.Owner goes to
                    // group Parcels as Owner.
                    string[] nameParts = pdi.QualifiedName.Split('.');
                    if (!groups.ContainsKey(nameParts[0]))
                    {
                        groups.Add(nameParts[0], new Dictionary<string, FeatProperty>());
                    }
                    // Add throws if two properties in one group share the same second part.
                    groups[nameParts[0]].Add(pdi.QualifiedName.Split('.')[1], this.PropertiesCollection[pdi.Name]);
                }
            }

            foreach (var group in groups)
            {
                string Filter2 = Filter;
                // A group that has its own UID property is filtered by that UID instead of by the
                // caller's filter.
                if (group.Value.ContainsKey("UID"))
                {
                    Filter2 = "UID=" + FormatFilterValue(group.Value["UID"]);
                }
                // Each group becomes a separate update call, with the group key passed as the
                // class name.
                UpdatingFeature(featureResId, group.Key, Filter2, group.Value);
            }


        }

        /// <summary>
        /// Formats a property value as a literal for a feature filter.
        /// </summary>
        /// <param name="prop">The property.</param>
        /// <returns>The filter literal.</returns>
        private static string FormatFilterValue(FeatProperty prop)
        {
            // The value is turned into text with the invariant culture, and null becomes empty.
            string text = Convert.ToString(prop.Value, CultureInfo.InvariantCulture) ?? string.Empty;
            switch (prop.PropertyType)
            {
                case MgPropertyType.Byte:
                case MgPropertyType.Int16:
                case MgPropertyType.Int32:
                case MgPropertyType.Int64:
                    // Integer types are parsed and printed again, so " 42 " becomes 42; empty or
                    // non-numeric text throws FormatException, and values outside the long range
                    // throw OverflowException.
                    return long.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case MgPropertyType.Double:
                case MgPropertyType.Single:
                    // Round-trip format keeps full precision while dropping trailing zeros, so
                    // 2.50 becomes 2.5.
                    return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                default:
                    // Everything else, strings and dates included, is quoted with inner quotes
                    // doubled, so it's becomes 'it''s'.
                    return "'" + text.Replace("'", "''") + "'";
            }
        }

        /// <summary>
        /// Updates the feature.
        /// </summary>
        /// <param name="featureResId">The feature res id.</param>
        /// <param name="FeatureClassName">Name of the feature class.</param>
        /// <param name="Filter">The filter.</param>
        /// <param name="propCollection">The property collection.</param>
        private void UpdatingFeature(MgResourceIdentifier featureResId, string FeatureClassName, string Filter, Dictionary<string, FeatProperty> propCollection)
        {
            string existFilter = "FeatId LIKE '%%'";

            MgFeatureQueryOptions existOptions = new MgFeatureQueryOptions();
            existOptions.SetFilter(existFilter);

            MgFeatureReader fri = this.mSiteUtilities.FeatureService.SelectFeatures(featureResId, FeatureClassName.Split(':')[1], null);
            MgFeatureReader fr = this.mSiteUtilities.FeatureService.SelectFeatures(featureResId, FeatureClassName.Split(':')[1], existOptions);
            fr.ReadNext();
            fri.Close();
            fr.Close();
            MgFeatureCommandCollection commands = new MgFeatureCommandCollection();
            // A property is left out of the update when GenerateProperty returns null or throws
            // InvalidOperationException.
            var pc = new MgPropertyCollection();
            foreach (var item in propCollection)
            {
                try
                {
                    var property = item.Value.GenerateProperty();
                    if (property != null)
                    {
                        // The property is renamed to the short name taken from its qualified name.
                        property.Name = item.Key;
                        pc.Add(property);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            if (FeatureClassName == string.Empty) FeatureClassName = this.mLayer.FeatureClassName;
            // No command is sent when no property produced a value.
            if (pc.Count > 0)
            {
                MgUpdateFeatures updateCommand = new MgUpdateFeatures(FeatureClassName, pc, Filter);
                commands.Add(updateCommand);

                // The update runs with useTransaction set to false, and then the runtime map is
                // saved through the resource service.
                MgPropertyCollection results = this.mSiteUtilities.FeatureService.UpdateFeatures(featureResId, commands, false);
                this.mSiteUtilities.Map.Save(this.mSiteUtilities.ResourceService);
            }
        }

    }
}
