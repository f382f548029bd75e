/*
 * Calls the CALVETIA FileUpload API directly through the shared server's client, once with a
 * two-part multipart body and once with a plain form body. The upload test reads the JSON list of
 * saved names, takes the folder they share, checks one file's contents on disk and checks that the
 * same file cannot be fetched by URL.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class BasicPagesTests
    {
        private readonly ServerFixture _server;
        public BasicPagesTests(ServerFixture server) { _server = server; }

        [Fact]
        public void FileUploadSavesEachPartUnderANewFolder()
        {
            var body = new MultipartFormDataContent();
            body.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("first")), "f1", "one.txt");
            body.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("second")), "f2", "two.txt");
            var response = _server.Client.PostAsync("CALVETIA/api/FileUpload", body).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var names = JsonConvert.DeserializeObject<string[]>(response.Content.ReadAsStringAsync().Result);
            Assert.Equal(2, names.Length);
            var folder = names[0].Split('/')[0];
            // The names are sorted because the order of parts in the answer is not relied on. Both
            // must start with the same folder and end with #, for example folder/one.txt#.
            Assert.Equal(new[] { folder + "/one.txt#", folder + "/two.txt#" }, names.OrderBy(n => n));
            // Uploads are kept out of the served folders, so no uploaded page can be requested and run.
            var saved = Path.Combine(ServerFixture.Top, "001_CALVETIA/src/CALVETIA/App_Data/uploads", folder);
            Assert.Equal("second", File.ReadAllText(Path.Combine(saved, "two.txt")));
            HttpStatusCode status;
            _server.Get("CALVETIA/App_Data/uploads/" + folder + "/two.txt", out status);
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public void FileUploadRefusesABodyThatIsNotMultipart()
        {
            var response = _server.Client.PostAsync("CALVETIA/api/FileUpload", new StringContent("x=1")).Result;
            // A body that is not multipart is answered with status 406 and an error text instead
            // of being read.
            Assert.Equal((HttpStatusCode)406, response.StatusCode);
            Assert.Contains("Invalid Request!", response.Content.ReadAsStringAsync().Result);
        }
    }
}
