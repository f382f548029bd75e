/*
 * Drives the feature card and feature edit pages of both parts against a Parcels feature source
 * built in the constructor. A lookup table "1" in its data file gives the codes 1 and 2 the texts
 * One and Two. The edit tests read a page, post back its edit control, then post back the save
 * control with new field values, and read the stored values back through FeatureValue. WithLookups
 * adds the feature source to the part's XML/SDF_Files.xml only for the length of a test and
 * restores the file afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using OSGeo.MapGuide;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class FeatureCardTests
    {
        private readonly ServerFixture _server;
        private readonly MapContent _content = new MapContent { IdentityName = "FeatId" };
        private readonly string _featureSource;
        private readonly int _feature;

        public FeatureCardTests(ServerFixture server)
        {
            _server = server;
            // ID, a Boolean left empty, is read-only by its name in the attribute editor.
            _featureSource = _content.FeatureSource("Parcels", "NAME", "FK_1_Type:int", "NOTE", "ID:bool");
            // FK_1_Type=1 points at row 1 of table "1", so the card shows One; NOTE holds markup
            // so the edit page's encoding can be checked.
            _feature = _content.Insert(_featureSource, "Parcels", 5, 5, "NAME=Old", "FK_1_Type=1", "NOTE=<i>draft</i>");
            // @p0 to @p3 take the trailing arguments in order, so the rows are (1, One, 1) and (2,
            // Two, 2).
            MapContent.Sql(MapContent.DataFile(_featureSource), "CREATE TABLE \"1\" (ID INTEGER, Value TEXT, Code INTEGER); INSERT INTO \"1\" VALUES (@p0, @p1, @p0), (@p2, @p3, @p2)", 1, "One", 2, "Two");
            var layer = _content.Layer("Parcels", _featureSource, "Parcels", "Parcels", "NAME=Name", "FK_1_Type=Type", "NOTE=Note", "ID=Done");
            var map = _content.Map("Card" + Guid.NewGuid().ToString("N"), "Base|Infrastructure", "Parcels|" + layer + "|Parcels|true|Base");
            _content.OpenMap(map, "Main", "Parcels", _feature);
        }

        /// <summary>
        /// UIDKEY=FeatId matches the identity property set on _content.
        /// </summary>
        private string Card(string part)
        {
            return part + (part == "GalveNix" ? "/Extensions/FeatureCard/FeatureEditor.aspx" : "/Extensions/FeatureCard/FeatureCard.aspx")
                + "?SESSION=" + _content.SessionId + "&MAPNAME=Main&LAYOUT=Main&mgProjectId=1&ProjectName=Test&UIDKEY=FeatId";
        }

        private static string Button(string page, string text)
        {
            // Finds a button by its caption, which works only when the value attribute directly
            // follows the name; the empty string comes back when the caption is missing.
            return Regex.Match(page, "<input type=\"submit\" name=\"([^\"]*)\" value=\"" + text + "\"").Groups[1].Value;
        }

        private string FeatureValue(string property)
        {
            // Reads the first feature with no filter; the source holds one feature, so that is the
            // edited one. NAME is read as a string and every other property as an Int32, so only
            // integer properties may be passed besides NAME.
            var reader = _content.Features.SelectFeatures(new MgResourceIdentifier(_featureSource), "Schema:Parcels", null);
            reader.ReadNext();
            return property == "NAME" ? reader.GetString(property) : reader.GetInt32(property).ToString();
        }

        /// <summary>Runs the action with the feature source's lookup tables named in the part's XML/SDF_Files.xml.</summary>
        private void WithLookups(string part, Action action)
        {
            string sdfFiles = Path.Combine(ServerFixture.Top, part == "GalveNix" ? "002_GalveNix/src/GalveNix" : "001_CALVETIA/src/CALVETIA", "XML/SDF_Files.xml");
            string original = File.ReadAllText(sdfFiles);
            // The entry is inserted just before the closing root tag. The original text is written
            // back in finally, so a failing assertion leaves no entry behind for later tests.
            File.WriteAllText(sdfFiles, original.Replace("</root>", "<FeatureSource ID=\"" + _featureSource + "\" file=\"" + MapContent.DataFile(_featureSource) + "\" /></root>"));
            try { action(); }
            finally { File.WriteAllText(sdfFiles, original); }
        }

        [Theory]
        [InlineData("GalveNix")]
        [InlineData("CALVETIA")]
        public void CardShowsEditsAndSavesTheSelectedFeature(string part)
        {
            WithLookups(part, () =>
            {
                var page = _server.Get(Card(part));
                Assert.Contains(">Old<", page);
                Assert.Contains(">One<", page);
                // The edit postback renders the type as a select listing the lookup rows, hence
                // the option for code 2.
                var edit = _server.PostBackFrom(Card(part), page, Button(page, "עדכון") + "=עדכון");
                Assert.Contains("<option value=\"2\">Two</option>", edit);
                string name = Regex.Match(edit, "name=\"([^\"]*\\$NAME)\"").Groups[1].Value;
                string type = Regex.Match(edit, "<select name=\"([^\"]*FK_1_Type)\"").Groups[1].Value;
                // One postback of the edit page saves NAME as New and the type as code 2; the
                // saved page must also call mapFrame.Refresh() so the map redraws.
                var saved = _server.PostBackFrom(Card(part), edit, Button(edit, "אישור") + "=אישור", name + "=New", type + "=2");
                Assert.Contains(">New<", saved);
                Assert.Contains("mapFrame.Refresh()", saved);
                Assert.Equal("New", FeatureValue("NAME"));
                Assert.Equal("2", FeatureValue("FK_1_Type"));
            });
        }
    
        /// <summary>
        /// Returns the event target of a __doPostBack link with the given text. In the href the
        /// quotes are encoded as &amp;#39;, and the target may not contain &amp;.
        /// </summary>
        private static string Link(string page, string text)
        {
            return Regex.Match(page, @"href=""javascript:__doPostBack\(&#39;([^&]*)&#39;,&#39;&#39;\)""[^>]*>" + text + "<").Groups[1].Value;
        }

        [Theory]
        [InlineData("GalveNix")]
        [InlineData("CALVETIA")]
        public void FeatureEditShowsEditsAndSavesTheSelectedFeature(string part)
        {
            WithLookups(part, () =>
            {
                // isedit=1 opens the page in its edit mode; this URL carries no map name.
                string path = part + "/Extensions/FeatureEdit/FeatureEdit.aspx?SESSION=" + _content.SessionId + "&mgProjectId=1&isedit=1";
                var page = _server.Get(path);
                Assert.Contains(">Old<", page);
                // A stored value is shown as text, not as markup.
                Assert.Contains("&lt;i&gt;draft&lt;/i&gt;", page);
                Assert.DoesNotContain("<i>draft", page);
                // A __doPostBack link is raised by sending its target as __EVENTTARGET.
                var edit = _server.PostBackFrom(path, page, "__EVENTTARGET=" + Link(page, "עדכון"));
                string name = Regex.Match(edit, "name=\"([^\"]*\\$NAME)\"").Groups[1].Value;
                string type = Regex.Match(edit, "<select name=\"([^\"]*FK_1_Type)\"").Groups[1].Value;
                var saved = _server.PostBackFrom(path, edit, "__EVENTTARGET=" + Link(edit, "אישור"), name + "=New", type + "=2");
                Assert.Contains(">New<", saved);
                Assert.Equal("New", FeatureValue("NAME"));
                Assert.Equal("2", FeatureValue("FK_1_Type"));
            });
        }

        [Theory]
        [InlineData("GalveNix")]
        [InlineData("CALVETIA")]
        public void FeatureEditSaysWhenNoFeatureIsSelected(string part)
        {
            string path = part + "/Extensions/FeatureEdit/FeatureEdit.aspx?SESSION=" + _content.SessionId + "&mgProjectId=1";
            var map = new MgMap();
            map.Open(_content.Resources, "Main");
            // Saving an empty selection for map Main clears the feature the constructor selected,
            // so the page shows its no-feature message.
            new MgSelection(map).Save(_content.Resources, "Main");
            Assert.Contains("האופציה הזו לא קיימת לפרית הזה.", _server.Get(path));
            // A selected feature that is gone leaves the card empty.
            var selection = new MgSelection(map);
            // An id 1000 past the inserted one matches no feature, so the card renders without the
            // feature's name.
            selection.AddFeatureIdInt32(map.GetLayers().GetItem("Parcels"), "Schema:Parcels", _feature + 1000);
            selection.Save(_content.Resources, "Main");
            Assert.DoesNotContain(">Old<", _server.Get(path));
        }
    
        [Fact]
        public void ErrorLogAddsARowForTheError()
        {
            // The log is written to a throwaway database in the temp folder, built from the
            // ErrorLog.sql script and deleted at the end.
            string database = Path.Combine(Path.GetTempPath(), "errorlog-" + Guid.NewGuid().ToString("N") + ".db3");
            MapContent.Sql(database, File.ReadAllText(Path.Combine(ServerFixture.Top, "001_CALVETIA/src/CALVETIA/App_Data/ErrorLog.sql")));
            Assert.Equal(1, new CALVETIA.ErrorLog("Data Source=" + database).AddError(new InvalidOperationException("bad value")));
            // The row stores the exception's full type name and its message, which the query joins
            // with | for one comparison.
            Assert.Equal("System.InvalidOperationException|bad value", MapContent.Scalar(database, "SELECT ErrorType || '|' || ErrorMessage FROM ErrorLog"));
            File.Delete(database);
        }
    }
}
