/*
 * Exercises the SearchInBlock pages and the street locator web service of CALVETIA. Each test
 * instance builds its own map of four address points: two on Herzl and one on Balfour in Haifa,
 * and one on Allenby in Tel Aviv. Results come back either as selection XML inside a CellClicked
 * script call or as JSON under a "d" property. Selected decodes the XML's base64 feature ids so
 * they can be compared with the ids Insert returned. Query builds the shared query string naming
 * the layer, search field, id field and completion property.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class StreetSearchTests
    {
        private readonly ServerFixture _server;
        private readonly MapContent _content = new MapContent { IdentityName = "FeatId" };
        private readonly string _map = "Streets" + Guid.NewGuid().ToString("N");
        private readonly int[] _herzl;

        public StreetSearchTests(ServerFixture server)
        {
            _server = server;
            var fs = _content.FeatureSource("Addresses", "STREET", "CITYNAME");
            // Selected sorts the ids it decodes, so comparing with this array assumes the first
            // insert got the smaller id.
            _herzl = new[]
            {
                _content.Insert(fs, "Addresses", 1, 1, "STREET=Herzl", "CITYNAME=Haifa"),
                _content.Insert(fs, "Addresses", 2, 2, "STREET=Herzl", "CITYNAME=Haifa"),
            };
            _content.Insert(fs, "Addresses", 3, 3, "STREET=Balfour", "CITYNAME=Haifa");
            _content.Insert(fs, "Addresses", 4, 4, "STREET=Allenby", "CITYNAME=Tel Aviv");
            _content.Map(_map, null, "Streets|" + _content.Layer("Streets", fs, "Addresses") + "|Streets|true");
        }

        /// <summary>The feature ids of a selection XML.</summary>
        private static int[] Selected(string xml)
        {
            // Each ID element holds a base64 four-byte integer, and the ids are sorted ascending.
            return XElement.Parse(xml).Descendants("ID").Select(e => BitConverter.ToInt32(Convert.FromBase64String(e.Value), 0)).OrderBy(i => i).ToArray();
        }

        private static string CellClicked(string page)
        {
            // The argument of the CellClicked call just before "</script>" is HTML-decoded to
            // recover the XML. If no call is found the result is empty, and Selected then fails to
            // parse it.
            return System.Net.WebUtility.HtmlDecode(Regex.Match(page, @"CellClicked\('([^']*)'\)</script>").Groups[1].Value);
        }

        private string Query(string page, string field, string extra = "")
        {
            return "CALVETIA/Extensions/SearchInBlock/" + page + "?SESSION=" + _content.SessionId + "&MAPNAME=" + _map
                + "&LAYER1=Streets&SearchFld1=" + field + "&IdField1=FeatId&ACLayer=Streets&ACProperty=STREET" + extra;
        }

        [Fact]
        public void CascadeSelectsTheFeaturesOfTheChosenStreet()
        {
            var page = _server.Get(Query("Cascade.aspx", "STREET"));
            // Removing carriage returns and tabs makes the two options consecutive lines, so
            // Allenby must come directly before Balfour.
            Assert.Contains("<option value=\"Allenby\">Allenby</option>\n<option value=\"Balfour\">Balfour</option>", page.Replace("\r", "").Replace("\t", ""));
            // The search box is the one named txtCities, even though a street name is typed into
            // it.
            var result = _server.PostBack(Query("Cascade.aspx", "STREET"), "txtCities=Herzl", "btnSearch=go");
            Assert.Equal(_herzl, Selected(CellClicked(result)));
        }

        [Fact]
        public void CascadeSaysWhenTheSearchFieldIsNotOnTheLayer()
        {
            var result = _server.PostBack(Query("Cascade.aspx", "NOSUCHFIELD"), "btnSearch=go");
            Assert.Contains("שדה לא קיים.", result);
            // The page defines a function named CellClicked. Once its declaration is removed, any
            // remaining "CellClicked('" could only be a call.
            Assert.DoesNotContain("CellClicked('", result.Replace("function CellClicked(", ""));
        }

        [Fact]
        public void DefaultSearchSelectsTheChosenStreetsAndCompletesPrefixes()
        {
            var result = _server.PostBack(Query("_default.aspx", "STREET", "&UserMassage=Find"), "txtCities=Herzl", "btnSearch=Find");
            Assert.Equal(_herzl, Selected(CellClicked(result)));
            // The page method is posted as JSON and answers under "d". The prefix "B" completes
            // only to Balfour.
            var completion = _server.Client.PostAsync("CALVETIA/Extensions/SearchInBlock/_default.aspx/GetCompletionList",
                new StringContent("{\"prefixText\":\"B\",\"count\":10,\"contextKey\":\"\"}", Encoding.UTF8, "application/json")).Result;
            Assert.Equal(new[] { "Balfour" }, JObject.Parse(completion.Content.ReadAsStringAsync().Result)["d"].Select(t => (string)t));
        }

        private JToken Service(string method, object body)
        {
            var response = _server.Client.PostAsync("CALVETIA/MatchingStreetLocatorService.asmx/" + method,
                new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, text);
            return JObject.Parse(text)["d"];
        }

        [Fact]
        public void StreetLocatorServiceAnswersJson()
        {
            var xml = (string)Service("selectStreetPoints", new { City = "Haifa", street = "Herzl", KeyLayer1 = "Streets", SearchFld1 = "STREET", KeySession = _content.SessionId, KeyMapName = _map, KeyACProperty = "" });
            Assert.Equal(_herzl, Selected(xml));

            var streets = Service("GetStreetListByCity", new { City = "Haifa", KeyLayer1 = "Streets", SearchFld1 = "STREET", KeySession = _content.SessionId, KeyMapName = _map, KeyACProperty = "" });
            // Only Haifa streets come back, each once and sorted. Herzl appears once although it
            // has two features.
            Assert.Equal(new[] { "Balfour", "Herzl" }, streets["streetlist"].Select(s => (string)s["key"]));

            string tag = Guid.NewGuid().ToString("N");
            MapContent.Sql(Path.Combine(ServerFixture.Top, "001_CALVETIA/src/CALVETIA/App_Data/Zallavex.db3"),
                "INSERT INTO TBL_SearchConfigurator (TableName, TableHebName) VALUES (@p0, @p1)", "T" + tag, "ט" + tag);
            // Each filter argument is %22%22, the JSON empty string "". The request carries the
            // JSON content type even though it is a GET with an empty body.
            var get = new HttpRequestMessage(HttpMethod.Get, "CALVETIA/MatchingStreetLocatorService.asmx/GetTablesToSearch?SelectedFilter1=%22%22&SelectedFilter2=%22%22"
                + "&SelectedFilter3=%22%22&SelectedFilter1val=%22%22&SelectedFilter2val=%22%22&SelectedFilter3val=%22%22&SelectedDrpSearchBy=%22%22")
            { Content = new StringContent("", Encoding.UTF8, "application/json") };
            var tables = _server.Client.SendAsync(get).Result.Content.ReadAsStringAsync().Result;
            // "d" holds a JSON string, which is parsed a second time to reach streetlist. Each
            // entry's key is the table name and its val is the table's Hebrew name.
            var list = JObject.Parse((string)JObject.Parse(tables)["d"])["streetlist"];
            Assert.Contains(list, t => (string)t["key"] == "T" + tag && (string)t["val"] == "ט" + tag);
        }
    }
}
