/*
 * Tests the maintenance module on the GalveNix feature card, which appears only when the map
 * definition lies under the Maps folder. Card builds a pipe feature, layer and map in the given
 * folder, opens the map with the pipe selected, records the map resource in _map and returns the
 * card URL. Records counts the rows in the Maintenance feature source under the content folder,
 * which the card's add and delete actions change.
 */
using System;
using System.Text.RegularExpressions;
using OSGeo.MapGuide;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class MaintenanceTests
    {
        private readonly ServerFixture _server;
        private readonly MapContent _content = new MapContent { IdentityName = "FeatId" };
        /// <summary>
        /// Prefix of the generated names of the maintenance control's fields; the add postbacks
        /// send the type list and the add button under it.
        /// </summary>
        private const string Add = "MaintenanceTab$maintenanceControl$";

        public MaintenanceTests(ServerFixture server) { _server = server; }

        /// <summary>A card for a selected pipe on a map whose definition lies in the given folder.</summary>
        private string _map;

        /// <summary>
        /// Each call creates new resources and reopens Main, so a test calls it once and reuses the
        /// URL it returns.
        /// </summary>
        private string Card(string folder)
        {
            var fs = _content.FeatureSource("Pipes", "NAME");
            int pipe = _content.Insert(fs, "Pipes", 3, 4, "NAME=Main pipe");
            var layer = _content.Layer("Pipes", fs, "Pipes", "Pipes", "NAME=Name");
            var map = _map = _content.MapIn(folder, "Maint" + Guid.NewGuid().ToString("N"), "Infra|תשתיות", "Pipes|" + layer + "|Pipes|true|Infra");
            _content.OpenMap(map, "Main", "Pipes", pipe);
            return "GalveNix/Extensions/FeatureCard/FeatureEditor.aspx?SESSION=" + _content.SessionId + "&MAPNAME=Main&LAYOUT=Main&mgProjectId=1&ProjectName=Main";
        }

        private int Records()
        {
            // Counts by reading every feature, with no filter.
            var reader = _content.Features.SelectFeatures(new MgResourceIdentifier(_content.Folder + "Maintenance/Data/Maintenance.FeatureSource"), "Maintenance:Maintenance", null);
            int count = 0;
            while (reader.ReadNext()) count++;
            return count;
        }

        private static string Button(string page, string id)
        {
            return Regex.Match(page, "<input type=\"submit\" name=\"([^\"]*\\$" + id + ")\"").Groups[1].Value;
        }

        [Fact]
        public void AddShowWithLogAndDeleteAMaintenanceRecord()
        {
            string card = Card("Maps/");
            var page = _server.Get(card);
            Assert.Contains("<option selected=\"selected\" value=\"בחר מרשימה\">", page);
            // Loading the card has added a Maint_Water layer to the stored map definition.
            Assert.Contains("<Name>Maint_Water</Name>", _content.Resources.GetResourceContent(new MgResourceIdentifier(_map)).ToString());
            // Choosing a type and clicking add creates one record and shows its editor together
            // with the delete option.
            var added = _server.PostBackFrom(card, page, Add + "ddlInfraType=מים", Add + "btnAdd=add");
            Assert.Equal(1, Records());
            Assert.Contains(">מים<", added);
            Assert.Contains("מחק תחזוקה", added);

            string editor = "MaintenanceTab$maintenanceControl$MaintenanceEditorControl$_FeatureCard$";
            string contractor = Regex.Match(added, "name=\"(" + Regex.Escape(editor) + "Contractor)\"").Groups[1].Value;
            Assert.NotEqual("", contractor);
            // The save button's generated name ends in ctl and a number, so it is matched by its
            // caption within the editor's prefix.
            var saved = _server.PostBackFrom(card, added, Regex.Match(added, "name=\"(" + Regex.Escape(editor) + "ctl\\d+)\" value=\"אישור\"").Groups[1].Value + "=אישור",
                contractor + "=Dana Works");
            Assert.Contains("_Contractor\">Dana Works</span>", saved);
            // A fresh load shows the feature log; the search starts at featureLog so the same text
            // elsewhere on the page cannot match.
            var log = _server.Get(card);
            Assert.Contains("<td>קבלן</td><td>Dana Works</td>", log.Substring(log.IndexOf("featureLog")));

            var deleted = _server.PostBackFrom(card, saved, Button(saved, "btnDelete") + "=delete");
            Assert.Equal(0, Records());
            Assert.DoesNotContain("מחק תחזוקה", deleted);
        }

        [Fact]
        public void ChoosingNoTypeAddsNothing()
        {
            string card = Card("Maps/");
            var page = _server.Get(card);
            // The list's placeholder entry counts as no choice, so add creates no record.
            _server.PostBackFrom(card, page, Add + "ddlInfraType=בחר מרשימה", Add + "btnAdd=add");
            Assert.Equal(0, Records());
        }

        [Fact]
        public void AMapOutsideMapsLeavesTheModuleOff()
        {
            // With the map under Other/, the card still shows the pipe but offers no type list,
            // and the Maintenance feature source is never created.
            var page = _server.Get(Card("Other/"));
            Assert.Contains(">Main pipe<", page);
            Assert.DoesNotContain("ddlInfraType", page);
            Assert.False(_content.Resources.ResourceExists(new MgResourceIdentifier(_content.Folder + "Maintenance/Data/Maintenance.FeatureSource")));
        }
    }
}
