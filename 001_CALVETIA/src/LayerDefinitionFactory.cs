/*
 * Produces MapGuide layer definition XML by loading a template or a given string into one shared
 * XmlDataDocument, rewriting elements in it, and then publishing the result in two forms: the text
 * in LayerDefXmlString and an MgByteReader in layerDefContent built from the same UTF-8 bytes. A
 * loader such as CreateLayerDef, CreateSignSymbolLayerDef or SelectedFeatures has to run before
 * the update, rule and removal methods, because those methods read that shared state. The
 * Add...LayerRule and Remove...LayerRule methods first re-parse LayerDefXmlString when it is
 * non-empty. The Update... and Create...Rule methods edit the in-memory document as it stands.
 * Most new styling rules are deep copies of the first existing rule of their kind, so that first
 * rule serves as the pattern, and most methods turn any exception into false or an empty string.
 */
using System;
using System.Xml;
using System.Data;
using System.Text;
using System.Web.UI;
using OSGeo.MapGuide;

/// <summary>
/// The three public fields are the whole state of an instance. Each successful edit overwrites
/// LayerDefXmlString and layerDefContent from LayerDefXml.OuterXml, so the three stay in step only
/// until a method fails part way through. Callers read the fields directly after a method returns
/// true.
/// </summary>
public class LayerDefinitionFactory
{
    /// <summary>
    /// A reader over the UTF-8 bytes of the latest serialized document, for MapGuide calls that
    /// take resource content. A new reader replaces the old one after each successful edit. It
    /// stays null until a loader succeeds, and SelectedFeatures does not set it.
    /// </summary>
    public MgByteReader layerDefContent = null;
    /// <summary>
    /// The working DOM. Loaders replace it, Update and Create methods mutate it in place, and the
    /// Add/Remove rule methods may rebuild it from LayerDefXmlString before editing. While it is
    /// null, every method that touches it throws inside its try block and returns false or an empty
    /// result.
    /// </summary>
    public XmlDataDocument LayerDefXml = null;
    /// <summary>
    /// The empty string means no saved text. In that case the Add/Remove rule methods fall back to
    /// the existing LayerDefXml, and if that is null too they return false.
    /// </summary>
    public string LayerDefXmlString = "";

    public LayerDefinitionFactory()
    {

    }

    /// <summary>
    /// Loads a complete layer definition from a string rather than from a template file, and
    /// publishes it unchanged to both output fields. It returns false on malformed XML.
    /// </summary>
    public bool CreateLayerDef(string sContent)
    {
        try
        {
            LayerDefXml = new XmlDataDocument();
            // Whitespace nodes are kept.
            LayerDefXml.PreserveWhitespace = true;
            // With no resolver, external DTDs and entities referenced by the input are not fetched
            // during LoadXml.
            LayerDefXml.XmlResolver = null;
            LayerDefXml.LoadXml(sContent);
            // The length passed to MgByteSource comes from the same string and encoding as the
            // byte array, so it equals the array length. For example, text holding one two-byte
            // UTF-8 character plus ten ASCII characters yields 12 bytes and a count of 12.
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            // When LoadXml throws, LayerDefXml has already been replaced by the new document,
            // while LayerDefXmlString and layerDefContent keep their previous values.
            return false;
        }
    }

    /// <summary>
    /// Returns sXml with the old raster location swapped for newName by plain text replacement. It
    /// does not set LayerDefXmlString, so later Add/Remove rule calls still reload the previous
    /// text.
    /// </summary>
    public string ChangeNewRasterLocation(string sXml,string newName)
    {
        try
        {
            LayerDefXml = new XmlDataDocument();
            LayerDefXml.PreserveWhitespace = true;
            LayerDefXml.XmlResolver = null;
            LayerDefXml.LoadXml(sXml);
            // The path is relative to the document node, so the root element must be
            // FeatureSource. The code takes the second '/'-separated segment of the first
            // Parameter/Value. For example, "dir/old.tif" yields "old.tif". A value without '/'
            // makes index 1 throw, and the method returns "".
            string sOldLoc = LayerDefXml.SelectSingleNode("FeatureSource/Parameter/Value").InnerText.Split('/')[1];
            // string.Replace changes every occurrence of the segment anywhere in the XML text,
            // including inside other element values, and not just the Value node that was read.
            string sNewXml = sXml.Replace(sOldLoc, newName);
            // The reader is built from the parsed document, which still holds the old location.
            // Only the returned string carries newName.
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return sNewXml;
        }
        catch
        {
            // An empty string signals any failure: bad XML, a missing
            // FeatureSource/Parameter/Value, or a value with fewer than two segments.
            return "";
        }
    }

    /// <summary>
    /// load different xml according to the selected type
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public bool CreateLayerDef(string name,string datasource,string featurename, string tooltip)
    {
        // Loads the template App_Data\<name>.xml under the PHYSICALPATH app setting and fills in
        // the data binding. Unlike the string loader, this path does not set PreserveWhitespace,
        // so whitespace-only text between elements is dropped.
        try
        {
            LayerDefXml = new XmlDataDocument();
            // Example: PHYSICALPATH "D:\site" and name "points" give
            // "D:\site\App_Data\points.xml". A missing file or a missing app setting leads to an
            // exception, and the method returns false.
            LayerDefXml.Load(System.Configuration.ConfigurationManager.AppSettings["PHYSICALPATH"] + "\\App_Data\\" + name + ".xml");
            // GetElementsByTagName searches all descendants in document order, so [0] is the first
            // ResourceId anywhere in the template. When none exists, [0] yields null and the
            // assignment throws, giving false.
            LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;
            // The tooltip is optional on both sides. It is written only when the template has a
            // ToolTip element and the caller passed non-empty text; otherwise the template's own
            // tooltip stays.
            if (LayerDefXml.GetElementsByTagName("ToolTip").Count > 0 && tooltip!="")
            {
                LayerDefXml.GetElementsByTagName("ToolTip")[0].InnerText = tooltip;
            }
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A template loader that also recolours the ForegroundColor elements to the given color
    /// string, which is written as passed with no upper-casing.
    /// </summary>
    public bool CreateFireCarsLayerDef(string name, string datasource, string featurename, string color)
    {
        try
        {
            LayerDefXml = new XmlDataDocument();
            LayerDefXml.Load(System.Configuration.ConfigurationManager.AppSettings["PHYSICALPATH"] + "\\App_Data\\" + name + ".xml");
            LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;
            XmlNodeList ForegroundColors = LayerDefXml.GetElementsByTagName("ForegroundColor");
            // Starting at 1 leaves the first ForegroundColor in document order untouched. With
            // four such elements, indices 1 to 3 get the new color and index 0 keeps the template
            // value. With one or zero elements, nothing is recoloured.
            for (int i = 1; i < ForegroundColors.Count; i++)
            {
                ForegroundColors[i].InnerText = color;
            }
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Same as the other template loader, but App_Data is resolved from the request's
    /// APPL_PHYSICAL_PATH server variable. The path is joined without a separator, so it must end
    /// with one.
    /// </summary>
    public bool CreateLayerDef(string name,Page oPage,string datasource, string featurename, string tooltip)
    {
        try
        {
            LayerDefXml = new XmlDataDocument();
            LayerDefXml.Load(oPage.Request.ServerVariables["APPL_PHYSICAL_PATH"] + "App_Data\\" + name + ".xml");
            LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;
            // Same tooltip rule as the PHYSICALPATH loader: an empty tooltip leaves the template's
            // ToolTip text as it is.
            if (LayerDefXml.GetElementsByTagName("ToolTip").Count > 0 && tooltip != "")
            {
                LayerDefXml.GetElementsByTagName("ToolTip")[0].InnerText = tooltip;
            }
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// Create layer definition via xml load
    /// </summary>
    /// <param name="name">xml filename</param>
    /// <param name="datasource">resource Id</param>
    /// <param name="featurename">feature name</param>
    /// <param name="tooltip">optional tooltip</param>
    /// <returns></returns>
    public bool CreateLayerDef(string name, string datasource, string featurename, string geomName, string tooltip)
    {
        // Same template flow as the four-argument loader, plus the geometry property name. This
        // template must contain a Geometry element, or the method returns false.
        try
        {
            LayerDefXml = new XmlDataDocument();
            LayerDefXml.Load(System.Configuration.ConfigurationManager.AppSettings["PHYSICALPATH"] + "\\App_Data\\" + name + ".xml");
            LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;
            // Only the first Geometry element in document order is set, just as for ResourceId and
            // FeatureName.
            LayerDefXml.GetElementsByTagName("Geometry")[0].InnerText = geomName;
            if (LayerDefXml.GetElementsByTagName("ToolTip").Count > 0 && tooltip != "")
            {
                LayerDefXml.GetElementsByTagName("ToolTip")[0].InnerText = tooltip;
            }
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// Edits the document already loaded; it does not reload from a file or from LayerDefXmlString.
    /// An empty argument means keep the current value, so UpdateLayerDef("", "", "") only
    /// republishes the document.
    /// </summary>
    public bool UpdateLayerDef(string datasource, string featurename, string tooltip)
    {
        try
        {
            // The ResourceId element is looked up only when datasource is non-empty, so a document
            // without one still succeeds if datasource is "".
            if (datasource != "")
            {
                LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            }
            if (featurename != "")
            {
                LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;
            }
            if (LayerDefXml.GetElementsByTagName("ToolTip").Count > 0 && tooltip != "")
            {
                LayerDefXml.GetElementsByTagName("ToolTip")[0].InnerText = tooltip;
            }
            // Republishing is needed even when nothing changed, because callers read
            // layerDefContent, and a previous reader may already have been consumed.
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Same as the three-argument update, plus the first Filter element. The filter expression is
    /// stored as text, so characters such as '&lt;' are escaped in OuterXml.
    /// </summary>
    public bool UpdateLayerDef(string datasource, string featurename, string tooltip, string filter)
    {
        try
        {
            if (datasource != "")
            {
                LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            }
            if (featurename != "")
            {
                LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;
            }
            if (LayerDefXml.GetElementsByTagName("ToolTip").Count > 0 && tooltip != "")
            {
                LayerDefXml.GetElementsByTagName("ToolTip")[0].InnerText = tooltip;
            }
            // A document without a Filter element, or an empty filter argument, leaves filtering
            // unchanged and does not fail.
            if (LayerDefXml.GetElementsByTagName("Filter").Count > 0 && filter != "")
            {
                LayerDefXml.GetElementsByTagName("Filter")[0].InnerText = filter;
            }
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Sets the first Filter, then rewrites every PropertyMapping Value and every LegendLabel
    /// through ReplaceHebrewForXml. The encoding is applied to all text in those elements, not just
    /// Hebrew characters.
    /// </summary>
    public bool UpdateFilterLayerDef( string filter)
    {
        try
        {
            // The filter is applied before the loops, so if a later loop throws, the DOM already
            // holds the new filter, while LayerDefXmlString and layerDefContent do not.
            if (LayerDefXml.GetElementsByTagName("Filter").Count > 0 && filter != "")
            {
                LayerDefXml.GetElementsByTagName("Filter")[0].InnerText = filter;
            }
            //update hebrew property names
            XmlNodeList PropGroup = LayerDefXml.GetElementsByTagName("PropertyMapping");
            // Each mapping's Value element is found by name, whether or not the document kept the
            // whitespace between the mapping's child elements.
            for (int i = 0; i < PropGroup.Count; i++)
            {
                XmlNode label = PropGroup[i]["Value"];
                // A PropertyMapping with no Value child makes label null, and this line throws, so
                // the method returns false with the earlier mappings already rewritten in the DOM.
                label.InnerText =ReplaceHebrewForXml(label.InnerText);		  						  
            }
            //update hebrew legend label in style rules
            XmlNodeList LegendGroup = LayerDefXml.GetElementsByTagName("LegendLabel");
            // LegendLabel elements are matched anywhere in the document, so labels in every scale
            // range and style type are encoded.
            for (int i = 0; i < LegendGroup.Count; i++)
            {
                LegendGroup.Item(i).InnerText = ReplaceHebrewForXml(LegendGroup.Item(i).InnerText);
            }		   
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            // After a failure, a following Add/Remove rule call reloads LayerDefXmlString and so
            // discards the partial DOM edits; a following Update or Create call keeps them.
            return false;
        }
    }
    /// <summary>
    /// Same steps as UpdateFilterLayerDef, including the PropertyMapping Value lookup and the
    /// re-encoding on repeated calls.
    /// </summary>
    public bool UpdateSignFilterLayerDef(string filter)
    {
        try
        {
            if (LayerDefXml.GetElementsByTagName("Filter").Count > 0 && filter != "")
            {
                LayerDefXml.GetElementsByTagName("Filter")[0].InnerText = filter;
            }
            //update hebrew property names
            XmlNodeList PropGroup = LayerDefXml.GetElementsByTagName("PropertyMapping");
            for (int i = 0; i < PropGroup.Count; i++)
            {
                XmlNode label = PropGroup[i]["Value"];
                label.InnerText =ReplaceHebrewForXml(label.InnerText);		  						  
            }
            //update hebrew legend label in style rules
            XmlNodeList LegendGroup = LayerDefXml.GetElementsByTagName("LegendLabel");
            for (int i = 0; i < LegendGroup.Count; i++)
            {
                LegendGroup.Item(i).InnerText = ReplaceHebrewForXml(LegendGroup.Item(i).InnerText);
            }		   
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// Differs from UpdateLayerDef in what it overwrites: ResourceId is written unconditionally, so
    /// an empty datasource clears it, and an existing ToolTip receives the tooltip even when it is
    /// empty. FeatureName is still skipped when empty.
    /// </summary>
    public bool UpdateLayerHatraotDef(string datasource, string featurename, string tooltip)
    {
        try
        {
            LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            if (featurename != "")
            {
                LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;
            }
            // With an empty tooltip, the first ToolTip element's text is cleared here rather than
            // kept.
            if (LayerDefXml.GetElementsByTagName("ToolTip").Count > 0)
            {
                LayerDefXml.GetElementsByTagName("ToolTip")[0].InnerText = tooltip;
            }
            //update hebrew legend label in style rules
            XmlNodeList LegendGroup = LayerDefXml.GetElementsByTagName("LegendLabel");
            for (int i = 0; i < LegendGroup.Count; i++)
            {
                // Legend labels are encoded here just as in UpdateFilterLayerDef, but
                // PropertyMapping values are left unchanged.
                LegendGroup.Item(i).InnerText = ReplaceHebrewForXml(LegendGroup.Item(i).InnerText);
            }		   
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// Writes ResourceId and FeatureName unconditionally, so empty arguments clear them. A document
    /// lacking either element makes the method return false before the tooltip and legend steps.
    /// </summary>
    public bool UpdateTabaLayerDef(string datasource, string featurename, string tooltip)
    {
        try
        {
            LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;
            if (LayerDefXml.GetElementsByTagName("ToolTip").Count > 0)
            {
                LayerDefXml.GetElementsByTagName("ToolTip")[0].InnerText = tooltip;
            }
            //update hebrew legend label in style rules
            XmlNodeList LegendGroup = LayerDefXml.GetElementsByTagName("LegendLabel");
            for (int i = 0; i < LegendGroup.Count; i++)
            {
                LegendGroup.Item(i).InnerText = ReplaceHebrewForXml(LegendGroup.Item(i).InnerText);
            }		   
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Copies the first VectorScaleRange out of a second layer definition given as text and adds it
    /// to the current document. It returns nothing, so a caller cannot tell whether the import
    /// happened.
    /// </summary>
    public void UpdateTabaLayerDef(string QXml)
    {
        try
        {
             XmlDataDocument sourceDoc = new XmlDataDocument();
             sourceDoc.XmlResolver = null;
             // The rename is textual and covers the whole string, including substrings. For
             // example, "Join12" becomes "Join2" and a value "XJoin1" becomes "XJoin".
             QXml = QXml.Replace("Join1", "Join");
             sourceDoc.LoadXml(QXml);
             
             // Only the first VectorScaleRange of QXml is taken; any further ranges in it are
             // ignored. A QXml without one makes [0] null and Clone throw.
             XmlNode importNode = sourceDoc.GetElementsByTagName("VectorScaleRange")[0].Clone();
             // ImportNode makes a deep copy owned by LayerDefXml; appending a node owned by
             // sourceDoc directly would throw. The range is added after any existing children of
             // the first VectorLayerDefinition.
             LayerDefXml.GetElementsByTagName("VectorLayerDefinition")[0].AppendChild(LayerDefXml.ImportNode(importNode,true));

             // If any step above throws, the catch block swallows it and LayerDefXml,
             // LayerDefXmlString and layerDefContent keep their prior values, because the append
             // is the only mutation and it comes after every lookup.
             LayerDefXmlString = LayerDefXml.OuterXml;
             
             layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            
        }
        catch
        {
        }
    }
    
    /// <summary>
    /// Updates the binding like UpdateLayerDef, then relabels the LegendLabel elements in document
    /// order from a comma-separated list.
    /// </summary>
    public bool UpdatePredictLayerDef(string datasource, string featurename, string tooltip, string sPredict)
    {
        try
        {
            if (datasource != "")
            {
                LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            }
            if (featurename != "")
            {
                LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;
            }
            if (LayerDefXml.GetElementsByTagName("ToolTip").Count > 0 && tooltip != "")
            {
                LayerDefXml.GetElementsByTagName("ToolTip")[0].InnerText = tooltip;
            }
            //legend lables for NL OL predictions
            string[] sLegend = sPredict.Split(",".ToCharArray());
            XmlNodeList Legends = LayerDefXml.GetElementsByTagName("LegendLabel");
            // Trace with sPredict "a,b,c" and five LegendLabels: i=0 sets "a" (3<2 false), i=1
            // sets "b" (3<3 false), i=2 sets "c" (3<4 true, break). Labels 3 and 4 keep their
            // text. With more values than labels, the extra values are ignored.
            for (int i = 0; i < Legends.Count; i++)
            {
                Legends.Item(i).InnerText = sLegend[i];
                // The break fires once the last available value has been written, which keeps
                // sLegend[i] in range on the next pass. An empty sPredict splits to one "" entry,
                // so only the first label is cleared.
                if (sLegend.Length < (i + 2))
                {
                    break;
                }
            }

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new mark point rule to layer definition string
    /// </summary>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">symbol width</param>
    /// <param name="height">symbol height</param>
    /// <param name="color">symbol color</param>
    /// <returns></returns>
    public bool AddMarkLayerRule(string sFilter, string width, string height, string color)
    {
        // Appends one point rule with a filled mark whose fill, background and edge all take the
        // same color.
        try
        {
            // Reloading from LayerDefXmlString restarts from the last published text, so DOM
            // changes made by AddExtendedData, AddPropertyMap or a failed call are lost here. The
            // reload does not set PreserveWhitespace, so whitespace-only text is dropped from the
            // rebuilt document.
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                // This return happens only when there is neither saved text nor a document; with
                // an empty string but a live document, editing proceeds on that document.
                return false;
            }

            // Clone makes a deep copy of the first PointRule in document order, so the new rule
            // inherits every element this method does not overwrite, such as LegendLabel and
            // Label.
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeX").InnerText = width;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeY").InnerText = height;
            // ToUpper only normalises the hex letters. For example, "ff00aa33" becomes "FF00AA33".
            // The same upper-cased value goes into all three color slots.
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/ForegroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/BackgroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Edge/Color").InnerText = color.ToUpper();

            // The copy is appended to the first PointTypeStyle, after its existing rules, so each
            // call adds one more rule, and the original first rule stays as the pattern for later
            // calls.
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new mark point rule to layer definition string
    /// </summary>
    /// <param name="oPage">page object</param>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">symbol width</param>
    /// <param name="height">symbol height</param>
    /// <param name="color">symbol color</param>
    /// <returns></returns>
    public bool AddMarkLayerRule(Page oPage, string sFilter, string width, string height, string color)
    {
        // Performs the same steps as the overload without a Page, on the same shared state.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeX").InnerText = width;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeY").InnerText = height;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/ForegroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/BackgroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Edge/Color").InnerText = color.ToUpper();

            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new mark point rule to layer definition string
    /// </summary>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">symbol width</param>
    /// <param name="height">symbol height</param>
    /// <param name="color">symbol color</param>
    /// <returns></returns>
    public bool AddMarkLayerRule2(string sFilter, string width, string height, string color)
    {
        // Like AddMarkLayerRule, but only the edge color is set, so the new rule keeps the
        // template's fill ForegroundColor and BackgroundColor.
        try
        {
            if (LayerDefXmlString != "")
          {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
          }
          else if (LayerDefXml == null)
          {
              return false;
          }
          XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone(); 
          oClone.SelectSingleNode("Filter").InnerText = sFilter;
          oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeX").InnerText = width;
          oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeY").InnerText = height;
          // Only the Edge color is upper-cased and written; SizeX and SizeY are stored exactly as
          // passed.
          oClone.SelectSingleNode("PointSymbolization2D/Mark/Edge/Color").InnerText = color.ToUpper();
          
          LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);
          LayerDefXmlString = LayerDefXml.OuterXml;
          layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
          return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// Appends a copy of the first PointRule that points at a different W2D library symbol with a
    /// new rotation. The copy's Filter is not changed, so it matches the same features as the
    /// template rule.
    /// </summary>
    public bool AddSignSymbolLayerRule(string symbol, string sRot, string symDesc)
    {
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            // The template's first PointRule must use a W2D symbolization; with a Mark-based rule,
            // the LibraryItemName lookup returns null and the method returns false.
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("PointSymbolization2D/W2D/W2DSymbol/LibraryItemName").InnerText = symbol;
            oClone.SelectSingleNode("PointSymbolization2D/W2D/Rotation").InnerText = sRot;

            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);
            LayerDefXmlString = LayerDefXml.OuterXml;
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Appends a W2D symbol rule with its own filter, symbol name, symbol library resource, size
    /// and fill color.
    /// </summary>
    public bool AddSymbolLayerRule(string sFilter, string width, string height, string color, string symbol,string Symbolres)
    {
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("PointSymbolization2D/W2D/W2DSymbol/LibraryItemName").InnerText = symbol;
            oClone.SelectSingleNode("PointSymbolization2D/W2D/W2DSymbol/ResourceId").InnerText = Symbolres;
            oClone.SelectSingleNode("PointSymbolization2D/W2D/SizeX").InnerText = width;
            oClone.SelectSingleNode("PointSymbolization2D/W2D/SizeY").InnerText = height;
            // Only FillColor is upper-cased. The symbol name and library resource id are written
            // exactly as passed.
            oClone.SelectSingleNode("PointSymbolization2D/W2D/FillColor").InnerText = color.ToUpper();

            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);
            LayerDefXmlString = LayerDefXml.OuterXml;
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// add new point text rule to layer definition string
    /// </summary>
    /// <param name="oPage">page object</param>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">text size</param>
    /// <param name="color">text color</param>
    /// <param name="sFont">font name</param>
    /// <param name="sFill">back ground color</param>
    /// <param name="textB">whether is bold</param>
    /// <param name="textI">whether is italic</param>
    /// <param name="textU">whether it unedr lined</param>
    /// <returns></returns>
    public bool AddTextLayerRule(Page oPage, string sFilter, string width, string color, string sFont, string sFill, string textB, string textI, string textU)
    {
        // Appends a copy of the first PointRule with label styling changed. The label's Text is
        // not set, so the copy shows whatever the template label shows.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("Label/SizeY").InnerText = width;
            oClone.SelectSingleNode("Label/FontName").InnerText = sFont;
            oClone.SelectSingleNode("Label/ForegroundColor").InnerText = color.ToUpper();
            // A non-empty sFill makes the label background opaque and stores sFill as passed,
            // without upper-casing. An empty sFill switches the background to transparent and
            // writes a fixed color value in its place.
            if (sFill != "")
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Opaque";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = sFill;
            }
            else
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Transparent";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = "ffffffff";
            }
            // Bold, Italic and Underlined take the caller's strings verbatim; no conversion or
            // validation is done here.
            oClone.SelectSingleNode("Label/Bold").InnerText = textB;
            oClone.SelectSingleNode("Label/Italic").InnerText = textI;
            oClone.SelectSingleNode("Label/Underlined").InnerText = textU;

            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new point text rule to layer definition string
    /// </summary>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">text size</param>
    /// <param name="color">text color</param>
    /// <param name="sFont">font name</param>
    /// <param name="sFill">back ground color</param>
    /// <param name="textB">whether is bold</param>
    /// <param name="textI">whether is italic</param>
    /// <param name="textU">whether it unedr lined</param>
    /// <param name="stext">the text ton be displayed</param>
    /// <returns></returns>

    public bool AddTextLayerRule(string sFilter, string width, string color, string sFont, string sFill, string textB, string textI, string textU, string stext)
    {
        // Like the Page overload, but it also sets the label text. stext is stored as given,
        // without the single quotes that the bDelete overloads add.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("Label/SizeY").InnerText = width;
            // stext is written as passed, so the caller decides whether it is a quoted literal or
            // a property expression.
            oClone.SelectSingleNode("Label/Text").InnerText = stext;
            oClone.SelectSingleNode("Label/FontName").InnerText = sFont;
            oClone.SelectSingleNode("Label/ForegroundColor").InnerText = color.ToUpper();
            if (sFill != "")
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Opaque";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = sFill;
            }
            else
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Transparent";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = "ffffffff";
            }
            oClone.SelectSingleNode("Label/Bold").InnerText = textB;
            oClone.SelectSingleNode("Label/Italic").InnerText = textI;
            oClone.SelectSingleNode("Label/Underlined").InnerText = textU;

            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// add new point text rule to layer definition string
    /// </summary>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">text size</param>
    /// <param name="color">text color</param>
    /// <param name="sFont">font name</param>
    /// <param name="sFill">back ground color</param>
    /// <param name="textB">whether is bold</param>
    /// <param name="textI">whether is italic</param>
    /// <param name="textU">whether it unedr lined</param>
    /// <param name="stext">the text to be displayed</param>
    /// <param name="rotation">the text rotation</param>
    /// <param name="align">the text horizontal alignemnt</param>
    /// <returns></returns>
    public bool AddTextLayerRule(string sFilter, string width, string color, string sFont, string sFill, string textB, string textI, string textU, string stext, string rotation, string align)
    {
        // Extends the text-rule overload with rotation and horizontal alignment. Empty values for
        // either leave the template's setting in the new rule.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("Label/SizeY").InnerText = width;
            oClone.SelectSingleNode("Label/Text").InnerText = stext;
            oClone.SelectSingleNode("Label/FontName").InnerText = sFont;
            oClone.SelectSingleNode("Label/ForegroundColor").InnerText = color.ToUpper();
            
            if (sFill != "")
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Opaque";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = sFill;
            }
            else
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Transparent";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = "ffffffff";
            }

            // rotation is written verbatim, so a numeric string such as "45" is stored as "45".
            if (rotation != "")
            {
                oClone.SelectSingleNode("Label/Rotation").InnerText = rotation; 
            }
            if (align != "")
            {
                // The alignment is wrapped in single quotes. For example, "Center" becomes
                // "'Center'". Label text in this overload is not quoted.
                oClone.SelectSingleNode("Label/HorizontalAlignment").InnerText = "'" + align + "'";
            }

            oClone.SelectSingleNode("Label/Bold").InnerText = textB;
            oClone.SelectSingleNode("Label/Italic").InnerText = textI;
            oClone.SelectSingleNode("Label/Underlined").InnerText = textU;

            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new point text rule to layer definition string, optionally replacing the first rule
    /// </summary>
    /// <param name="oPage">page object</param>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">text size</param>
    /// <param name="color">text color</param>
    /// <param name="sFont">font name</param>
    /// <param name="sFill">back ground color</param>
    /// <param name="textB">whether is bold</param>
    /// <param name="textI">whether is italic</param>
    /// <param name="textU">whether it unedr lined</param>
    /// <param name="stext">the text to be displayed</param>
    /// <param name="bDelete">whether to delete the first rule</param>
    /// <returns></returns>
    public bool AddTextLayerRule(Page oPage, string sFilter, string width, string color, string sFont, string sFill, string textB, string textI, string textU, string stext, bool bDelete)
    {
        // With bDelete, the first PointRule is replaced by its edited copy, which then sits at the
        // end of the first PointTypeStyle. Without bDelete, the copy is simply added.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                // The node to remove is captured before cloning, and the clone is taken from that
                // same node, so the new rule still copies the rule that is about to be removed.
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("Label/SizeY").InnerText = width;
            // This overload wraps the text in single quotes. For example, "North" becomes
            // "'North'".
            oClone.SelectSingleNode("Label/Text").InnerText = "'" + stext + "'";
            oClone.SelectSingleNode("Label/FontName").InnerText = sFont;
            oClone.SelectSingleNode("Label/ForegroundColor").InnerText = color.ToUpper();
            if (sFill != "")
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Opaque";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = sFill;
            }
            else
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Transparent";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = "ffffffff";
            }
            oClone.SelectSingleNode("Label/Bold").InnerText = textB;
            oClone.SelectSingleNode("Label/Italic").InnerText = textI;
            oClone.SelectSingleNode("Label/Underlined").InnerText = textU;
            if (bDelete == true)
            {
                // Removal happens only after the clone is fully populated. RemoveChild needs the
                // first PointRule to be a direct child of the first PointTypeStyle; otherwise it
                // throws and the method returns false.
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add polygon type rule to layer definition string
    /// </summary>
    /// <param name="oPage"></param>
    /// <param name="sFilter"></param>
    /// <param name="width"></param>
    /// <param name="linestyle"></param>
    /// <param name="LineColor"></param>
    /// <param name="FillType"></param>
    /// <param name="FillColor"></param>
    /// <returns></returns>
    public bool AddPolygonLayerRule(Page oPage, string sFilter, string width, string linestyle, string LineColor, string FillType, string FillColor)
    {
        // Appends an area rule copied from the first AreaRule, with a new stroke, fill pattern and
        // fill color.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            // The template must contain an AreaRule with AreaSymbolization2D holding both Stroke
            // and Fill, or one of the lookups below returns null and the method returns false.
            XmlNode oClone = LayerDefXml.GetElementsByTagName("AreaRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Thickness").InnerText = width;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Color").InnerText = LineColor.ToUpper();
            // FillType and linestyle are pattern names stored as passed. Only the two color
            // arguments are upper-cased.
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/FillPattern").InnerText = FillType;
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/ForegroundColor").InnerText = FillColor.ToUpper();

            LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// add polygon type rule to layer definition string
    /// </summary>
    /// <param name="sFilter"></param>
    /// <param name="width"></param>
    /// <param name="linestyle"></param>
    /// <param name="LineColor"></param>
    /// <param name="FillType"></param>
    /// <param name="FillColor"></param>
    /// <returns></returns>
    public bool AddPolygonLayerRule(string sFilter, string width, string linestyle, string LineColor, string FillType, string FillColor)
    {
        // Performs the same steps as the Page overload just above, on the same shared state.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("AreaRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter; 
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Thickness").InnerText = width;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Color").InnerText = LineColor.ToUpper();
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/FillPattern").InnerText = FillType;
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/ForegroundColor").InnerText = FillColor.ToUpper();

            LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add polygon type rule to layer definition string, optionally replacing the first rule
    /// </summary>
    /// <param name="oPage"></param>
    /// <param name="sFilter"></param>
    /// <param name="width"></param>
    /// <param name="linestyle"></param>
    /// <param name="LineColor"></param>
    /// <param name="FillType"></param>
    /// <param name="FillColor"></param>
    /// <param name="bDelete"></param>
    /// <returns></returns>
    public bool AddPolygonLayerRule(Page oPage, string sFilter, string width, string linestyle, string LineColor, string FillType, string FillColor, bool bDelete)
    {
        // The area-rule counterpart of the bDelete text rule. The first AreaRule serves as the
        // pattern and is replaced by its edited copy when bDelete is true.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                // Captured before cloning, so the new rule copies the rule that is being removed.
                oRemoved = LayerDefXml.GetElementsByTagName("AreaRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("AreaRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Thickness").InnerText = width;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Color").InnerText = LineColor.ToUpper();
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/FillPattern").InnerText = FillType;
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/ForegroundColor").InnerText = FillColor.ToUpper();

            if (bDelete == true)
            {
                // The first AreaRule must be a direct child of the first AreaTypeStyle for
                // RemoveChild to succeed.
                LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add line type rule to layer definition string
    /// </summary>
    /// <param name="oPage"></param>
    /// <param name="sFilter"></param>
    /// <param name="width"></param>
    /// <param name="linestyle"></param>
    /// <param name="color"></param>
    /// <returns></returns>
    public bool AddLineLayerRule(Page oPage, string sFilter, string width, string linestyle, string color)
    {
        // Appends a line rule copied from the first LineRule, with a new filter, line style,
        // thickness and color.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            // The template's first LineRule needs a LineSymbolization2D child with LineStyle,
            // Thickness and Color, or the method returns false.
            XmlNode oClone = LayerDefXml.GetElementsByTagName("LineRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("LineSymbolization2D/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("LineSymbolization2D/Thickness").InnerText = width;
            oClone.SelectSingleNode("LineSymbolization2D/Color").InnerText = color.ToUpper();

            LayerDefXml.GetElementsByTagName("LineTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add line type rule to layer definition string, optionally replacing the first rule
    /// </summary>
    /// <param name="oPage"></param>
    /// <param name="sFilter"></param>
    /// <param name="width"></param>
    /// <param name="linestyle"></param>
    /// <param name="color"></param>
    /// <param name="bDelete"></param>
    /// <returns></returns>
    public bool AddLineLayerRule(Page oPage, string sFilter, string width, string linestyle, string color, bool bDelete)
    {
        // The line counterpart of the bDelete variants: the first LineRule is replaced by its
        // edited copy at the end of the first LineTypeStyle.
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                // Capturing the node before cloning keeps the reference valid for the RemoveChild
                // call below.
                oRemoved = LayerDefXml.GetElementsByTagName("LineRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("LineRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("LineSymbolization2D/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("LineSymbolization2D/Thickness").InnerText = width;
            oClone.SelectSingleNode("LineSymbolization2D/Color").InnerText = color.ToUpper();

            if (bDelete == true)
            {
                // Remove-then-append means the first LineTypeStyle never holds both the old rule
                // and its copy at the same time.
                LayerDefXml.GetElementsByTagName("LineTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("LineTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new mark point rule to layer definition string
    /// </summary>
    /// <param name="oPage">page object to retrieve the layer def template xml from app_data folder</param>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">size width</param>
    /// <param name="height">size height</param>
    /// <param name="color">color</param>
    /// <param name="bDelete">whether delete the last rule</param>
    /// <returns></returns>
    public bool CreateMarkLayerRule(Page oPage, string sFilter, string width, string height, string color, bool bDelete)
    {
        try
        {
            // Unlike the Add methods, the Create...Rule methods do not reload from
            // LayerDefXmlString. They edit the current LayerDefXml, so edits made by
            // AddExtendedData or AddPropertyMap stay, and a null LayerDefXml gives false.
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                // Despite the parameter text, the rule captured for removal is the first PointRule
                // in document order.
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeX").InnerText = width;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeY").InnerText = height;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/ForegroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/BackgroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Edge/Color").InnerText = color.ToUpper();

            if (bDelete == true)
            {
                // After removal, the edited copy takes the place of the removed rule as the last
                // child of the first PointTypeStyle.
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new mark point rule to layer definition string without page object argument
    /// </summary>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">size width</param>
    /// <param name="height">size height</param>
    /// <param name="color">color</param>
    /// <param name="bDelete">whether delete the last rule</param>
    /// <returns></returns>
    public bool CreateMarkLayerRule(string sFilter, string width, string height, string color, bool bDelete)
    {
        // Performs the same steps as the Page overload above without reloading from text.
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeX").InnerText = width;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeY").InnerText = height;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/ForegroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/BackgroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Edge/Color").InnerText = color.ToUpper();

            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new mark point rule to layer definition string
    /// </summary>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">size width</param>
    /// <param name="height">size height</param>
    /// <param name="color">color</param>
    /// <param name="thickness">thickness of the border</param>
    /// <param name="bDelete">whether delete the last rule</param>
    /// <returns></returns>
    public bool CreateMarkLayerRule2(string sFilter, string width, string height, string color, string thickness, bool bDelete)
    {
        // Sets only the edge of the mark, both its color and its thickness, and leaves the
        // template's fill colors untouched.
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeX").InnerText = width;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeY").InnerText = height;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Edge/Color").InnerText = color.ToUpper();
            // thickness is stored as passed; the color above is the only value that is
            // upper-cased.
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Edge/Thickness").InnerText = thickness;
            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }




    /// <summary>
    /// Builds a W2D symbol rule on the current document, optionally replacing the first PointRule.
    /// </summary>
    public bool CreateSymbolLayerRule(string sFilter, string width, string height, string color, string symbol, string Symbolres, bool bDelete)
    {
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            // The first PointRule must contain W2D/W2DSymbol with both LibraryItemName and
            // ResourceId, or the method returns false.
            oClone.SelectSingleNode("PointSymbolization2D/W2D/W2DSymbol/LibraryItemName").InnerText = symbol;
            oClone.SelectSingleNode("PointSymbolization2D/W2D/W2DSymbol/ResourceId").InnerText = Symbolres;
            oClone.SelectSingleNode("PointSymbolization2D/W2D/SizeX").InnerText = width;
            oClone.SelectSingleNode("PointSymbolization2D/W2D/SizeY").InnerText = height;
            oClone.SelectSingleNode("PointSymbolization2D/W2D/FillColor").InnerText = color.ToUpper();
            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }



    /// <summary>
    /// add new point text rule to layer definition string
    /// </summary>
    /// <param name="oPage">page object</param>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">text size</param>
    /// <param name="color">text color</param>
    /// <param name="sFont">font name</param>
    /// <param name="sFill">back ground color</param>
    /// <param name="textB">whether is bold</param>
    /// <param name="textI">whether is italic</param>
    /// <param name="textU">whether it unedr lined</param>
    /// <param name="bDelete">whether delet the last rule</param>
    /// <returns></returns>
    public bool CreateTextLayerRule(Page oPage, string sFilter, string width, string color, string sFont, string sFill, string textB, string textI, string textU, bool bDelete)
    {
        // Creates a text rule on the current document without setting Label/Text.
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("Label/SizeY").InnerText = width;
            oClone.SelectSingleNode("Label/FontName").InnerText = sFont;
            oClone.SelectSingleNode("Label/ForegroundColor").InnerText = color.ToUpper();
            // This overload has no else branch: an empty sFill leaves the copy's BackgroundStyle
            // and BackgroundColor as they were in the template rule.
            if (sFill != "")
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Opaque";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = sFill;
            }
            oClone.SelectSingleNode("Label/Bold").InnerText = textB;
            oClone.SelectSingleNode("Label/Italic").InnerText = textI;
            oClone.SelectSingleNode("Label/Underlined").InnerText = textU;
            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new point text rule to layer definition string
    /// </summary>
    /// <param name="oPage">page object</param>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">text size</param>
    /// <param name="color">text color</param>
    /// <param name="sFont">font name</param>
    /// <param name="sFill">back ground color</param>
    /// <param name="textB">whether is bold</param>
    /// <param name="textI">whether is italic</param>
    /// <param name="textU">whether it unedr lined</param>
    /// <param name="stext">the text ton be displayed</param>
    /// <param name="bDelete">whether to delete the last rule</param>
    /// <returns></returns>
    public bool CreateTextLayerRule(Page oPage, string sFilter, string width, string color, string sFont, string sFill, string textB, string textI, string textU, string stext, bool bDelete)
    {
        // Creates a text rule on the current document and sets Label/Text. As in the Page overload
        // above, an empty sFill keeps the template's background.
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("Label/SizeY").InnerText = width;
            // The text is wrapped in single quotes, as in the Add overload with bDelete. For
            // example, "A1" becomes "'A1'".
            oClone.SelectSingleNode("Label/Text").InnerText = "'" + stext + "'";
            oClone.SelectSingleNode("Label/FontName").InnerText = sFont;
            oClone.SelectSingleNode("Label/ForegroundColor").InnerText = color.ToUpper();
            if (sFill != "")
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Opaque";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = sFill;
            }
            oClone.SelectSingleNode("Label/Bold").InnerText = textB;
            oClone.SelectSingleNode("Label/Italic").InnerText = textI;
            oClone.SelectSingleNode("Label/Underlined").InnerText = textU;
            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// add new point text rule to layer definition string
    /// </summary>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">text size</param>
    /// <param name="color">text color</param>
    /// <param name="sFont">font name</param>
    /// <param name="sFill">back ground color</param>
    /// <param name="textB">whether is bold</param>
    /// <param name="textI">whether is italic</param>
    /// <param name="textU">whether it unedr lined</param>
    /// <param name="stext">the text ton be displayed</param>
    /// <param name="bDelete">whether to delete the last rule</param>
    /// <returns></returns>
    public bool CreateTextLayerRule(string sFilter, string width, string color, string sFont, string sFill, string textB, string textI, string textU, string stext, bool bDelete)
    {
        // Works on the current document and stores stext unquoted. Unlike the two Page overloads
        // of CreateTextLayerRule, it switches to a transparent background when sFill is empty.
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("Label/SizeY").InnerText = width;
            // Stored as passed, so a literal label has to arrive already quoted.
            oClone.SelectSingleNode("Label/Text").InnerText = stext;
            oClone.SelectSingleNode("Label/FontName").InnerText = sFont;
            oClone.SelectSingleNode("Label/ForegroundColor").InnerText = color.ToUpper();
            if (sFill != "")
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Opaque";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = sFill;
            }
            else
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Transparent";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = "ffffffff";
            }
            oClone.SelectSingleNode("Label/Bold").InnerText = textB;
            oClone.SelectSingleNode("Label/Italic").InnerText = textI;
            oClone.SelectSingleNode("Label/Underlined").InnerText = textU;
            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// add new point text rule to layer definition string
    /// </summary>
    /// <param name="sFilter">filter string</param>
    /// <param name="width">text size</param>
    /// <param name="color">text color</param>
    /// <param name="sFont">font name</param>
    /// <param name="sFill">back ground color</param>
    /// <param name="textB">whether is bold</param>
    /// <param name="textI">whether is italic</param>
    /// <param name="textU">whether it unedr lined</param>
    /// <param name="stext">the text to be displayed</param>
    /// <param name="rotation">the rotation in Counterclockwise direction</param>
    /// <param name="align">Left, Center, Right</param>
    /// <param name="bDelete">whether to delete the last rule</param>
    /// <returns></returns>
    public bool CreateTextLayerRule(string sFilter, string width, string color, string sFont, string sFill, string textB, string textI, string textU, string stext, string rotation, string align, bool bDelete)
    {
        // Adds rotation and quoted alignment to the unquoted text rule above, on the current
        // document.
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("Label/SizeY").InnerText = width;
            oClone.SelectSingleNode("Label/Text").InnerText = stext;
            oClone.SelectSingleNode("Label/FontName").InnerText = sFont;
            oClone.SelectSingleNode("Label/ForegroundColor").InnerText = color.ToUpper();
            if (sFill != "")
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Opaque";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = sFill;
            }
            else
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Transparent";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = "ffffffff";
            }

            if (rotation != "")
            {
                oClone.SelectSingleNode("Label/Rotation").InnerText = rotation;
            }

            if (align != "")
            {
                // The same quoting as AddTextLayerRule: "Right" is stored as "'Right'". An empty
                // align keeps the template value.
                oClone.SelectSingleNode("Label/HorizontalAlignment").InnerText = "'" + align + "'";
            }

            oClone.SelectSingleNode("Label/Bold").InnerText = textB;
            oClone.SelectSingleNode("Label/Italic").InnerText = textI;
            oClone.SelectSingleNode("Label/Underlined").InnerText = textU;
            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// create the polygon rule node in xml
    /// </summary>
    /// <param name="sFilter"></param>
    /// <param name="width"></param>
    /// <param name="linestyle"></param>
    /// <param name="LineColor"></param>
    /// <param name="FillType"></param>
    /// <param name="FillColor"></param>
    /// <param name="bDelete"></param>
    /// <returns></returns>
    public bool CreatePolygonLayerRule(string sFilter, string width, string linestyle, string LineColor, string FillType, string FillColor, bool bDelete)
    {
        try
        {
            // Works on the current document, not on LayerDefXmlString, and otherwise follows the
            // same steps as the area-rule variant with bDelete.
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("AreaRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("AreaRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Thickness").InnerText = width;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Color").InnerText = LineColor.ToUpper();
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/FillPattern").InnerText = FillType;
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/ForegroundColor").InnerText = FillColor.ToUpper();

            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// create the polygon rule node in xml
    /// </summary>
    /// <param name="oPage"></param>
    /// <param name="sFilter"></param>
    /// <param name="width"></param>
    /// <param name="linestyle"></param>
    /// <param name="LineColor"></param>
    /// <param name="FillType"></param>
    /// <param name="FillColor"></param>
    /// <param name="bDelete"></param>
    /// <returns></returns>
    public bool CreatePolygonLayerRule(Page oPage, string sFilter, string width, string linestyle, string LineColor, string FillType, string FillColor, bool bDelete)
    {
        // The Page overload performs the same steps as the overload just above.
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("AreaRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("AreaRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Thickness").InnerText = width;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Color").InnerText = LineColor.ToUpper();
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/FillPattern").InnerText = FillType;
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/ForegroundColor").InnerText = FillColor.ToUpper();

            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// create the line rule node in xml
    /// </summary>
    /// <param name="oPage"></param>
    /// <param name="sFilter"></param>
    /// <param name="width"></param>
    /// <param name="linestyle"></param>
    /// <param name="color"></param>
    /// <param name="bDelete"></param>
    /// <returns></returns>
    public bool CreateLineLayerRule(Page oPage, string sFilter, string width, string linestyle, string color, bool bDelete)
    {
        // The line rule variant with bDelete, working on the current document.
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                // The first LineRule is captured before the clone, so its copy replaces it at the
                // end of the first LineTypeStyle.
                oRemoved = LayerDefXml.GetElementsByTagName("LineRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("LineRule")[0].Clone();
            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("LineSymbolization2D/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("LineSymbolization2D/Thickness").InnerText = width;
            oClone.SelectSingleNode("LineSymbolization2D/Color").InnerText = color.ToUpper();

            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("LineTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("LineTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// create analysis polygon layer rule
    /// </summary>
    /// <param name="sFilter"></param>
    /// <param name="LegendLabel"></param>
    /// <param name="LabelText"></param>
    /// <param name="FillColor"></param>
    /// <param name="BackgroundStyle"></param>
    /// <param name="BackgroundColor"></param>
    /// <param name="FontName"></param>
    /// <param name="SizeY"></param>
    /// <param name="bDelete"></param>
    /// <returns></returns>
    public bool CreateCognosPolygonLayerRule(string Filter, string LegendLabel, string LabelText, string FillColor, string BackgroundStyle
        , string BackgroundColor, string FontName, string SizeY, bool bDelete)
    {
        // Builds an AreaRule element by element instead of cloning, so this method works with
        // templates that have no AreaRule. It either adds the rule to the first AreaTypeStyle or,
        // with bDelete, replaces the whole first AreaTypeStyle with a new one holding only this
        // rule.
        try
        {
            // With bDelete, the node removed is the first AreaTypeStyle, not a single AreaRule, so
            // every existing area rule in that style disappears.
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0];
            }

            //create <AreaTypeStyle></AreaTypeStyle>
            XmlElement oAreaTypeStyle = LayerDefXml.CreateElement("AreaTypeStyle");

            //create <AreaRule></AreaRule>
            XmlNode oAreaRule = LayerDefXml.CreateElement("AreaRule");

            //AreaRule appends LegendLabel
            XmlElement oLegendLabel = LayerDefXml.CreateElement("LegendLabel");
            // The legend label goes through ReplaceHebrewForXml, so every character is stored as
            // an escape sequence. For example, "A" becomes "&#x041;".
            oLegendLabel.InnerText = ReplaceHebrewForXml(LegendLabel);
            oAreaRule.AppendChild(oLegendLabel);

            //AreaRule appends Filter
            XmlElement oFilter = LayerDefXml.CreateElement("Filter");
            oFilter.InnerText = Filter;
            oAreaRule.AppendChild(oFilter);

            //create <Label></Label>
            if (LabelText != "")
            {
                // LabelText only decides whether a Label block is built; its value is not written
                // anywhere, because the Text element below gets a fixed string.
                XmlElement oLabel = LayerDefXml.CreateElement("Label");

                //Label appends Unit
                XmlElement oUnit = LayerDefXml.CreateElement("Unit");
                oUnit.InnerText = "Points";
                oLabel.AppendChild(oUnit);

                //Label appends SizeContext
                XmlElement oSizeContext = LayerDefXml.CreateElement("SizeContext");
                oSizeContext.InnerText = "DeviceUnits";
                oLabel.AppendChild(oSizeContext);

                //Label appends SizeX
                XmlElement oSizeX = LayerDefXml.CreateElement("SizeX");
                oSizeX.InnerText = "0.5";
                oLabel.AppendChild(oSizeX);

                //Label appends SizeY
                XmlElement oSizeY = LayerDefXml.CreateElement("SizeY");
                oSizeY.InnerText = SizeY;
                oLabel.AppendChild(oSizeY);

                //Label appends Text
                XmlElement oText = LayerDefXml.CreateElement("Text");
                // A fixed token, not LabelText, is the label text for every rule built here.
                oText.InnerText = "COGNOS_DATALABEL";
                oLabel.AppendChild(oText);

                //Label appends FontName
                XmlElement oFontName = LayerDefXml.CreateElement("FontName");
                oFontName.InnerText = FontName;
                oLabel.AppendChild(oFontName);

                //Label appends ForegroundColor
                XmlElement oForegroundColor = LayerDefXml.CreateElement("ForegroundColor");
                oForegroundColor.InnerText = "ff000000";
                oLabel.AppendChild(oForegroundColor);

                //Label appends BackgroundColor
                XmlElement oBackgroundColor = LayerDefXml.CreateElement("BackgroundColor");
                oBackgroundColor.InnerText = BackgroundColor;
                oLabel.AppendChild(oBackgroundColor);

                //Label appends BackgroundStyle
                XmlElement oBackgroundStyle = LayerDefXml.CreateElement("BackgroundStyle");
                oBackgroundStyle.InnerText = BackgroundStyle;
                oLabel.AppendChild(oBackgroundStyle);

                //Label appends VerticalAlignment
                XmlElement oVerticalAlignment = LayerDefXml.CreateElement("VerticalAlignment");
                oVerticalAlignment.InnerText = "'Halfline'";
                oLabel.AppendChild(oVerticalAlignment);

                //create <AdvancedPlacement></AdvancedPlacement>
                XmlElement oAdvancedPlacement = LayerDefXml.CreateElement("AdvancedPlacement");

                //AdvancedPlacement appends ScaleLimit
                XmlElement oScaleLimit = LayerDefXml.CreateElement("ScaleLimit");
                oScaleLimit.InnerText = "0.5";
                oAdvancedPlacement.AppendChild(oScaleLimit);

                oLabel.AppendChild(oAdvancedPlacement);

                oAreaRule.AppendChild(oLabel);
            }

            //create <AreaSymbolization2D></AreaSymbolization2D>
            XmlElement oAreaSymbolization2D = LayerDefXml.CreateElement("AreaSymbolization2D");

            //create <Fill></Fill>
            XmlElement oFill = LayerDefXml.CreateElement("Fill");

            //Fill appends FillPattern
            XmlElement oFillPattern = LayerDefXml.CreateElement("FillPattern");
            // The fill is solid with the caller's FillColor, stored without upper-casing; the fill
            // background, stroke thickness and stroke color are fixed values.
            oFillPattern.InnerText = "Solid";
            oFill.AppendChild(oFillPattern);

            //Fill appends ForegroundColor
            XmlElement oForegroundColor2 = LayerDefXml.CreateElement("ForegroundColor");
            oForegroundColor2.InnerText = FillColor;
            oFill.AppendChild(oForegroundColor2);

            //Fill appends BackgroundColor
            XmlElement oBackgroundColor2 = LayerDefXml.CreateElement("BackgroundColor");
            oBackgroundColor2.InnerText = "FF000000";
            oFill.AppendChild(oBackgroundColor2);

            oAreaSymbolization2D.AppendChild(oFill);

            //create <Stroke></Stroke>
            XmlElement oStroke = LayerDefXml.CreateElement("Stroke");

            //Stroke appends LineStyle
            XmlElement oLineStyle = LayerDefXml.CreateElement("LineStyle");
            oLineStyle.InnerText = "Solid";
            oStroke.AppendChild(oLineStyle);

            //Stroke appends Thickness
            XmlElement oThickness = LayerDefXml.CreateElement("Thickness");
            oThickness.InnerText = "0";
            oStroke.AppendChild(oThickness);

            //Stroke appends Color
            XmlElement oColor = LayerDefXml.CreateElement("Color");
            oColor.InnerText = "FF000000";
            oStroke.AppendChild(oColor);

            //Stroke appends Unit
            XmlElement oUnit2 = LayerDefXml.CreateElement("Unit");
            oUnit2.InnerText = "Centimeters";
            oStroke.AppendChild(oUnit2);

            //Stroke appends SizeContext
            XmlElement oSizeContext2 = LayerDefXml.CreateElement("SizeContext");
            oSizeContext2.InnerText = "DeviceUnits";
            oStroke.AppendChild(oSizeContext2);

            oAreaSymbolization2D.AppendChild(oStroke);

            oAreaRule.AppendChild(oAreaSymbolization2D);

            // The new style replaces the old one only when bDelete is true and an AreaTypeStyle
            // was found. If none was found, control falls to the else branch, whose [0] is null,
            // so the method returns false.
            if (bDelete == true && oRemoved != null)
            {
                oAreaTypeStyle.AppendChild(oAreaRule);
                // The removed style must be a direct child of the first VectorScaleRange. The new
                // AreaTypeStyle is then appended after that range's other children, not in the
                // position the old style occupied.
                LayerDefXml.GetElementsByTagName("VectorScaleRange")[0].RemoveChild(oRemoved);
                LayerDefXml.GetElementsByTagName("VectorScaleRange")[0].AppendChild(oAreaTypeStyle);
            }
            else
            {
                // Without bDelete, the rule joins the first AreaTypeStyle's existing rules at the
                // end.
                LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].AppendChild(oAreaRule);
            }

            LayerDefXmlString = LayerDefXml.OuterXml;
            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Loads a sign symbol template and sets only ResourceId and FeatureName. It leaves any tooltip
    /// alone and stores the document in both output fields.
    /// </summary>
    public bool CreateSignSymbolLayerDef(string xmlName, string datasource, string featurename)
    {
        try
        {
            LayerDefXml = new XmlDataDocument();
            LayerDefXml.Load(System.Configuration.ConfigurationManager.AppSettings["PHYSICALPATH"] + "\\App_Data\\" + xmlName + ".xml");
            LayerDefXml.GetElementsByTagName("ResourceId")[0].InnerText = datasource;
            LayerDefXml.GetElementsByTagName("FeatureName")[0].InnerText = featurename;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            LayerDefXmlString = LayerDefXml.OuterXml;
            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// Adds one rule per sign, keyed by its position i. It is meant to be called once per symbol
    /// with increasing i, and bDelete on the first call replaces the template rule.
    /// </summary>
    public bool CreateSignSymbolLayerRule(string symName, string sRot, string symDesc, bool bDelete, int i)
    {
        try
        {
            XmlNode oRemoved = null;
            if (bDelete == true)
            {
                oRemoved = LayerDefXml.GetElementsByTagName("PointRule")[0];
            }
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            // The description is encoded before it is stored, like other legend labels here, so
            // every character becomes an "&#x...;" sequence.
            oClone.SelectSingleNode("LegendLabel").InnerText = ReplaceHebrewForXml(symDesc);
            oClone.SelectSingleNode("PointSymbolization2D/W2D/W2DSymbol/LibraryItemName").InnerText = symName;
            // The filter is "KEY=" plus the 1-based position. For example, i=0 gives "KEY=1" and
            // i=4 gives "KEY=5". The Remove...LayerRule methods match rules by the text after '=',
            // so ind must use the same 1-based numbering.
            oClone.SelectSingleNode("Filter").InnerText = "KEY=" + (i + 1).ToString();
            oClone.SelectSingleNode("PointSymbolization2D/W2D/Rotation").InnerText = sRot;

            if (bDelete == true)
            {
                LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(oRemoved);
            }
            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Get the layer feature source provider
    /// </summary>
    /// <param name="sFeatureXml">feature source content</param>
    /// <returns></returns>
    public string GetLayerFeatureProvider(string sFeatureXml, out string DataSourceName)
    {
        // The out parameter is set before the try block so that it has a value on every return
        // path. A failure after the parameter scan returns "" but keeps whatever DataSourceName
        // was found.
        DataSourceName = "";
        try
        {
            //get the feature provider
            XmlDocument featureXmlDoc = new XmlDocument();
            featureXmlDoc.PreserveWhitespace = true;
            featureXmlDoc.XmlResolver = null;
            featureXmlDoc.LoadXml(sFeatureXml);
            // Reads the provider name from a feature source document whose root element is
            // FeatureSource; a missing Provider throws and gives "".
            string sFeatureProvider = featureXmlDoc.SelectSingleNode("FeatureSource/Provider").InnerText;

            //get mapfile database
            foreach (XmlElement oParameter in featureXmlDoc.SelectNodes("FeatureSource/Parameter"))
            {
                // Parameters are scanned in document order. A ConnectionString match does not stop
                // the loop, so a later DataStore or another ConnectionString with a database entry
                // overwrites DataSourceName.
                if (oParameter.SelectSingleNode("Name").InnerText == "ConnectionString")
                {

                    string[] paraValues = oParameter.SelectSingleNode("Value").InnerText.Split(';');
                    for (int i = 0; i < paraValues.Length; i++)
                    {
                        // IndexOf matches "Database" anywhere in a segment, case-sensitively, and
                        // stops at the first segment that contains it.
                        if (paraValues[i].IndexOf("Database") != -1)
                        {
                            // Taking index 1 of the '=' split returns the text between the first
                            // and second '='. For example, "Server=s;Database=gis;Uid=u" yields
                            // "gis".
                            DataSourceName = paraValues[i].Split(new char[] { '=' })[1];
                            break;
                        }
                    }
                }
                else if (oParameter.SelectSingleNode("Name").InnerText == "DataStore")
                {
                    // A DataStore value is taken whole and ends the scan, so a ConnectionString
                    // appearing later is not examined.
                    DataSourceName = oParameter.SelectSingleNode("Value").InnerText;
                    break;
                }
            }
            // Returns the second dot-separated part of the provider. For example, "X.Y.3.0" yields
            // "Y". A provider without a dot throws here, and the method returns "".
            return sFeatureProvider.Split('.')[1];
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Update the filter for the selected features
    /// </summary>
    /// <param name="sContent"></param>
    /// <returns></returns>
    public bool SelectedFeatures(string sContent)
    {
        // Loads layer definition text as the working document without any changes. It sets
        // LayerDefXmlString to the caller's exact string, not to OuterXml, and leaves
        // layerDefContent as it was.
        try
        {
            LayerDefXml = new XmlDataDocument();
            LayerDefXml.PreserveWhitespace = true;
            LayerDefXml.XmlResolver = null;
            LayerDefXml.LoadXml(sContent);
            // Because the raw text is stored, the next Add/Remove rule call re-parses exactly this
            // string.
            LayerDefXmlString = sContent;
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Remove point rule from rule xml, which has filter string as the expected indicator
    /// </summary>
    /// <param name="ind"></param>
    /// <returns></returns>
    public bool RemovePointLayerRule(int ind, out bool isEmptyFilter)
    {
        // isEmptyFilter tells the caller whether the last remaining rule was blanked instead of
        // removed.
        isEmptyFilter = false;
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode removedNode = null;
            XmlNodeList oRuleList = LayerDefXml.GetElementsByTagName("PointRule");
            // A sole PointRule is kept so that the style still has a pattern for later Add calls.
            // Its filter is cleared whatever ind is, and AddRedline...LayerRule methods reuse a
            // rule with an empty filter in place.
            if (oRuleList.Count == 1)
            {
                XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0];
                oClone.SelectSingleNode("Filter").InnerText = "";
                isEmptyFilter = true;
            }
            else
            {
                for (int i = 0; i < oRuleList.Count; i++)
                {
                    // Each rule's Filter must contain '='. One without it, such as an empty
                    // filter, makes index 1 throw, so the call returns false and nothing is
                    // removed. The comparison is exact text, so "KEY=3" matches ind 3 but "KEY =
                    // 3" does not.
                    if (oRuleList[i].SelectSingleNode("Filter").InnerText.Split("=".ToCharArray())[1].ToString() == ind.ToString())
                    {
                        // The loop does not stop at a match, so with duplicate keys the last
                        // matching rule in document order is the one removed.
                        removedNode = oRuleList[i];
                    }
                }

                if (removedNode != null)
                {
                    // When no filter matches ind, nothing is removed, yet the method still
                    // republishes and returns true.
                    LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(removedNode);
                }	                    
            }		   
            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch 
        {
            return false;
        }
    }
	
	/// <summary>
	/// Turns every character, Hebrew or not, into the literal text "&amp;#x" plus its UTF-16 code
	/// unit in lower-case hex, padded to at least three digits, plus ";". For example, "Ab" becomes
	/// "&amp;#x041;&amp;#x062;". An empty string gives "", and a null string throws.
	/// </summary>
	public string ReplaceHebrewForXml(string sSrc)
    {
        string sDst = "";
        char c;
        for (int i = 0; i < sSrc.Length; i++)
        {
            c = sSrc[i];
            // Since callers assign the result through InnerText, the '&' in each sequence is
            // itself stored as text and written as "&amp;" in OuterXml.
            sDst = sDst + string.Format("&#x{0:x3};", (int)c);
        }

        return sDst;
    }

    /// <summary>
    /// The line counterpart of RemovePointLayerRule, matching LineRule filters of the form
    /// "key=ind" and blanking the filter when only one LineRule is left.
    /// </summary>
    public bool RemoveLineLayerRule(int ind, out bool isEmptyFilter)
    {
        isEmptyFilter = false;
        try
        {
            //retrieve the layerdef older content from string
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode removedNode = null;
            XmlNodeList oRuleList = LayerDefXml.GetElementsByTagName("LineRule");
            // The single-rule check counts LineRule elements across the whole document, not only
            // those under the first LineTypeStyle.
            if (oRuleList.Count == 1)
            {
                XmlNode oClone = LayerDefXml.GetElementsByTagName("LineRule")[0];
                oClone.SelectSingleNode("Filter").InnerText = "";
                isEmptyFilter = true;
            }
            else
            {
                for (int i = 0; i < oRuleList.Count; i++)
                {
                    if (oRuleList[i].SelectSingleNode("Filter").InnerText.Split("=".ToCharArray())[1].ToString() == ind.ToString())
                    {
                        removedNode = oRuleList[i];
                    }
                }

                if (removedNode != null)
                {
                    // RemoveChild needs the matched rule to be a direct child of the first
                    // LineTypeStyle; a rule in another style makes it throw, and the method
                    // returns false.
                    LayerDefXml.GetElementsByTagName("LineTypeStyle")[0].RemoveChild(removedNode);
                }
            }
            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Remove polygon rule from rule xml, which has filter string as the expected indicator
    /// </summary>
    /// <param name="ind"></param>
    /// <returns></returns>
    public bool RemovePolygonLayerRule(int ind, out bool isEmptyFilter)
    {
        // Same matching and single-rule handling as the point version, applied to AreaRule
        // elements under the first AreaTypeStyle.
        isEmptyFilter = false;
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode removedNode = null;
            XmlNodeList oRuleList = LayerDefXml.GetElementsByTagName("AreaRule");
            // One remaining AreaRule keeps its symbolization, and only its filter is blanked, so
            // later area-rule Add calls still have a pattern to copy.
            if (oRuleList.Count == 1)
            {
                XmlNode oClone = LayerDefXml.GetElementsByTagName("AreaRule")[0];
                oClone.SelectSingleNode("Filter").InnerText = "";
                isEmptyFilter = true;
            }
            else
            {
                for (int i = 0; i < oRuleList.Count; i++)
                {
                    if (oRuleList[i].SelectSingleNode("Filter").InnerText.Split("=".ToCharArray())[1].ToString() == ind.ToString())
                    {
                        removedNode = oRuleList[i];
                    }
                }

                if (removedNode != null)
                {
                    LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].RemoveChild(removedNode);
                }
            }
            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Remove point text layer rule from rule xml, which has filter string as the expected indicator
    /// </summary>
    /// <param name="ind"></param>
    /// <returns></returns>
    public bool RemoveTextLayerRule(int ind, out bool isEmptyFilter)
    {
        // Works exactly like RemovePointLayerRule, since text rules are also PointRule elements
        // under PointTypeStyle. Either method may therefore remove a mark rule or a text rule.
        isEmptyFilter = false;
        try
        {
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode removedNode = null;
            XmlNodeList oRuleList = LayerDefXml.GetElementsByTagName("PointRule");
            if (oRuleList.Count == 1)
            {
                XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0];
                oClone.SelectSingleNode("Filter").InnerText = "";
                isEmptyFilter = true;
            }
            else
            {
                for (int i = 0; i < oRuleList.Count; i++)
                {
                    if (oRuleList[i].SelectSingleNode("Filter").InnerText.Split("=".ToCharArray())[1].ToString() == ind.ToString())
                    {
                        removedNode = oRuleList[i];
                    }
                }

                if (removedNode != null)
                {
                    LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].RemoveChild(removedNode);
                }
            }
            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// grep the filter string from layer xml
    /// </summary>
    /// <param name="sLayDef"></param>
    /// <returns></returns>
    public string GetLayerFilter(string sLayDef)
    {
        // Parses sLayDef into the shared LayerDefXml, replacing any working document, but leaves
        // LayerDefXmlString and layerDefContent untouched.
        try
        {
            LayerDefXml = new XmlDataDocument();
            LayerDefXml.PreserveWhitespace = true;
            LayerDefXml.XmlResolver = null;
            LayerDefXml.LoadXml(sLayDef);

            XmlNodeList oRuleList = LayerDefXml.GetElementsByTagName("Filter");
            if (oRuleList != null)
            {
                // Only the first Filter in document order is read, with every double quote
                // removed. For example, "\"KEY\"=3" becomes "KEY=3". A document with no Filter
                // makes Item(0) null, and the method returns "".
                return oRuleList.Item(0).InnerText.Replace("\"", "");
            }
            else
                return "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Returns a two-element array holding the smallest MinScale and the largest MaxScale across
    /// all VectorScaleRange elements, each formatted with double.ToString in the current culture.
    /// </summary>
    public string[] GetMinMaxScale(string sLayerXml)
    {
        string[] scales = new string[2];
        // minScale starts at this ceiling so that any real MinScale replaces it, and maxScale
        // starts at 0 so that any positive MaxScale replaces it.
        double minScale = 1000000000;
        double maxScale = 0;
        try
        {

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(sLayerXml);
            XmlNodeList oList = document.GetElementsByTagName("VectorScaleRange");
            for (int i = 0; i < oList.Count; i++)
            {
                // Child lookups are relative to each range, so a range missing MaxScale or
                // MinScale is simply skipped for that bound. Trace: ranges (Min 0, Max 5000) and
                // (Min 5000, Max 20000) give the result "0" and "20000".
                if (oList[i].SelectSingleNode("MaxScale") != null && double.Parse(oList[i].SelectSingleNode("MaxScale").InnerText) > maxScale)
                {
                    maxScale = double.Parse(oList[i].SelectSingleNode("MaxScale").InnerText);
                }
                if (oList[i].SelectSingleNode("MinScale") != null && double.Parse(oList[i].SelectSingleNode("MinScale").InnerText) < minScale)
                {
                    minScale = double.Parse(oList[i].SelectSingleNode("MinScale").InnerText);
                }
            }
            // If no range had a MinScale, the untouched ceiling is reported as 0. If none had a
            // MaxScale, the result stays "0".
            if (minScale == 1000000000)
            {
                minScale = 0;
            }
            scales[0] = minScale.ToString();
            scales[1] = maxScale.ToString();
        }
        catch
        {
            // Any parse failure, such as a non-numeric scale, replaces both values with the widest
            // default range instead of a partial result.
            scales[0] = "0";
            scales[1] = "1000000000";
        }
        return scales;
    }

    /// <summary>
    /// add ext data to xml
    /// </summary>
    /// <param name="FClassProperty"></param>
    /// <param name="AttClassProperty"></param>
    /// <param name="AttributeClass"></param>
    /// <param name="ResourceId"></param>
    /// <param name="FName"></param>
    /// <param name="RelateType"></param>
    /// <param name="ForceOneToOne"></param>
    /// <param name="ExtName"></param>
    /// <param name="FeatureClass"></param>
    /// <returns></returns>
    public bool AddExtendedData(string FClassProperty, string AttClassProperty, string AttributeClass, string ResourceId, string FName, string RelateType, string ForceOneToOne, string ExtName, string FeatureClass)
    {
        // Adds an Extension element with one AttributeRelate to the current document. It does not
        // refresh LayerDefXmlString or layerDefContent, so callers must read LayerDefXml.OuterXml
        // or call a method that republishes without reloading from text.
        try
        {
            // The extension is added to the first FeatureSource element, so this method expects a
            // feature source document loaded into LayerDefXml, not a layer definition.
            XmlNode oFeaSNode = LayerDefXml.GetElementsByTagName("FeatureSource")[0];
            XmlElement extNode = LayerDefXml.CreateElement("Extension");

            XmlElement AtrNode = LayerDefXml.CreateElement("AttributeRelate");
            XmlElement relateNode = LayerDefXml.CreateElement("RelateProperty");
            XmlElement oNode = LayerDefXml.CreateElement("FeatureClassProperty");
            oNode.InnerText = FClassProperty;
            relateNode.AppendChild(oNode);

            oNode = LayerDefXml.CreateElement("AttributeClassProperty");
            oNode.InnerText = AttClassProperty;
            relateNode.AppendChild(oNode);
            AtrNode.AppendChild(relateNode);

            oNode = LayerDefXml.CreateElement("AttributeClass");
            oNode.InnerText = AttributeClass;
            AtrNode.AppendChild(oNode);

            oNode = LayerDefXml.CreateElement("ResourceId");
            oNode.InnerText = ResourceId;
            AtrNode.AppendChild(oNode);

            oNode = LayerDefXml.CreateElement("Name");
            oNode.InnerText = FName;
            AtrNode.AppendChild(oNode);

            // AttributeNameDelimiter is added with no text, so it serializes as an empty element.
            oNode = LayerDefXml.CreateElement("AttributeNameDelimiter");
            AtrNode.AppendChild(oNode);

            oNode = LayerDefXml.CreateElement("RelateType");
            oNode.InnerText = RelateType;
            AtrNode.AppendChild(oNode);
            oNode = LayerDefXml.CreateElement("ForceOneToOne");
            oNode.InnerText = ForceOneToOne;
            AtrNode.AppendChild(oNode);

            extNode.AppendChild(AtrNode);
            oNode = LayerDefXml.CreateElement("Name");
            oNode.InnerText = ExtName;
            extNode.AppendChild(oNode);

            oNode = LayerDefXml.CreateElement("FeatureClass");
            oNode.InnerText = FeatureClass;
            extNode.AppendChild(oNode);
            // The built Extension is appended after all of the FeatureSource's existing children.
            // Calling the method again adds another Extension instead of replacing the first.
            oFeaSNode.AppendChild(extNode);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Adds a PropertyMapping whose Name and Value are both sname to the first
    /// VectorLayerDefinition. There is no try block here, so failures propagate to the caller, and
    /// no output field is refreshed.
    /// </summary>
    public void AddPropertyMap(string sname)
    {
        XmlElement MapNode = LayerDefXml.CreateElement("PropertyMapping");

        XmlElement oNode = LayerDefXml.CreateElement("Name");
        oNode.InnerText = sname;
        MapNode.AppendChild(oNode);

        oNode = LayerDefXml.CreateElement("Value");
        oNode.InnerText = sname;
        MapNode.AppendChild(oNode);

        XmlNode fclass = LayerDefXml.GetElementsByTagName("VectorLayerDefinition")[0];

        // Each new mapping goes directly after the first FeatureNameType, so repeated calls come
        // out in reverse order: adding "A" then "B" gives FeatureNameType, B, A. When there is no
        // FeatureNameType, InsertAfter gets a null reference node and inserts at the start of
        // VectorLayerDefinition.
        fclass.InsertAfter(MapNode, LayerDefXml.GetElementsByTagName("FeatureNameType")[0]);
    }

    /// <summary>
    /// The redline line rule adds or reuses a rule. A first LineRule with an empty filter, such as
    /// one left by RemoveLineLayerRule, is filled in place; otherwise the first rule is copied.
    /// </summary>
    public bool AddRedlineLineLayerRule(string sFilter, string width, string linestyle, string color)
    {
        try
        {
            //retrieve the layerdef older content from string
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            XmlNode oClone = LayerDefXml.GetElementsByTagName("LineRule")[0];
            // Reusing the blank rule keeps the count at one. For example, after every redline line
            // has been removed, adding "KEY=5" rewrites the sole rule instead of leaving an
            // empty-filter rule beside it.
            if (oClone.SelectSingleNode("Filter").InnerText != "")
            {
                oClone = LayerDefXml.GetElementsByTagName("LineRule")[0].Clone();
            }
        

            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("LineSymbolization2D/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("LineSymbolization2D/Thickness").InnerText = width;
            oClone.SelectSingleNode("LineSymbolization2D/Color").InnerText = color.ToUpper();

            // When oClone is the reused rule, AppendChild moves it from its current position to
            // the end of the first LineTypeStyle, so it is not duplicated.
            LayerDefXml.GetElementsByTagName("LineTypeStyle")[0].AppendChild(oClone);
            
            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Area version of the redline add: it fills a first AreaRule that has an empty filter in
    /// place, and otherwise appends a styled copy of it.
    /// </summary>
    public bool AddRedlinePolygonLayerRule(string sFilter, string width, string linestyle, string LineColor, string FillType, string FillColor)
    {
        try
        {
            //retrieve the layerdef older content from string
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            // The empty-filter check looks only at the first AreaRule, so a blank rule in a later
            // position is copied from rather than reused.
            XmlNode oClone = LayerDefXml.GetElementsByTagName("AreaRule")[0];
            if (oClone.SelectSingleNode("Filter").InnerText != "")
            {
                oClone = LayerDefXml.GetElementsByTagName("AreaRule")[0].Clone();
            }
        

            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/LineStyle").InnerText = linestyle;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Thickness").InnerText = width;
            oClone.SelectSingleNode("AreaSymbolization2D/Stroke/Color").InnerText = LineColor.ToUpper();
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/FillPattern").InnerText = FillType;
            oClone.SelectSingleNode("AreaSymbolization2D/Fill/ForegroundColor").InnerText = FillColor.ToUpper();

            LayerDefXml.GetElementsByTagName("AreaTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Text version of the redline add. Label/Text is left as it is, so the rule shows the
    /// template's text expression with the caller's font, size, colors and emphasis.
    /// </summary>
    public bool AddRedlineTextLayerRule(string sFilter, string width, string color, string sFont, string sFill, string textB, string textI, string textU)
    {
        try
        {

            //retrieve the layerdef older content from string
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            // When the first PointRule has an empty filter, such as after RemoveTextLayerRule
            // blanked it, that rule is edited in place and then moved to the end of the first
            // PointTypeStyle.
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0];
            if (oClone.SelectSingleNode("Filter").InnerText != "")
            {
                oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            }
        

            oClone.SelectSingleNode("Filter").InnerText = sFilter;
            oClone.SelectSingleNode("Label/SizeY").InnerText = width;
            oClone.SelectSingleNode("Label/FontName").InnerText = sFont;
            oClone.SelectSingleNode("Label/ForegroundColor").InnerText = color.ToUpper();
            if (sFill != "")
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Opaque";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = sFill;
            }
            else
            {
                oClone.SelectSingleNode("Label/BackgroundStyle").InnerText = "Transparent";
                oClone.SelectSingleNode("Label/BackgroundColor").InnerText = "ffffffff";
            }
            oClone.SelectSingleNode("Label/Bold").InnerText = textB;
            oClone.SelectSingleNode("Label/Italic").InnerText = textI;
            oClone.SelectSingleNode("Label/Underlined").InnerText = textU;

            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Mark version of the redline add, with the same reuse of a first PointRule that has an empty
    /// filter and the same single color for fill, background and edge.
    /// </summary>
    public bool AddRedlineMarkLayerRule(string sFilter, string width, string height, string color)
    {
        try
        {

            //retrieve the layerdef older content from string
            if (LayerDefXmlString != "")
            {
                LayerDefXml = new XmlDataDocument();
                LayerDefXml.LoadXml(LayerDefXmlString);
            }
            else if (LayerDefXml == null)
            {
                return false;
            }

            // A first rule with an empty filter becomes the new mark rule itself; otherwise a deep
            // copy is made, so the first rule keeps serving as the pattern.
            XmlNode oClone = LayerDefXml.GetElementsByTagName("PointRule")[0];
            if (oClone.SelectSingleNode("Filter").InnerText != "")
            {
                oClone = LayerDefXml.GetElementsByTagName("PointRule")[0].Clone();
            }
        

            oClone.SelectSingleNode("Filter").InnerText = sFilter; 
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeX").InnerText = width;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/SizeY").InnerText = height;
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/ForegroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Fill/BackgroundColor").InnerText = color.ToUpper();
            oClone.SelectSingleNode("PointSymbolization2D/Mark/Edge/Color").InnerText = color.ToUpper();

            LayerDefXml.GetElementsByTagName("PointTypeStyle")[0].AppendChild(oClone);

            LayerDefXmlString = LayerDefXml.OuterXml;

            layerDefContent = new MgByteSource(Encoding.UTF8.GetBytes(LayerDefXml.OuterXml), Encoding.UTF8.GetByteCount(LayerDefXml.OuterXml)).GetReader();


            return true;
        }
        catch
        {
            return false;
        }
    }
}
