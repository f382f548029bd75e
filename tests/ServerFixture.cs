/*
 * Runs the web application as a child process and gives tests an HTTP client, plus helpers that
 * mimic a browser's form posts. The constructor finds the repository root by walking up to
 * start.sh and picks a random port whose next port is also free. It then starts the script with
 * PORT set and polls a page until it answers OK. PostBack and Submit scrape inputs from a fetched
 * page with regular expressions, and Post overlays the caller's name=value fields and sends them.
 * Dispose sends SIGTERM to the script and waits up to ten seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>Starts the program with the README's start command on a free loopback port.</summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Top is static, so test classes can build paths from it without a fixture instance.
        /// </summary>
        public static readonly string Top = FindTop();
        public readonly int Port;
        public readonly HttpClient Client;
        private readonly Process _process;

        public ServerFixture()
        {
            // Two consecutive ports must be free, and only the first is passed to the script.
            Port = FreePort();
            var info = new ProcessStartInfo("bash", Path.Combine(Top, "start.sh"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["PORT"] = Port.ToString();
            _process = Process.Start(info);
            // Output and error are redirected and read asynchronously with empty handlers. This
            // keeps draining the pipes so the child can't block on a full buffer.
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Redirects aren't followed, so a redirect reaches Get and Post as a non-OK status and
            // fails the test.
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
            {
                BaseAddress = new Uri("http://127.0.0.1:" + Port + "/"),
                Timeout = TimeSpan.FromSeconds(120)
            };
            // The loop polls every 500 ms for up to 120 seconds. Connection failures are
            // swallowed, and the loop stops early if the script has exited.
            var deadline = DateTime.Now.AddSeconds(120);
            while (true)
            {
                try
                {
                    if (Client.GetAsync("WebSurvey/Default.aspx").Result.StatusCode == HttpStatusCode.OK) break;
                }
                catch (Exception) { }
                if (DateTime.Now > deadline || _process.HasExited) throw new InvalidOperationException("the server did not start");
                Thread.Sleep(500);
            }
        }

        public string Get(string path, out HttpStatusCode status)
        {
            var response = Client.GetAsync(path).Result;
            status = response.StatusCode;
            // The body is returned whatever the status. Callers check the status through the out
            // parameter.
            return response.Content.ReadAsStringAsync().Result;
        }

        public string Get(string path)
        {
            HttpStatusCode status;
            var body = Get(path, out status);
            // The failure message includes the path, status and body.
            Assert.True(status == HttpStatusCode.OK, path + " answered " + status + ": " + body);
            return body;
        }

        /// <summary>Requests a page, then posts its form back with its hidden fields and the given ones.</summary>
        public string PostBack(string path, params string[] fields)
        {
            return PostBackFrom(path, Get(path), fields);
        }

        /// <summary>Posts a page's form back with its hidden fields and the given ones.</summary>
        public string PostBackFrom(string path, string page, params string[] fields)
        {
            return PostBackFrom(path, page, null, fields);
        }

        /// <summary>The same, with a file (field name, file name, content) in a multipart body.</summary>
        public string PostBackFrom(string path, string page, Tuple<string, string, byte[]> file, params string[] fields)
        {
            // Only hidden inputs are carried here, while Submit also carries text inputs.
            return Post(path, Inputs(page, "hidden"), file, fields);
        }

        /// <summary>Submits a page's form as a browser does when the button of that label is pressed: its hidden and text
        /// inputs, the given fields and the button's own name and value, to the button's formaction or else the form's action.</summary>
        public string Submit(string path, string page, string label, params string[] fields)
        {
            // Both alternatives define groups a and b; for a button element only a is set. The
            // label goes into the pattern unescaped, so it is matched as regular expression text.
            var button = Regex.Match(page, "<input type=\"submit\"(?<a>[^>]*) value=\"" + label + "\"(?<b>[^>]*)>|<button type=\"submit\"(?<a>[^>]*)>" + label + "</button>");
            Assert.True(button.Success, "no button " + label);
            string attributes = button.Groups["a"].Value + button.Groups["b"].Value;
            var form = Inputs(page, "hidden|text");
            var name = Regex.Match(attributes, "name=\"([^\"]*)\"");
            var value = Regex.Match(attributes, "value=\"([^\"]*)\"");
            // Like a browser, the pressed button sends its name with its value attribute, or with
            // the label when it has no value.
            if (name.Success) form[name.Groups[1].Value] = value.Success ? value.Groups[1].Value : label;
            var action = Regex.Match(attributes, "formaction=\"([^\"]*)\"");
            if (!action.Success) action = Regex.Match(page, "<form [^>]*action=\"([^\"]*)\"");
            // The action is resolved against the page's path and HTML-decoded so "&amp;" becomes
            // "&". For example "markupmain.aspx?X=1" from path
            // "GalveNix/Extensions/markup/new_markup.aspx" goes to
            // GalveNix/Extensions/markup/markupmain.aspx?X=1. With no action found, the empty
            // string resolves back to the page's own path.
            return Post(new Uri(new Uri(Client.BaseAddress, path), WebUtility.HtmlDecode(action.Groups[1].Value)).ToString(), form, null, fields);
        }

        private static Dictionary<string, string> Inputs(string page, string types)
        {
            var form = new Dictionary<string, string>();
            // The pattern needs attributes in the order type, name, optional id, value, so inputs
            // written otherwise are skipped. A later input with the same name overwrites an
            // earlier one.
            foreach (Match m in Regex.Matches(page, "<input type=\"(?:" + types + ")\" name=\"([^\"]*)\"(?: id=\"[^\"]*\")? value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            return form;
        }

        private string Post(string path, Dictionary<string, string> form, Tuple<string, string, byte[]> file, string[] fields)
        {
            foreach (var f in fields)
            {
                // Splitting at the first "=" only keeps values such as "GEOMETRY=4,0,0" whole. A
                // field with no "=" throws on pair[1].
                var pair = f.Split(new[] { '=' }, 2);
                form[pair[0]] = pair[1];
            }
            // The body is URL-encoded unless a file is given. In that case every field is sent
            // again as a string part, followed by the file part.
            HttpContent content = new FormUrlEncodedContent(form);
            if (file != null)
            {
                var multipart = new MultipartFormDataContent();
                foreach (var pair in form) multipart.Add(new StringContent(pair.Value), pair.Key);
                multipart.Add(new ByteArrayContent(file.Item3), file.Item1, file.Item2);
                content = multipart;
            }
            var response = Client.PostAsync(path, content).Result;
            var body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, path + " answered " + response.StatusCode + ": " + body);
            return body;
        }

        private static int FreePort()
        {
            var random = new Random();
            while (true)
            {
                // Next(20000, 40000) yields 20000 through 39999.
                int port = random.Next(20000, 40000);
                if (IsFree(port) && IsFree(port + 1)) return port;
            }
        }

        private static bool IsFree(int port)
        {
            try
            {
                // A port counts as free when a loopback listener can bind to it. The listener is
                // stopped at once so the server can take the port.
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException) { return false; }
        }

        private static string FindTop()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "start.sh"))) dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            Client.Dispose();
            if (!_process.HasExited)
            {
                // SIGTERM is sent through the kill command and waited on, then the script gets up
                // to ten seconds to exit.
                Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
                _process.WaitForExit(10000);
            }
        }
    }

    /// <summary>
    /// Every class marked [Collection("server")] shares one ServerFixture. It is created before the
    /// collection's first test and disposed after its last.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
