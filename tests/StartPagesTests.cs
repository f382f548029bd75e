/*
 * Checks the start pages, the quick-plot panel and event clearing over HTTP. Start pages are
 * judged by text scraped from span elements. The session id must look like a GUID followed by
 * "_en" and must open a map server site, and the web layout must match a fixed or project-specific
 * path. Other tests first prepare a map or rows in the wego database file, then compare the page
 * or the database with what was prepared.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using OSGeo.MapGuide;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class StartPagesTests
    {
        private readonly ServerFixture _server;
        private static readonly string Wego = Path.Combine(ServerFixture.Top, "001_CALVETIA/src/CALVETIA/App_Data/wego.db3");

        public StartPagesTests(ServerFixture server) { _server = server; }

        private static string Span(string page, string id)
        {
            // Only text with no markup inside the span is captured, and a missing span gives an
            // empty string.
            return Regex.Match(page, "<span id=\"" + id + "\"[^>]*>([^<]*)</span>").Groups[1].Value;
        }

        private static void AssertIsSession(string sessionId)
        {
            // Thirty-six hex digits and dashes, the length of a hyphenated GUID, followed by
            // "_en".
            Assert.Matches("^[0-9a-f-]{36}_en$", sessionId);
            new MapContent();
            // A MapContent is constructed and dropped before MgSite is used. Opening a site with
            // the session id is the check itself, with no separate assertion.
            new MgSite().Open(new MgUserInformation(sessionId));
        }

        [Fact]
        public void CalvetiaDefaultLogsInAndRendersSessionAndLayout()
        {
            var page = _server.Get("CALVETIA/Default.aspx");
            AssertIsSession(Span(page, "sessionId"));
            Assert.Equal("Library://CALVETIA/Layouts/Main.WebLayout", Span(page, "webLayout"));
            // A browser reads the pages' Hebrew, and encodes what is typed into their forms, by the charset they name.
            Assert.Equal("utf-8", _server.Client.GetAsync("CALVETIA/Default.aspx").Result.Content.Headers.ContentType.CharSet);
        }

        [Fact]
        public void CalvetiaDefaultTakesTheProjectsWebLayout()
        {
            // Ids run from 1000 to 29999, and INSERT OR REPLACE lets a repeated id overwrite its
            // earlier row.
            int id = new Random().Next(1000, 30000);
            MapContent.Sql(Wego, "INSERT OR REPLACE INTO projects (id, weblayout) VALUES (@p0, @p1)", id, "Library://P" + id + "/Layouts/L.WebLayout");
            var page = _server.Get("CALVETIA/Default.aspx?projectid=" + id);
            Assert.Equal("Library://P" + id + "/Layouts/L.WebLayout", Span(page, "webLayout"));
            AssertIsSession(Span(page, "sessionId"));
        }

        [Fact]
        public void GalveNixAroundLogsInAndRendersSessionAndLayout()
        {
            var page = _server.Get("GalveNix/around.aspx");
            AssertIsSession(Span(page, "sessionId"));
            Assert.Equal("Library://GalveNix/Layouts/Main.WebLayout", Span(page, "webLayout"));
        }

        [Theory]
        [InlineData("CALVETIA")]
        [InlineData("GalveNix")]
        public void QuickPlotLegendListsTheVisibleLabelledLayers(string part)
        {
            var content = new MapContent();
            var fs = content.FeatureSource("Parcels", "NAME");
            var parcels = content.Layer("Parcels", fs, "Parcels");
            var roads = content.Layer("Roads", fs, "Parcels");
            string map = "QuickPlot" + Guid.NewGuid().ToString("N");
            // Parcels is visible in group Base with a label, Roads is visible with a blank label,
            // and Hidden is not visible. Only Parcels is expected in the legend.
            content.Map(map, "Base|Base layers",
                "Parcels|" + parcels + "|Parcel areas|true|Base",
                "Roads|" + roads + "| |true",
                "Hidden|" + roads + "|Hidden roads|false");
            var page = _server.Get(part + "/quickplotpanel.aspx?SESSION=" + content.SessionId + "&MAPNAME=" + map + "&LOCALE=en&POPUP=0&SCALE=5000");
            var legend = WebUtility.HtmlDecode(Regex.Match(page, "id=\"legend\" name=\"LEGEND\" value=\"([^\"]*)\"").Groups[1].Value);
            Assert.Equal(content.Folder.Substring("Library://".Length) + "Layers/Parcels$Parcel areas", legend);
        }

        [Fact]
        public void QuickPlotWritesTheErrorOfAnUnknownMap()
        {
            var content = new MapContent();
            var page = _server.Get("CALVETIA/quickplotpanel.aspx?SESSION=" + content.SessionId + "&MAPNAME=NoSuchMap");
            // For an unknown map the body begins with the plain message rather than a page.
            Assert.StartsWith("Map was not found: NoSuchMap", page);
        }

        [Fact]
        public void ClearEventsMakesEveryActiveEventInactive()
        {
            // Two active rows (status "1") and one inactive row are added. Afterwards no row in
            // the whole table may still have status "1".
            MapContent.Sql(Wego, "INSERT INTO EVENTS (status) VALUES (@p0), (@p0), (@p1)", "1", "0");
            var page = _server.PostBack("CALVETIA/Extensions/Events/ClearEvents.aspx", "Button1=Clear");
            Assert.Contains("פעולה הצליחה", page);
            Assert.Equal(0L, MapContent.Scalar(Wego, "SELECT COUNT(*) FROM EVENTS WHERE status = @p0", "1"));
        }
    }
}
