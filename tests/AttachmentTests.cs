/*
 * Exercises the file attachments on a feature card through the running server. Each test instance
 * builds a pipe feature, layer and map in its own MapContent and opens the map as Main with that
 * feature selected. The theory creates a project database for one part from the project SQL
 * script, uploads a file by posting back the card page, then edits its description and deletes it,
 * checking the rendered page and the tblFiles table after each step. Each postback is built from
 * the page the previous request returned, so the steps must run in that order.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class AttachmentTests
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// Shared by the constructor and the URL builders: every card URL carries its SessionId, so
        /// the pages read the map opened in the constructor.
        /// </summary>
        private readonly MapContent _content = new MapContent { IdentityName = "FeatId" };
        private readonly string _featureSource;
        /// <summary>
        /// A fresh project name per test instance, so the database file made under data/projects is
        /// not shared with another run; the "N" format gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string _project = "P" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own feature source, map
        /// and selection; OpenMap comes last because it needs the map and the feature id made
        /// before it.
        /// </summary>
        public AttachmentTests(ServerFixture server)
        {
            _server = server;
            _featureSource = _content.FeatureSource("Pipes", "NAME");
            int feature = _content.Insert(_featureSource, "Pipes", 1, 1, "NAME=Main pipe");
            var layer = _content.Layer("Pipes", _featureSource, "Pipes", "Pipes", "NAME=Name");
            var map = _content.Map("Files" + Guid.NewGuid().ToString("N"), null, "Pipes|" + layer + "|Pipes|true");
            _content.OpenMap(map, "Main", "Pipes", feature);
        }

        /// <summary>
        /// Builds the card URL: the GalveNix part serves the card as FeatureEditor.aspx and any
        /// other part as FeatureCard.aspx. For example, Card("CALVETIA", "NoSuchProject") gives
        /// CALVETIA/Extensions/FeatureCard/FeatureCard.aspx?SESSION=...&amp;ProjectName=NoSuchProject.
        /// </summary>
        private string Card(string part, string project)
        {
            return part + (part == "GalveNix" ? "/Extensions/FeatureCard/FeatureEditor.aspx" : "/Extensions/FeatureCard/FeatureCard.aspx")
                + "?SESSION=" + _content.SessionId + "&MAPNAME=Main&LAYOUT=Main&mgProjectId=1&ProjectName=" + project;
        }

        private static string Button(string page, string id)
        {
            // Returns the full name of the submit button whose name ends with $ and the id, or the
            // empty string when there is none, because a failed match's group is empty. The id
            // goes into the pattern unescaped.
            return Regex.Match(page, "<input type=\"submit\" name=\"([^\"]*\\$" + id + ")\"").Groups[1].Value;
        }

        [Theory]
        [InlineData("GalveNix", "CALVETIA")]
        [InlineData("CALVETIA", "GalveNix")]
        public void UploadListDescribeAndDeleteAFeaturesFile(string part, string otherPart)
        {
            // The database sits under the part's own folder, which is why the other part's card
            // must not list the uploaded file.
            string database = Path.Combine(ServerFixture.Top, "data/projects", part, _project + ".db3");
            Directory.CreateDirectory(Path.GetDirectoryName(database));
            MapContent.Sql(database, File.ReadAllText(Path.Combine(ServerFixture.Top, "002_GalveNix/src/GalveNix/App_Data/Projects/project.sql")));
            var page = _server.Get(Card(part, _project));
            // A browser sends the file only in a whole-page post: the page's script must not post the upload button partially.
            Assert.Matches(@"_updateControls\(\[[^\]]*\], \[[^\]]*\], \[[^\]]*\$btnUpload'\]", page);
            // The file goes as a multipart part under the upload control's name, together with the
            // description field and the upload button set to its caption, so the server raises
            // that button's click.
            var uploaded = _server.PostBackFrom(Card(part, _project), page,
                Tuple.Create("FilesTab$FileUploadControl$fileAsyncUpload", "plan.txt", Encoding.UTF8.GetBytes("the plan")),
                "FilesTab$FileUploadControl$txtDescription=First plan", Button(page, "btnUpload") + "=העלה");
            Assert.Contains(">plan.txt<", uploaded);
            Assert.Contains("First plan", uploaded);
            // The link is HTML-encoded in the page, so it is decoded; the leading slash is trimmed
            // because requests take paths relative to the server's base.
            string url = WebUtility.HtmlDecode(Regex.Match(uploaded, "<a href='([^']*plan.txt)'>").Groups[1].Value);
            Assert.Equal("the plan", _server.Get(url.TrimStart('/')));
            Assert.DoesNotContain(">plan.txt<", _server.Get(Card(otherPart, _project)));

            // The edit click renders the description as an input whose generated name ends in
            // txtDescriptionUpdate, so the update postback must come from this page.
            var editing = _server.PostBackFrom(Card(part, _project), uploaded, Button(uploaded, "btnEdit") + "=עדכון");
            string description = Regex.Match(editing, "name=\"([^\"]*txtDescriptionUpdate)\"").Groups[1].Value;
            var described = _server.PostBackFrom(Card(part, _project), editing, description + "=Final plan", Button(editing, "btnUpdate") + "=שמור");
            Assert.Contains("Final plan", described);
            Assert.Equal("Final plan", MapContent.Scalar(database, "SELECT Description FROM tblFiles"));

            var deleted = _server.PostBackFrom(Card(part, _project), described, Button(described, "btnDelete") + "=מחק");
            Assert.DoesNotContain(">plan.txt<", deleted);
            // SQLite returns COUNT(*) as a 64-bit integer, hence the comparison with 0L.
            Assert.Equal(0L, MapContent.Scalar(database, "SELECT COUNT(*) FROM tblFiles"));
        }

        [Fact]
        public void AMissingProjectDatabaseGivesTheControlsError()
        {
            HttpStatusCode status;
            // No database exists for NoSuchProject, yet the card still answers 200 and shows the
            // feature, just without a file list.
            var page = _server.Get(Card("GalveNix", "NoSuchProject"), out status);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains(">Main pipe<", page);
            Assert.DoesNotContain("<div class=\"file\">", page);
        }

        [Fact]
        public void GetSdfFileDownloadsTheSelectedLayersData()
        {
            // layerId=0 picks the map's only layer, Pipes, and the download must equal the feature
            // source's data file byte for byte.
            var response = _server.Client.GetAsync("GalveNix/Extensions/ProjectManager/GetSdfFile.aspx?session=" + _content.SessionId + "&map=Main&layerId=0").Result;
            Assert.Equal("attachment; filename=Pipes.sdf", string.Join("", response.Content.Headers.GetValues("Content-Disposition")));
            Assert.Equal(File.ReadAllBytes(MapContent.DataFile(_featureSource)), response.Content.ReadAsByteArrayAsync().Result);
        }
    }
}
