/*
 * Drives the markup extension pages of the CALVETIA and GalveNix parts over HTTP and checks what
 * they leave in the map server's repository. Each test instance builds its own map, with one Pipes
 * layer and one pipe feature, and a markup layer name of its own, so tests that share the server
 * don't collide. Create submits a new-layer form, Press and Main drive markupmain.aspx, Edit
 * drives editmarkup.aspx, and Features reads the markup feature source directly to compare
 * geometry and text. Both editing tests create the layer and call Main with MARKUPCOMMAND=2 before
 * any Edit request.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using OSGeo.MapGuide;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class MarkupTests
    {
        private readonly ServerFixture _server;
        private readonly MapContent _content = new MapContent { IdentityName = "FeatId" };
        /// <summary>
        /// "M" plus a 32-digit hex GUID gives a name unique to this instance. The layer definition
        /// path, the feature source path in Features and the "_" + name map layer all derive from
        /// it.
        /// </summary>
        private readonly string _name = "M" + Guid.NewGuid().ToString("N");
        private readonly string _layerDefinition;
        private readonly int _pipe;

        private const string MainPage = "GalveNix/Extensions/markup/markupmain.aspx";

        public MarkupTests(ServerFixture server)
        {
            _server = server;
            _layerDefinition = "Library://Markup/" + _name + ".LayerDefinition";
            var fs = _content.FeatureSource("Pipes", "NAME");
            _pipe = _content.Insert(fs, "Pipes", 100, 100, "NAME=Main pipe");
            // The same MapContent object supplies the session id that every request in this class
            // sends.
            var map = _content.Map("Markup" + Guid.NewGuid().ToString("N"), null, "Pipes|" + _content.Layer("Pipes", fs, "Pipes", "Pipes") + "|Pipes|true");
            _content.OpenMap(map, "Main", "Pipes", _pipe);
        }

        private string Main(string query)
        {
            // Every markupmain request carries the session and the map name Main. The query is
            // appended as given, so it must begin with "&".
            return NoError(_server.Get(MainPage + "?SESSION=" + _content.SessionId + "&MAPNAME=Main" + query));
        }

        private static string NoError(string page)
        {
            // The assertion wants the error div present and empty, so any message the page writes
            // into it fails the test.
            Assert.Contains("<div id=\"error\"></div>", page);
            return page;
        }

        /// <summary>Creates the layer through a new-layer form with only its name typed; answers markupmain's page.</summary>
        private string Create(string form = "GalveNix/Extensions/markup/new_markup.aspx")
        {
            string path = form + "?SESSION=" + _content.SessionId + "&MAPNAME=Main";
            // The form is fetched first so Submit can reuse its inputs and action. Then the button
            // with that label is pressed, with MARKUPNAME set to this instance's name.
            return NoError(_server.Submit(path, _server.Get(path), "צור", "MARKUPNAME=" + _name));
        }

        /// <summary>Presses a button of markupmain's page with a layer chosen in one of its lists.</summary>
        private string Press(string page, string label, string chosen)
        {
            // The list's field name, MARKUPLAYER or OPENMARKUP, is given the layer definition path
            // as its value, as if the layer were chosen in that select.
            return NoError(_server.Submit(MainPage, page, label, chosen + "=" + _layerDefinition));
        }

        private static string List(string page, string id)
        {
            // The lazy, single-line match takes the inner HTML of the select with that id. With no
            // such select the group is empty, so Contains assertions fail and DoesNotContain
            // assertions pass.
            return Regex.Match(page, "<select id=\"" + id + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
        }

        private string EditPage()
        {
            return "CALVETIA/Extensions/markup/editmarkup.aspx?SESSION=" + _content.SessionId + "&MAPNAME=Main&OPENMARKUP=" + WebUtility.UrlEncode(_layerDefinition);
        }

        private string Edit(string query)
        {
            // Unlike Main, these answers aren't checked for the error div. Only the OK status is
            // asserted, inside Get.
            return _server.Get(EditPage() + query);
        }

        private XElement[] Features()
        {
            // All rows of MarkupSchema:Markup are read with no filter. The tests index them by
            // position, so they depend on the reader returning rows in the order they were added.
            var reader = _content.Features.SelectFeatures(new MgResourceIdentifier("Library://Markup/" + _name + ".FeatureSource"), "MarkupSchema:Markup", null);
            var rows = new System.Collections.Generic.List<XElement>();
            while (reader.ReadNext())
                rows.Add(new XElement("f", new XAttribute("id", reader.GetInt32("ID")), new XAttribute("text", reader.GetString("Text")),
                    new XAttribute("wkt", new MgAgfReaderWriter().Read(reader.GetGeometry("Geometry")).ToString())));
            return rows.ToArray();
        }

        [Theory]
        [InlineData("CALVETIA/Extensions/markup/newmarkup.aspx")]
        [InlineData("GalveNix/Extensions/markup/new_markup.aspx")]
        public void MarkupLayersAreCreatedOpenedClosedAndDeleted(string form)
        {
            // The theory runs the whole open, close and delete cycle once for each of the two
            // new-layer form pages.
            var created = Create(form);
            Assert.Contains(_name, List(created, "availableMarkup"));
            // The layer's link is an expression the map server reads, its quotes encoded once.
            var url = XElement.Parse(_content.Resources.GetResourceContent(new MgResourceIdentifier(_layerDefinition)).ToString()).Descendants("Url").Single().Value;
            Assert.Equal("concat('', concat('?key=', \"ID\"))", url);
            // Opening moves the layer from availableMarkup to openMarkup. The close press below
            // moves it back.
            var opened = Press(created, "פתח", "MARKUPLAYER");
            Assert.Contains(_name, List(opened, "openMarkup"));
            Assert.DoesNotContain(_name, List(opened, "availableMarkup"));
            var closed = Press(opened, "סגור", "OPENMARKUP");
            Assert.DoesNotContain(_name, List(closed, "openMarkup"));
            Assert.Contains(_name, List(closed, "availableMarkup"));
            var deleted = Press(closed, "מחק", "MARKUPLAYER");
            // After delete the name appears nowhere on the page, and the layer's feature source no
            // longer exists.
            Assert.DoesNotContain(_name, deleted);
            Assert.False(_content.Resources.ResourceExists(new MgResourceIdentifier("Library://Markup/" + _name + ".FeatureSource")));
        }

        [Fact]
        public void EditMarkupAddsUpdatesAndDeletesFeatures()
        {
            Create();
            // The layer is opened by sending the command directly in the query rather than by
            // pressing a button.
            Main("&MARKUPCOMMAND=2&MARKUPLAYER=" + WebUtility.UrlEncode(_layerDefinition));
            // The first point goes through the edit page's own form. GEOMETRY "10,20" becomes
            // POINT (10 20).
            _server.Submit(EditPage(), Edit(""), "הוסף נקודה", "GEOMETRY=10,20", "TEXT=Spot");
            // The GEOMETRY value leads with a point count. "2,0,0,5,5" is two points, (0 0) and (5
            // 5). Likewise "4,0,0,0,5,5,5,0,0" is four points whose last repeats (0 0) to close
            // the ring.
            Edit("&EDITCOMMAND=3&GEOMETRY=2,0,0,5,5&TEXT=Line");
            Edit("&EDITCOMMAND=5&GEOMETRY=4,0,0,0,5,5,5,0,0&TEXT=Area");
            // No geometry is sent here. The fourth feature is a polygon starting at 107 100, near
            // the pipe inserted with 100, 100 in the constructor.
            var page = Edit("&EDITCOMMAND=8&TEXT=Buffer");
            Assert.Contains("parent.parent.Refresh()", page);
            var features = Features();
            Assert.Equal(new[] { "POINT (10 20)", "LINESTRING (0 0, 5 5)", "POLYGON ((0 0, 0 5, 5 5, 0 0))" }, features.Take(3).Select(f => (string)f.Attribute("wkt")));
            Assert.StartsWith("POLYGON ((107 100", (string)features[3].Attribute("wkt"));
            string spot = (string)features[0].Attribute("id");
            // The page from the last edit already lists the point's text.
            Assert.Contains(">Spot<", page);

            // EDITCOMMAND=7 renames the feature by id. EDITCOMMAND=6 then deletes it, and the
            // feature count drops from four to three.
            Edit("&EDITCOMMAND=7&MARKUPFEATURE=" + spot + "&UPDATETEXT=Renamed");
            Assert.Equal("Renamed", (string)Features()[0].Attribute("text"));
            var deleted = Edit("&EDITCOMMAND=6&MARKUPFEATURE=" + spot);
            Assert.DoesNotContain(">Renamed<", deleted);
            Assert.Equal(3, Features().Length);
        }

        [Theory]
        [InlineData("CALVETIA")]
        [InlineData("GalveNix")]
        public void GetSelectionXmlSelectsOneMarkupFeature(string part)
        {
            Create();
            Main("&MARKUPCOMMAND=2&MARKUPLAYER=" + WebUtility.UrlEncode(_layerDefinition));
            Edit("&EDITCOMMAND=1&GEOMETRY=1,2&TEXT=One");
            string id = (string)Features()[0].Attribute("id");
            var xml = XElement.Parse(_server.Get(part + "/Extensions/markup/getselectionxml.aspx?SESSION=" + _content.SessionId + "&MAPNAME=Main&OPENMARKUP="
                + WebUtility.UrlEncode(_layerDefinition) + "&MARKUPFEATURE=" + id));
            var layer = new MgMap();
            layer.Open(_content.Resources, "Main");
            // The selection names the map's layer "_" + name by its object id.
            Assert.Equal(layer.GetLayers().GetItem("_" + _name).GetObjectId(), (string)xml.Element("Layer").Attribute("id"));
            // Each ID element is a base64 four-byte integer. On a little-endian machine id 7 is
            // bytes 07 00 00 00, written "BwAAAA==".
            Assert.Equal(int.Parse(id), BitConverter.ToInt32(Convert.FromBase64String(xml.Descendants("ID").Single().Value), 0));
        }
    }
}
