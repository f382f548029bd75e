/*
 * Checks map pages that add or read temporary layers on the session map Main. The constructor
 * builds Main with a visible Parcels layer and a hidden layer that uses the same definition. Map()
 * reopens Main from the session resources on each call, so every assertion sees the state the last
 * request saved. The tests cover the location finder's marker layer, the query polygon layer, the
 * print page's legend JSON, and LayerDefinitionFactory building a layer definition from a template
 * in App_Data.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using OSGeo.MapGuide;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class LocationAndPrintTests
    {
        private readonly ServerFixture _server;
        private readonly MapContent _content = new MapContent { IdentityName = "FeatId" };

        public LocationAndPrintTests(ServerFixture server)
        {
            _server = server;
            var fs = _content.FeatureSource("Parcels", "NAME");
            var parcels = _content.Layer("Parcels", fs, "Parcels", "Parcel areas");
            var map = _content.Map("Print" + Guid.NewGuid().ToString("N"), null,
                "Parcels|" + parcels + "|Parcels|true", "Hidden|" + parcels + "|Hidden|false");
            _content.OpenMap(map, "Main");
        }

        private MgMap Map()
        {
            var map = new MgMap();
            map.Open(_content.Resources, "Main");
            return map;
        }

        private string Location(string part)
        {
            return part + "/Extensions/findlocation/findlocationM.aspx?SESSION=" + _content.SessionId + "&MAP=Main";
        }

        [Theory]
        [InlineData("CALVETIA")]
        [InlineData("GalveNix")]
        public void FindLocationPutsAMarkerAndResetClearsIt(string part)
        {
            var page = _server.Get(Location(part));
            // Text that is no number puts no marker.
            _server.PostBackFrom(Location(part), page, "Xcoord=abc", "Ycoord=180000", "kanam=5000", "Button2=go");
            Assert.False(Map().GetLayers().Contains("LocationMarker"));
            // The stored point takes Ycoord as its X and Xcoord as its Y, as the page's X: 180000
            // and the marker's POINT (180000 630000) both show.
            var marked = _server.PostBackFrom(Location(part), page, "Xcoord=630000", "Ycoord=180000",
                "kanam=5000", "Button2=go");
            Assert.Contains("X: 180000", marked);
            var layer = Map().GetLayers().GetItem("LocationMarker");
            // Reads the marker layer's own feature source and class with no filter to get the
            // point stored in Location.
            var reader = _content.Features.SelectFeatures(new MgResourceIdentifier(layer.GetFeatureSourceId()), layer.GetFeatureClassName(), null);
            Assert.True(reader.ReadNext());
            Assert.Equal("POINT (180000 630000)", new MgAgfReaderWriter().Read(reader.GetGeometry("Location")).ToString());
            // A map server error shows its message only, not the server's stack.
            _content.Resources.DeleteResource(new MgResourceIdentifier(layer.GetFeatureSourceId()));
            // The marker's feature source was deleted just before, so this placement fails. The
            // page must show the map server's message in a table row, without the exception's type
            // name.
            var failed = _server.PostBackFrom(Location(part), marked, "Xcoord=630001", "Ycoord=180001", "kanam=5000", "Button2=go");
            Assert.Contains("<tr><td>Resource was not found", failed);
            Assert.DoesNotContain("MgResourceNotFoundException", failed);
            // Reset, posted from the marked page, must still drop the marker layer even though its
            // feature source is gone.
            _server.PostBackFrom(Location(part), marked, "Button3=reset");
            Assert.False(Map().GetLayers().Contains("LocationMarker"));
        }

        [Fact]
        public void CreateGeometryDrawsAndClearsTheQueryPolygon()
        {
            string path = "GalveNix/filter/classes/CreateGeometry.aspx?SESSION=" + _content.SessionId + "&MAPNAME=Main";
            // GEOMTEXT is a count followed by x,y pairs: 4 then (0,0), (0,10), (10,10), (0,0),
            // which the stored polygon repeats.
            Assert.Contains("mapFrame.Refresh()", _server.Get(path + "&GEOMTEXT=4,0,0,0,10,10,10,0,0"));
            var layer = Map().GetLayers().GetItem("_QuerySpatialFilter");
            Assert.Equal("תחום זמני", layer.GetLegendLabel());
            var reader = _content.Features.SelectFeatures(new MgResourceIdentifier(layer.GetFeatureSourceId()), layer.GetFeatureClassName(), null);
            Assert.True(reader.ReadNext());
            Assert.Equal("POLYGON ((0 0, 0 10, 10 10, 0 0))", new MgAgfReaderWriter().Read(reader.GetGeometry("Geometry")).ToString());
            // COMMAND=ClearGeom removes the _QuerySpatialFilter layer from the map again.
            _server.Get(path + "&COMMAND=ClearGeom");
            Assert.False(Map().GetLayers().Contains("_QuerySpatialFilter"));
        }

        [Fact]
        public void PrintPageAnswersTheLegendOfTheVisibleLayers()
        {
            var page = _server.Get("GalveNix/printablepageui.aspx?SESSION=" + _content.SessionId + "&MAPNAME=Main&SCALE=5000&LOCALE=en&TITLE_NAME=Plan");
            // The legend is a JavaScript array assigned to legendInfo and parsed as JSON; only
            // Parcels is listed because the Hidden layer is not visible.
            var legend = JArray.Parse(Regex.Match(page, "var legendInfo = (.*);").Groups[1].Value);
            Assert.Equal(new[] { "Parcels" }, legend.Select(l => (string)l["Name"]));
            Assert.Equal("Parcel areas", (string)legend[0]["Children"][0]["Label"]);
            Assert.Equal(3, (int)legend[0]["Children"][0]["GeomType"]);
            Assert.Contains("<h1>Plan</h1>", page);
        }

        [Fact]
        public void LayerDefinitionFactoryCreatesAndUpdatesFromATemplate()
        {
            // The template is written under App_Data of the folder named by PHYSICALPATH in the
            // test configuration, in a file named after the layer, Roads.xml.
            string root = System.Configuration.ConfigurationManager.AppSettings["PHYSICALPATH"];
            Directory.CreateDirectory(Path.Combine(root, "App_Data"));
            File.WriteAllText(root + "\\App_Data\\Roads.xml", "<LayerDefinition><VectorLayerDefinition><ResourceId /><FeatureName /><Filter /><ToolTip />"
                + "<PropertyMapping><Name>NAME</Name><Value>N</Value></PropertyMapping><LegendLabel>כבישים</LegendLabel></VectorLayerDefinition></LayerDefinition>");
            var factory = new LayerDefinitionFactory();
            Assert.True(factory.CreateLayerDef("Roads", "Library://A/Roads.FeatureSource", "S:Roads", "Name"));
            Assert.True(factory.UpdateLayerDef("", "S:Streets", "", "TYPE = 2"));
            var xml = System.Xml.Linq.XElement.Parse(factory.layerDefContent.ToString());
            Assert.Equal("Library://A/Roads.FeatureSource|S:Streets|TYPE = 2|Name|כבישים",
                string.Join("|", new[] { "ResourceId", "FeatureName", "Filter", "ToolTip", "LegendLabel" }.Select(n => xml.Descendants(n).Single().Value)));
            // The filter updates find each mapping's Value however the template's whitespace was kept.
            Assert.True(factory.UpdateFilterLayerDef("TYPE = 3"));
            Assert.True(factory.UpdateSignFilterLayerDef("TYPE = 4"));
            // Both filter updates succeed, and the later one wins, leaving TYPE = 4 in the
            // definition.
            Assert.Contains("<Filter>TYPE = 4</Filter>", factory.layerDefContent.ToString());
        }
    }
}
