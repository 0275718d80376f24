/*
 * Starts the HMI web server once per test class through its own host builder, with a temp web root
 * and content folder, and drives its HTTP API through a shared HttpClient. HMIServerFixture builds
 * the folders and the host. HMIServerTests receives the fixture through xUnit's class fixture, so
 * all tests in the class talk to one running server and one content folder. The tests therefore
 * use distinct project, group and user names. Send returns status and body without judging them,
 * Json demands a status below 400 and parses the body, and Form builds multipart bodies.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using HMIServer;
using HMIServer.Servers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Tests
{
    /// <summary>The HMI server started as its start command does, with a web root and a content folder of its own.</summary>
    public sealed class HMIServerFixture : IDisposable
    {
        /// <summary>
        /// A fresh temp folder per fixture; Web and Content are derived from it on each read, and
        /// Dispose deletes it with everything the server wrote.
        /// </summary>
        public string Root { get; } = Directory.CreateTempSubdirectory("hmi").FullName;
        public string Web => Path.Combine(Root, "web");
        public string Content => Path.Combine(Root, "content");
        public IHost Host { get; }
        public HttpClient Client { get; }

        public HMIServerFixture()
        {
            // Creating gallery/image/pumps/std-pump under the web root gives the system gallery a
            // pumps group. The gallery test expects pumps in its listing, and the served-files
            // test fetches its profile.svg.
            Directory.CreateDirectory(Path.Combine(Web, "gallery", "image", "pumps", "std-pump"));
            File.WriteAllText(Path.Combine(Web, "index.html"), "<h1>HMI</h1>");
            File.WriteAllText(Path.Combine(Web, "gallery", "image", "pumps", "std-pump", "profile.svg"), "<svg/>");
            // The port is passed as the first plain argument, followed by the web root and content
            // folder options. The logging override keeps the server's output down to warnings.
            var port = DataServiceTests.FreePort();
            Host = Program.CreateHostBuilder(new[] { port.ToString(), "--hmi-root", Web, "--hmi-content", Content,
                "--Logging:LogLevel:Default=Warning" }).Build();
            // Start returns once the host is running, so the client can be used right away on the
            // same port.
            Host.Start();
            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        }

        public void Dispose()
        {
            // The host is stopped and disposed before its folders are removed.
            Host.StopAsync().Wait();
            Host.Dispose();
            Directory.Delete(Root, true);
        }
    }

    public class HMIServerTests : IClassFixture<HMIServerFixture>
    {
        private readonly HMIServerFixture _server;
        private HttpClient Client => _server.Client;

        public HMIServerTests(HMIServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// An explicit content wins over json, and with neither the request has no body. The body
        /// is read as text whatever the status, so callers can check error codes.
        /// </summary>
        private async Task<(HttpStatusCode code, string body)> Send(string method, string url, object json = null, HttpContent content = null)
        {
            using var request = new HttpRequestMessage(new HttpMethod(method), url)
            {
                Content = content ?? (json == null ? null : JsonContent.Create(json))
            };
            using var response = await Client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        private async Task<JsonNode> Json(string method, string url, object json = null, HttpContent content = null)
        {
            var (code, body) = await Send(method, url, json, content);
            // HttpStatusCode compares by number: 201 or 204 pass, while 400 fails with method,
            // url, code and body in the message.
            Assert.True(code < HttpStatusCode.BadRequest, $"{method} {url}: {code} {body}");
            return JsonNode.Parse(body);
        }

        /// <summary>
        /// Each tuple is one multipart part. A null fileName makes a plain form field; a file name
        /// turns the value into the content of an uploaded file under that field name.
        /// </summary>
        private static MultipartFormDataContent Form(params (string name, string value, string fileName)[] fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var (name, value, fileName) in fields)
            {
                if (fileName == null)
                {
                    form.Add(new StringContent(value), name);
                }
                else
                {
                    form.Add(new StringContent(value), name, fileName);
                }
            }
            return form;
        }

        /// <summary>
        /// Joins each element's name with commas in the order the server returned them, so callers
        /// also check order.
        /// </summary>
        private static string Names(JsonNode array) => string.Join(",", array.AsArray().Select(n => (string)n["name"]));

        private async Task CreateProject(string name, string description)
        {
            // The owner is "by" plus the project name; the project test looks up line1 under
            // u-byline1.
            Assert.Equal(HttpStatusCode.Created, (await Send("PUT", "api/projects/project", new { name, userName = "by" + name, description })).code);
        }

        [Fact]
        public async Task ServesWebRootSystemGalleryAndProjectImages()
        {
            // The web root's index.html is served at the root, and the fixture's pumps picture
            // appears under system-gallery.
            Assert.Equal("<h1>HMI</h1>", await Client.GetStringAsync("/"));
            Assert.Equal("<svg/>", await Client.GetStringAsync("system-gallery/image/pumps/std-pump/profile.svg"));
            await CreateProject("imgs", "");
            File.WriteAllText(Path.Combine(_server.Content, "imgs", "image", "logo.png"), "png");
            Assert.Equal("png", await Client.GetStringAsync("image/imgs/logo.png"));
            Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", "image/no-such-project/logo.png")).code);
        }

        [Fact]
        public async Task ProjectsAreListedChangedPackedRestoredAndDeletedEachInItsOwnFolder()
        {
            await CreateProject("line1", "first");
            await CreateProject("line2", "second");
            // A second project named line1 is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("PUT", "api/projects/project", new { name = "line1" })).code);
            Assert.Contains("line2", (await Json("GET", "api/projects")).AsArray().Select(n => (string)n));
            Assert.Equal("first", (string)(await Json("GET", "api/projects/project?project=line1"))["description"]);
            Assert.Equal("second", (string)(await Json("GET", "api/projects/profile")).AsArray().Single(p => (string)p["name"] == "line2")["description"]);
            Assert.Equal("line1", Names(await Json("GET", "api/projects/u-byline1")));
            Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", "api/projects/project?project=missing")).code);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("POST", "api/projects/project?project=missing", new { description = "x" })).code);

            // Renaming line1 to line1b moves its folder, and the config subfolder is found under
            // the new name.
            var modified = await Json("POST", "api/projects/project?project=line1", new { name = "line1b", description = "renamed" });
            Assert.Equal("renamed", (string)modified["description"]);
            Assert.True(Directory.Exists(Path.Combine(_server.Content, "line1b", "config")));

            // Project config is kept per project: line2's defaultView is set, line1b has none, and
            // a project name of .. is rejected with 400.
            Assert.Equal("{\"success\":true}", (await Send("PUT", "api/projectconfig?project=line2", new { defaultView = "main.svg" })).body);
            Assert.Equal("main.svg", (string)(await Json("GET", "api/projectconfig?project=line2"))["defaultView"]);
            Assert.Null((string)(await Json("GET", "api/projectconfig?project=line1b"))["defaultView"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("GET", "api/projectconfig?project=..")).code);

            // The packed project is restored under a new name and user. The restored copy keeps
            // line2's description and its config.
            var zip = await Client.GetByteArrayAsync("api/projects/project/compress?project=line2");
            Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", "api/projects/project/compress?project=missing")).code);
            var restore = new MultipartFormDataContent { { new StringContent("line3"), "Name" }, { new StringContent("u3"), "UserName" }, { new ByteArrayContent(zip), "File", "line2.hmipz" } };
            var restored = await Json("PUT", "api/projects/project/compress", content: restore);
            Assert.Equal("second", (string)restored["description"]);
            Assert.Equal("main.svg", (string)(await Json("GET", "api/projectconfig?project=line3"))["defaultView"]);

            // Deleting line2 removes only its folder; the copy restored from it as line3 stays.
            Assert.Equal(HttpStatusCode.NoContent, (await Send("DELETE", "api/projects/project?project=line2")).code);
            Assert.False(Directory.Exists(Path.Combine(_server.Content, "line2")));
            Assert.True(Directory.Exists(Path.Combine(_server.Content, "line3")));
            Assert.DoesNotContain("line2", (await Json("GET", "api/projects")).AsArray().Select(n => (string)n));
        }

        [Fact]
        public async Task ProjectWithoutItsInfoFileIsStillAnswered()
        {
            await CreateProject("noinfo", "gone");
            // Even with its info.json removed the project is still answered with 200 and its name.
            File.Delete(Path.Combine(_server.Content, "noinfo", "config", "info.json"));
            var (code, body) = await Send("GET", "api/projects/project?project=noinfo");
            Assert.Equal(HttpStatusCode.OK, code);
            Assert.Equal("noinfo", (string)JsonNode.Parse(body)["name"]);
        }

        [Fact]
        public async Task ViewGroupsViewsAndLayoutsAreCreatedWrittenMovedReadAndDeleted()
        {
            await CreateProject("views", "");
            const string p = "project=views";
            // Each insertIndex 0 puts the new group first. Root order becomes office, plant, and
            // line becomes the only child of plant.
            await Json("PUT", "api/views/group?" + p, new { groupPath = "", insertIndex = 0, name = "plant" });
            await Json("PUT", "api/views/group?" + p, new { groupPath = "", insertIndex = 0, name = "office" });
            await Json("PUT", "api/views/group?" + p, new { groupPath = "plant", insertIndex = 0, name = "line" });
            await Json("PUT", "api/views/view?" + p, new { groupPath = "plant", insertIndex = 0, name = "main.svg" });
            // A duplicate group gives 400, a missing parent group 404, and a missing project 404.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("PUT", "api/views/group?" + p, new { groupPath = "", name = "plant" })).code);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("PUT", "api/views/view?" + p, new { groupPath = "plant/nope", name = "a.svg" })).code);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("PUT", "api/views/group?project=missing", new { groupPath = "", name = "a" })).code);

            // Content can only be written for a view that exists; none.svg was never created, so
            // its upload gives 404.
            var file = Form(("Path", "plant/main.svg", null), ("File", "<svg>main</svg>", "main.svg"));
            Assert.Equal(HttpStatusCode.NoContent, (await Send("POST", "api/views/file?" + p, content: file)).code);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("POST", "api/views/file?" + p, content: Form(("Path", "plant/none.svg", null), ("File", "x", "x.svg")))).code);
            // Moving the view carries its content: plant/main.svg becomes office/home.svg. Moving
            // group line to the root at index 0 as line2 gives the root order line2, office,
            // plant.
            await Json("POST", "api/views/view?" + p, new { oldGroupPath = "plant", oldName = "main.svg", newGroupPath = "office", newName = "home.svg", insertIndex = 0 });
            await Json("POST", "api/views/group?" + p, new { oldGroupPath = "plant", oldName = "line", newGroupPath = "", newName = "line2", insertIndex = 0 });
            Assert.Equal("<svg>main</svg>", await Client.GetStringAsync("api/views/file?" + p + "&path=office/home.svg"));
            var tree = await Json("GET", "api/views?" + p);
            Assert.Equal("line2,office,plant", Names(tree["childrenGroupNodes"]));
            // Index 1 of the root groups is office, which now holds only home.svg.
            Assert.Equal("home.svg", Names(tree["childrenGroupNodes"][1]["childrenNodes"]));

            // Deleting the group removes its folder on disk; a second delete finds nothing and
            // gives 404.
            Assert.Equal(HttpStatusCode.NoContent, (await Send("DELETE", "api/views/view?" + p + "&path=office/home.svg")).code);
            Assert.Equal(HttpStatusCode.NoContent, (await Send("DELETE", "api/views/group?" + p + "&path=plant")).code);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("DELETE", "api/views/group?" + p + "&path=plant")).code);
            Assert.Equal("line2,office", Names((await Json("GET", "api/views?" + p))["childrenGroupNodes"]));
            Assert.False(Directory.Exists(Path.Combine(_server.Content, "views", "view", "plant")));
            // The tree returned by POST is compared after sorting, so only its members are checked
            // here.
            Assert.Equal(new[] { "line2", "office" }, (await Json("POST", "api/views/tree?" + p))["childrenGroupNodes"].AsArray().Select(n => (string)n["name"]).OrderBy(n => n));

            // Trace of the order: l1 at index 0 gives [l1]; l2 at index 0 gives [l2, l1]; renaming
            // l1 to home.json at index 0 gives [home.json, l2.json].
            await Json("PUT", "api/layouts?" + p, content: Form(("Name", "l1.json", null), ("Layers", "top", null), ("Index", "0", null), ("File", "{}", "l1.json")));
            await Json("PUT", "api/layouts?" + p, content: Form(("Name", "l2.json", null), ("Index", "0", null), ("File", "{\"l\":2}", "l2.json")));
            await Json("POST", "api/layouts?" + p, new { oldName = "l1.json", newName = "home.json", index = 0 });
            Assert.Equal("home.json,l2.json", Names(await Json("GET", "api/layouts?" + p)));
            Assert.Equal("{\"l\":2}", await Client.GetStringAsync("api/layouts/file?" + p + "&name=l2.json"));
            Assert.Equal(HttpStatusCode.NoContent, (await Send("DELETE", "api/layouts?" + p + "&name=l2.json")).code);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("DELETE", "api/layouts?" + p + "&name=l2.json")).code);
        }

        [Fact]
        public async Task GalleryGroupsAndPicturesAreCreatedWrittenMovedPackedAndDeleted()
        {
            // The gallery belongs to no project; a second tanks group gives 400.
            const string g = "api/gallery/image";
            await Json("PUT", g + "/group", new { groupName = "valves" });
            await Json("PUT", g + "/group", new { groupName = "tanks" });
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("PUT", g + "/group", new { groupName = "tanks" })).code);
            // v1 gets both picture content and a profile image, v2 content only; adding to a
            // missing group gives 404.
            await Json("PUT", g + "/pic", content: Form(("GroupName", "valves", null), ("Name", "v1", null), ("Content", "<svg>v1</svg>", "v1.svg"), ("Profile", "png", "v1.png")));
            await Json("PUT", g + "/pic", content: Form(("GroupName", "valves", null), ("Name", "v2", null), ("Content", "<svg>v2</svg>", "v2.svg")));
            Assert.Equal(HttpStatusCode.NotFound, (await Send("PUT", g + "/pic", content: Form(("GroupName", "nope", null), ("Name", "x", null)))).code);
            Assert.Equal("<svg>v1</svg>", await Client.GetStringAsync(g + "/pic?group=valves&name=v1"));

            await Json("POST", g + "/pic", new { groupName = "valves", oldName = "v2", newName = "v2b" });
            await Json("POST", g + "/pic/move", new { oldGroupName = "valves", oldName = "v1", newGroupName = "tanks", newName = "t1", index = 0 });
            await Json("POST", g + "/group", new { oldName = "tanks", newName = "tank" });
            // The group move answers with the whole gallery, which also lists the pumps group the
            // fixture made under the web root.
            var gallery = await Json("POST", g + "/group/move", new { oldName = "tank", newName = "tank", index = 0 });
            Assert.Equal("pumps,tank,valves", Names(gallery));
            var t1 = gallery.AsArray().Single(n => (string)n["name"] == "tank")["pics"][0];
            Assert.Equal("t1", (string)t1["name"]);
            // The picture's url is absolute, so only its path and query are fetched; it serves the
            // profile uploaded for v1.
            Assert.Equal("png", await Client.GetStringAsync(new Uri((string)t1["url"]).PathAndQuery));
            Assert.Equal("<svg>v2</svg>", await Client.GetStringAsync(g + "/pic?group=valves&name=v2b"));

            // The gallery is packed before the deletes so it can be imported back. Deleting here
            // answers 200 rather than 204.
            var zip = await Client.GetByteArrayAsync(g + "/compress");
            Assert.Equal(HttpStatusCode.OK, (await Send("DELETE", g + "/group?name=tank")).code);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("DELETE", g + "/group?name=tank")).code);
            Assert.Equal(HttpStatusCode.OK, (await Send("DELETE", g + "/pic?group=valves&name=v2b")).code);
            // The selectors ask only for picture t1 of group tank, so the import brings back t1,
            // while v2b, also in the zip, stays deleted.
            var import = new MultipartFormDataContent { { new ByteArrayContent(zip), "File", "gallery.zip" },
                { new StringContent("tank"), "GallerySelectors[0].Name" }, { new StringContent("t1"), "GallerySelectors[0].Pics[0]" } };
            await Json("PUT", g + "/compress", content: import);
            Assert.Equal("<svg>v1</svg>", await Client.GetStringAsync(g + "/pic?group=tank&name=t1"));
            Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", g + "/pic?group=valves&name=v2b")).code);
        }

        [Fact]
        public async Task DataSourcesAndTheirScriptsAreKeptPerProject()
        {
            await CreateProject("ds", "");
            const string d = "api/datasources";
            const string p = "?project=ds";
            // A new project starts with a single data source, listed before any added ones.
            Assert.Equal("mellaria", Names(await Json("GET", d + p)));
            await Json("PUT", d + "/datasource" + p, new { name = "plc", isDefault = true, type = "Dynamic", url = "ws://localhost:1" });
            await Json("PUT", d + "/datasource" + p, new { name = "mes", type = "Static", url = "ws://localhost:2" });
            // A second mes gives 400, and updating the unknown nope gives 404.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("PUT", d + "/datasource" + p, new { name = "mes" })).code);
            await Json("POST", d + "/datasource" + p, new { name = "mes", isDefault = true, type = "Dynamic", url = "ws://localhost:3" });
            Assert.Equal(HttpStatusCode.NotFound, (await Send("POST", d + "/datasource" + p, new { name = "nope" })).code);
            var used = await Json("GET", d + "/used" + p);
            // After the update mes is the only data source marked default.
            Assert.Equal("mes", (string)used.AsArray().Single(n => (bool)n["isDefault"])["name"]);
            Assert.Equal("ws://localhost:3", (string)(await Json("GET", d + "/datasource" + p + "&name=mes"))["url"]);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", d + "/datasource" + p + "&name=nope")).code);

            // A script body of return 1; is saved as one file in the project's script folder and
            // marks plc's scriptFile as custom.
            Assert.Equal(HttpStatusCode.NoContent, (await Send("PUT", d + "/script/plc" + p, "return 1;")).code);
            Assert.Equal("return 1;", await Client.GetStringAsync(d + "/script/plc" + p));
            Assert.Equal("custom", (string)(await Json("GET", d + "/datasource" + p + "&name=plc"))["scriptFile"]);
            Assert.Single(Directory.GetFiles(Path.Combine(_server.Content, "ds", "script")));
            // Writing the text iot empties the script folder, yet the same text is read back.
            Assert.Equal(HttpStatusCode.NoContent, (await Send("PUT", d + "/script/plc" + p, "iot")).code);
            Assert.Equal("iot", await Client.GetStringAsync(d + "/script/plc" + p));
            Assert.Empty(Directory.GetFiles(Path.Combine(_server.Content, "ds", "script")));
            Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", d + "/script/nope" + p)).code);

            Assert.Equal(HttpStatusCode.NoContent, (await Send("DELETE", d + "/datasource" + p + "&name=plc")).code);
            Assert.Equal("mellaria,mes", Names(await Json("GET", d + p)));

            // The local IoT entity comes from the content folder's global file: 404 before the
            // file exists, its text after.
            Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", d + "/local-iot-entity")).code);
            File.WriteAllText(Path.Combine(_server.Content, "global", "local-iot-entity.json"), "{\"e\":1}");
            Assert.Equal("{\"e\":1}", await Client.GetStringAsync(d + "/local-iot-entity"));
        }

        [Fact]
        public async Task ApiProxyRoutesAreListedAddedUpdatedAndDeleted()
        {
            await CreateProject("proxy", "");
            const string a = "api/apiproxy";
            const string p = "?project=proxy";
            Assert.Equal("/*", (string)(await Json("GET", a + p))[0]["upstreamPathTemplate"]);
            await Json("PUT", a + "/item" + p, new { upstreamPathTemplate = "/mes/*", downstreamPathTemplate = "/*", downstreamAddress = "http://localhost:1" });
            await Json("PUT", a + "/item" + p, new { upstreamPathTemplate = "/erp/*", downstreamPathTemplate = "/*", downstreamAddress = "http://localhost:2" });
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("PUT", a + "/item" + p, new { upstreamPathTemplate = "/MES/*" })).code);
            // Routes are updated and looked up by their upstream template; an unknown one gives
            // 404.
            await Json("POST", a + "/item" + p, new { upstreamPathTemplate = "/mes/*", downstreamPathTemplate = "/v2/*", downstreamAddress = "http://localhost:3" });
            Assert.Equal(HttpStatusCode.NotFound, (await Send("POST", a + "/item" + p, new { upstreamPathTemplate = "/nope" })).code);
            Assert.Equal("/v2/*", (string)(await Json("GET", a + "/item" + p + "&upstream=/mes/*"))["downstreamPathTemplate"]);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("GET", a + "/item" + p + "&upstream=/nope")).code);
            await Send("DELETE", a + "/item" + p + "&upstream=/erp/*");
            Assert.Equal("/*,/mes/*", string.Join(",", (await Json("GET", a + p)).AsArray().Select(r => (string)r["upstreamPathTemplate"])));
        }

        [Fact]
        public async Task UsersAreAddedChangedDeletedAndLoginGivesAKnownToken()
        {
            const string u = "api/user";
            await Json("PUT", u + "/user", new { userName = "ann", password = "p1", level = "Admin" });
            await Json("PUT", u + "/user", new { userName = "bob", password = "p2", level = "Operator" });
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("PUT", u + "/user", new { userName = "bob", password = "x" })).code);
            // Both users are listed even though the query names ann.
            Assert.Equal("ann,bob", string.Join(",", (await Json("GET", u + "/user-list?userName=ann")).AsArray().Select(n => (string)n["userName"])));
            // The update sets bob's password to p3 and his level to Guest, so the old password p2
            // is refused below.
            await Json("POST", u + "/user", new { userName = "bob", userInfo = new { userName = "bob", password = "p3", level = "Guest" } });

            Assert.Equal(HttpStatusCode.BadRequest, (await Send("POST", u + "/login?userName=bob&password=p2")).code);
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("POST", u + "/login?userName=nobody&password=p3")).code);
            var login = await Json("POST", u + "/login?userName=bob&password=p3");
            Assert.Equal("Guest", (string)login["user"]["level"]);
            // The token string from the login is known to the server's UserService, and it maps
            // back to bob.
            var token = _server.Host.Services.GetRequiredService<UserService>().TokenManager.GetToken((string)login["token"]);
            Assert.Equal("bob", token.UserName);

            await Json("DELETE", u + "/user?userName=bob");
            Assert.DoesNotContain("bob", (await Json("GET", u + "/user-list")).AsArray().Select(n => (string)n["userName"]));
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("POST", u + "/login?userName=bob&password=p3")).code);
        }

        [Fact]
        public async Task StoredUserPasswordsAreSaltedHashesAndAnOlderUserFileStillLogsIn()
        {
            const string u = "api/user";
            // This hex string is sent as SysAdmin's password and must never appear in the user
            // file once the server has written it.
            const string admin = "21232f297a57a5a743894a0e4a801fc3";
            var file = Path.Combine(_server.Content, "global", "user.json");
            // The test starts with no user file, so the server writes a new one when cai is added.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            await Json("PUT", u + "/user", new { userName = "cai", password = "c1", level = "Admin" });
            Assert.DoesNotContain(admin, File.ReadAllText(file));
            await Json("POST", u + "/login?userName=SysAdmin&password=" + admin);

            // An older file format, with passwords stored as given.
            File.WriteAllText(file, "[{\"UserName\":\"SysAdmin\",\"Password\":\"" + admin + "\",\"Level\":\"SysAdmin\"},"
                + "{\"UserName\":\"dan\",\"Password\":\"d1\",\"Level\":\"Admin\"}]");
            // A wrong password is refused. The right one logs dan in and leaves his password no
            // longer stored as written.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("POST", u + "/login?userName=dan&password=d2")).code);
            await Json("POST", u + "/login?userName=dan&password=d1");
            Assert.DoesNotContain("\"d1\"", File.ReadAllText(file));
            // Adding eve rewrites the file. No password appears in it as sent, yet each user still
            // logs in with the password first given.
            await Json("PUT", u + "/user", new { userName = "eve", password = "e1", level = "Admin" });
            Assert.DoesNotContain("\"e1\"", File.ReadAllText(file));
            Assert.DoesNotContain(admin, File.ReadAllText(file));
            await Json("POST", u + "/login?userName=SysAdmin&password=" + admin);
            await Json("POST", u + "/login?userName=dan&password=d1");
            await Json("POST", u + "/login?userName=eve&password=e1");
            Assert.Equal(HttpStatusCode.BadRequest, (await Send("POST", u + "/login?userName=eve&password=e2")).code);
            // Removes the user file this test rewrote.
            File.Delete(file);
        }
    }
}
