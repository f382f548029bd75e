/*
 * Tests the CALVETIA project database pages and API by writing rows straight into the database
 * file the server reads, then checking what the server answers or stores. The constructor seeds
 * six lookup tables with two rows each using INSERT OR REPLACE, so repeated runs keep the same ids
 * and labels. NewProject adds a project row under a random id. Tests then query the
 * SearchConfigurator API, or post the FindPolygon form and read TBL_Project back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class ProjectDatabaseTests
    {
        private readonly ServerFixture _server;
        private static readonly string Db = Path.Combine(ServerFixture.Top, "001_CALVETIA/src/CALVETIA/App_Data/Zallavex.db3");
        private static readonly Random Random = new Random();

        public ProjectDatabaseTests(ServerFixture server)
        {
            _server = server;
            foreach (var rows in new[] { new object[] { "LUT_SiteType", 1, "Park", 2, "Road" }, new object[] { "LUT_Priority", 1, "High", 2, "Low" },
                new object[] { "LUT_PerfStatus", 1, "Open", 2, "Done" }, new object[] { "LUT_Coordinator", 1, "Dana", 2, "Ron" },
                new object[] { "LUT_Orderer", 3, "City", 4, "State" }, new object[] { "LUT_sponser", 2, "Fund", 5, "Bank" } })
                MapContent.Sql(Db, "INSERT OR REPLACE INTO " + rows[0] + " VALUES (@p0, @p1), (@p2, @p3)", rows.Skip(1).ToArray());
        }

        private static int NewProject(int siteType, int sponsor)
        {
            // Ids fall between 100000 and 899999, which keeps them clear of the id 1 that one test
            // expects to find no project.
            int id = Random.Next(100000, 900000);
            // Seven values are filled by position: id, site type, sponsor, 3, then @p4 (1) three
            // times. FindPolygon's save later overwrites the last five of these.
            MapContent.Sql(Db, "INSERT INTO TBL_Project VALUES (@p0, @p1, @p2, @p3, @p4, @p4, @p4)", id, siteType, sponsor, 3, 1);
            return id;
        }

        [Fact]
        public void SearchConfiguratorListsTablesByHebrewName()
        {
            string tag = Guid.NewGuid().ToString("N");
            // B is inserted before A. The expected A-then-B order shows the API sorts its rows,
            // and the tag filters out rows that other runs left behind.
            MapContent.Sql(Db, "INSERT INTO TBL_SearchConfigurator (TableName, TableHebName) VALUES (@p0, @p1), (@p2, @p3)", "B" + tag, "ב" + tag, "A" + tag, "א" + tag);
            var rows = JArray.Parse(_server.Get("CALVETIA/api/SearchConfigurator")).Where(r => ((string)r["TableName"]).EndsWith(tag)).ToList();
            Assert.Equal(new[] { "A" + tag, "B" + tag }, rows.Select(r => (string)r["TableName"]));
        }

        [Fact]
        public void SearchConfiguratorGetsTheProjectOfAPolygon()
        {
            int id = NewProject(2, 5);
            var project = JObject.Parse(_server.Get("CALVETIA/api/SearchConfigurator/" + id));
            // PolygonID is read back as a JSON number and compared as a decimal.
            Assert.Equal(id, (decimal)project["PolygonID"]);
            Assert.Equal(5, (int)project["SponsorID"]);
            // Id 1 is outside NewProject's range, so no project matches and the body is the JSON
            // literal null.
            Assert.Equal("null", _server.Get("CALVETIA/api/SearchConfigurator/1"));
        }

        [Fact]
        public void SearchConfiguratorPutSelectsTheRowsOfTheGivenFilters()
        {
            int sponsor = Random.Next(1000, 100000);
            int match = NewProject(2, sponsor), other = NewProject(1, sponsor);
            // Filter 1 is the sponsor, filter 2 is empty and filter 3 is site type 2. Both
            // projects share the random sponsor, so only the site type separates them.
            var response = _server.Client.PutAsync("CALVETIA/api/SearchConfigurator?SelectedFilter1=SponsorID&SelectedFilter1val=" + sponsor
                + "&SelectedFilter2=&SelectedFilter2val=&SelectedFilter3=SiteTypeID&SelectedFilter3val=2&SelectedDrpSearchBy=", new StringContent("")).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var rows = JArray.Parse(response.Content.ReadAsStringAsync().Result);
            Assert.Equal(new[] { (decimal)match }, rows.Select(r => (decimal)r["PolygonID"]));
        }

        [Fact]
        public void FindPolygonShowsAndSavesTheProjectDetails()
        {
            int id = NewProject(1, 2);
            string path = "CALVETIA/Extensions/FindPolygon.aspx?ID=" + id;
            var page = _server.Get(path);
            // The seeded labels show the initial choices: sponsor 2 is Fund and site type 1 is
            // Park.
            Assert.Contains("<option selected=\"selected\" value=\"2\">Fund</option>", page);
            Assert.Contains("<option selected=\"selected\" value=\"1\">Park</option>", page);
            // Every value sent differs from the project's starting values, so the read-back
            // "2|5|4|2|2|2" proves the save wrote each column.
            _server.PostBack(path, "ID=" + id, "drpSiteTypes=2", "DrpSponsor=5", "DrpOrderer=4", "DrpPriority=2", "DrpPrefStatus=2", "DrpCoordinator=2", "btnsave=save");
            Assert.Equal("2|5|4|2|2|2", MapContent.Scalar(Db, "SELECT SiteTypeID||'|'||SponsorID||'|'||OrdererID||'|'||PriorityID||'|'||PerfStatusID||'|'||CoordinatorID FROM TBL_Project WHERE PolygonID = @p0", id));
        }
    }
}
