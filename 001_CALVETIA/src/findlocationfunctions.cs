using System;
using System.Linq;
using System.Web;
using OSGeo.MapGuide;

using System.Xml;
using System.IO;
using System.Text;

using System.Net;

/// <summary>
/// Helpers for an address marker: an SDF feature source, a session layer over it and a geocoding
/// lookup.
/// </summary>
public class findlocationfunctions
{
    private string str;

    public void CreateLocationMarkerFeatureSource(MgFeatureService featureService, MgResourceIdentifier locationMarkerDataResId, MgMap map)
    {
        MgCoordinateSystemFactory csFactory = new MgCoordinateSystemFactory();

        //Determine a spatial context to use based on the current map definition. If
        //there's no map SRS, use a dummy XY srs.
        string mapSrs = map.GetMapSRS();
        string extents = "";
        mapSrs = (!string.IsNullOrEmpty(mapSrs)) ? mapSrs : "LOCAL_CS[\"*XY-MT*\",LOCAL_DATUM[\"*X-Y*\",10000],UNIT[\"Meter\", 1],AXIS[\"X\",EAST],AXIS[\"Y\",NORTH]] ";

        MgCoordinateSystem cs = csFactory.Create(mapSrs);

        //Define a feature class definition
        MgClassDefinition featClass = new MgClassDefinition();
        featClass.SetName("LocationMarker");
        MgPropertyDefinitionCollection props = featClass.GetProperties();

        //The identity property: an auto-generated read-only int32 "ID" property
        MgDataPropertyDefinition idProp = new MgDataPropertyDefinition("ID");
        idProp.SetDataType(MgPropertyType.Int32);
        idProp.SetReadOnly(true);
        idProp.SetNullable(false);
        idProp.SetAutoGeneration(true);
        props.Add(idProp);

        //The description property
        MgDataPropertyDefinition descriptionProp = new MgDataPropertyDefinition("Address");
        descriptionProp.SetDataType(MgPropertyType.String);
        descriptionProp.SetLength(512);
        props.Add(descriptionProp);

        //The geometry property
        MgGeometricPropertyDefinition geomProp = new MgGeometricPropertyDefinition("Location");
        geomProp.SetGeometryTypes(MgFeatureGeometricType.Point);
        geomProp.SetHasElevation(false);
        geomProp.SetHasMeasure(false);
        geomProp.SetReadOnly(false);
        // The geometry's spatial context and the SDF's spatial context below use the same code;
        // they must stay equal.
        geomProp.SetSpatialContextAssociation(cs.GetCsCode());
        props.Add(geomProp);

        //Identity properties
        MgPropertyDefinitionCollection idProps = featClass.GetIdentityProperties();
        idProps.Add(idProp);
        featClass.SetDefaultGeometryPropertyName("Location");

        MgFeatureSchema sch = new MgFeatureSchema();
        sch.SetName("LocationMarkerSchema");
        sch.GetClasses().Add(featClass);

        //Create the Sdf with a matching spatial context
        MgCreateSdfParams sdfParams = new MgCreateSdfParams(cs.GetCsCode(), mapSrs, sch);
        featureService.CreateFeatureSource(locationMarkerDataResId, sdfParams);

    }

    /// <summary>
    /// The first ResourceId element of the template receives the feature source id as appended
    /// text. The layer definition lives in the session repository, so it ends with the session.
    /// </summary>
    public MgLayer CreateLocationMarkerLayer(MgResourceService resourceService, MgResourceIdentifier locationMarkerDataResId, string sessionId)
    {
        //Create LayerDefinition based on this template
        XmlDocument doc = new XmlDocument();
        doc.PreserveWhitespace = true;
        string path = System.Web.HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"] + "Extensions/findlocation/templates/locationmarker.xml";
        doc.Load(path);

        XmlNode node = doc.GetElementsByTagName("ResourceId").Item(0);
        XmlNode resId = doc.CreateTextNode(locationMarkerDataResId.ToString());
        node.AppendChild(resId);

        MemoryStream s = new MemoryStream();
        doc.Save(s);

        //For some reason, binary source and feature service is very picky about whitespace.
        //It failed to recognize the XML declaration at the beginning of the document and 
        //failed on whitespace before the root element so the DOM we saved from must be 
        //fixed somehow. I found that the byte count was 1 off, and by removing the 
        //first byte, the XSD could be piped.
        byte[] b = s.ToArray();
        Encoding enc = System.Text.Encoding.UTF8;
        string fixme = new string(enc.GetChars(b));
        // The buffer is sized in characters, so re-encoding fits only while every remaining
        // character takes one UTF-8 byte; otherwise GetBytes throws ArgumentException.
        b = new byte[fixme.Length - 1];
        int count = enc.GetBytes(fixme, 1, fixme.Length - 1, b, 0);

        //Set a byte source and define a layer in the runtime map.
        MgByteSource source = new MgByteSource(b, b.Length);
        source.SetMimeType("text/xml");
        MgResourceIdentifier layerDefResId = new MgResourceIdentifier("Session:" + sessionId + "//LocationMarker.LayerDefinition");
        resourceService.SetResource(layerDefResId, source.GetReader(), null);

        MgLayer layer = new MgLayer(layerDefResId, resourceService);
        layer.SetName("LocationMarker");
        layer.SetLegendLabel("LocationMarker");
        layer.SetDisplayInLegend(false);
        layer.SetSelectable(false);

        return layer;
    }

    /// <summary>
    /// Returns null if the request fails or the reply lacks geo:long, geo:lat or dc:description.
    /// The description is split at its first comma: "1 Main St, Springfield" gives "1 Main St" and
    /// " Springfield", with the leading space kept.
    /// </summary>
    public GeocodeAddress requestGeocodeAddress(string address)
    {
        string url = "http://geocoder.us/service/rest/geocode?address=" + HttpContext.Current.Server.UrlEncode(address);

        WebRequest request = WebRequest.Create(url);
        request.Method = "GET";
        WebResponse response = null;
        try
        {
            response = request.GetResponse();
        }
        catch (Exception e)
        {
            return null;
        }
        Stream responseStream = response.GetResponseStream();

        //geocode address return
        GeocodeAddress ret = new GeocodeAddress();

        try
        {
            //parse response xml for coords
            XmlDocument doc = new XmlDocument();
            doc.Load(responseStream);
            ret.lon = doc.GetElementsByTagName("geo:long").Item(0).FirstChild.Value;
            ret.lat = doc.GetElementsByTagName("geo:lat").Item(0).FirstChild.Value;

            //get address
            address = doc.GetElementsByTagName("dc:description").Item(0).FirstChild.Value;
            int idx = address.IndexOf(',');
            if (idx != -1)
            {
                ret.address1 = address.Substring(0, idx);
                ret.address2 = address.Substring(idx + 1);
            }
            else
                ret.address1 = address;
        }
        catch (Exception ex)
        {
            return null;
        }
        finally
        {
            // Closing the response closes its stream and frees the connection.
            response.Close();
        }
        return ret;
    }

    public class GeocodeAddress //helper class for request geocode adress
    {
        public string address1, address2, lat, lon;

        /// <summary>
        /// Fields start empty, never null.
        /// </summary>
        public GeocodeAddress()
        {
            address1 = "";
            address2 = "";
            lat = "";
            lon = "";
        }
    }

}
