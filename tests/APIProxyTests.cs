/*
 * Tests the API proxy end to end over real HTTP. One class fixture starts an echoing peer and the
 * proxy host, and all tests share it. Each test registers its own route table under a new Guid
 * through api/register, then sends calls with that Guid in the app-id header. It compares the path
 * and body the peer echoes with the rewrite the proxy should make. PeerCalls is read before and
 * after a call to prove that a call never reached the peer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Tests
{
    /// <summary>The API proxy started as its start command does, and a loopback peer in the place of the product's web API that echoes each call's path and body.</summary>
    public sealed class APIProxyFixture : IDisposable
    {
        public IHost Proxy { get; }
        public WebApplication Peer { get; }
        public string PeerAddress { get; }
        public HttpClient Client { get; }
        /// <summary>
        /// A public field rather than a property, so the peer can pass it by ref to
        /// Interlocked.Increment; requests are answered concurrently.
        /// </summary>
        public int PeerCalls;

        public APIProxyFixture()
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            Peer = builder.Build();
            // Port 0 lets the operating system pick a port, so the real address is known only
            // after StartAsync, when PeerAddress reads it from Urls.
            Peer.Urls.Add("http://127.0.0.1:0");
            // Run makes this the only handler, so every method and path gets the same answer: a
            // JSON object with the request path and the raw body text.
            Peer.Run(async context =>
            {
                Interlocked.Increment(ref PeerCalls);
                var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                await context.Response.WriteAsync(new JsonObject { ["path"] = context.Request.Path.Value, ["body"] = body }.ToJsonString());
            });
            Peer.StartAsync().Wait();
            PeerAddress = Peer.Urls.Single();

            var port = DataServiceTests.FreePort();
            // The free port goes first in the argument list, and the client below uses that same
            // port; the second argument is a configuration override that keeps the proxy's logging
            // down to warnings.
            Proxy = APIProxy.Program.CreateHostBuilder(new[] { port.ToString(), "--Logging:LogLevel:Default=Warning" }).Build();
            Proxy.Start();
            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        }

        public void Dispose()
        {
            // The proxy stops before the peer, so the peer's address is still served for as long
            // as the proxy might forward to it.
            Proxy.StopAsync().Wait();
            Proxy.Dispose();
            Peer.StopAsync().Wait();
        }
    }

    public class APIProxyTests : IClassFixture<APIProxyFixture>
    {
        private readonly APIProxyFixture _fx;

        public APIProxyTests(APIProxyFixture fx)
        {
            _fx = fx;
        }

        /// <summary>
        /// Every request carries a JSON content body, an empty string by default, even for GET and
        /// DELETE. Non-success statuses come back as values rather than exceptions, so tests can
        /// assert on 404 and 204.
        /// </summary>
        private async Task<(HttpStatusCode code, string body)> Send(string method, string url, string json = "", Guid? appId = null)
        {
            using var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            if (appId != null)
            {
                request.Headers.Add("app-id", appId.ToString());
            }
            using var response = await _fx.Client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        /// <summary>Registers a table of (upstream, downstream address) routes under the HMI server's strategy and returns its id.</summary>
        private async Task<Guid> Register(params (string upstream, string address)[] routes)
        {
            var id = Guid.NewGuid();
            var table = new JsonObject { ["guid"] = id.ToString(), ["routes"] = new JsonArray(routes.Select(r => (JsonNode)new JsonObject
            {
                ["upstreamPathTemplate"] = r.upstream, ["downstreamPathTemplate"] = "/*", ["downstreamAddress"] = r.address, ["proxyStrategy"] = "mellaria"
            }).ToArray()) };
            var (code, body) = await Send("PUT", "api/register", table.ToJsonString());
            Assert.Equal(HttpStatusCode.OK, code);
            // The register call answers with the table id as a JSON string, so the body is the
            // Guid in quotes.
            Assert.Equal($"\"{id}\"", body);
            return id;
        }

        /// <summary>Sends a call with the table's app-id and returns the downstream path and body the peer echoed.</summary>
        private async Task<(string path, string body)> Forward(Guid id, string url, string json = "")
        {
            var (code, answer) = await Send("POST", url, json, id);
            // The failure message carries the url, status and body, so the one failing case in a
            // loop can be told apart.
            Assert.True(code == HttpStatusCode.OK, $"{url}: {code} {answer}");
            var echo = JsonNode.Parse(answer);
            return ((string)echo["path"], (string)echo["body"]);
        }

        /// <summary>
        /// Lists every registered table and picks this id's entry. It yields null once the table is
        /// gone, and SingleOrDefault throws if the id is listed twice.
        /// </summary>
        private async Task<JsonNode> Table(Guid id) =>
            JsonNode.Parse((await Send("GET", "api/register")).body)["data"].AsArray().SingleOrDefault(t => (string)t["guid"] == id.ToString());

        [Fact]
        public async Task RouteTableIsRegisteredListedRefreshedAndDeleted()
        {
            var id = await Register(("/*", _fx.PeerAddress));
            var table = await Table(id);
            Assert.Equal("127.0.0.1", ((string)table["clientAddress"]).Replace("::ffff:", ""));
            Assert.Equal("mellaria", (string)table["routes"][0]["proxyStrategy"]);
            Assert.Equal(_fx.PeerAddress, (string)table["routes"][0]["downstreamAddress"]);
            Assert.Equal(HttpStatusCode.NoContent, (await Send("POST", $"api/register/refresh/{id}")).code);
            // Refresh must move refreshTime strictly forward from the value read right after
            // registering.
            Assert.True((DateTime)(await Table(id))["refreshTime"] > (DateTime)table["refreshTime"]);
            Assert.Equal(HttpStatusCode.NoContent, (await Send("DELETE", $"api/register/{id}")).code);
            Assert.Null(await Table(id));
        }

        [Fact]
        public async Task RefreshOfATableNoLongerRegisteredIsNotFound()
        {
            var id = await Register(("/*", _fx.PeerAddress));
            Assert.Equal(HttpStatusCode.NoContent, (await Send("DELETE", $"api/register/{id}")).code);
            Assert.Equal(HttpStatusCode.NotFound, (await Send("POST", $"api/register/refresh/{id}")).code);
        }

        [Fact]
        public async Task CallWithAppIdIsRoutedAndRewrittenByTheTransformAndOtherCallsPassThrough()
        {
            // The specific route comes first and points at PeerAddress plus "/special"; every
            // other path falls to the catch-all. So only getRecipeNames calls show the "/special"
            // prefix downstream.
            var id = await Register(("/recipe/getRecipeNames", _fx.PeerAddress + "/special"), ("/*", _fx.PeerAddress));
            // The named JSON fields become a positional array: {"name":"admin","passwd":"pw"}
            // arrives as ["admin","pw"].
            Assert.Equal(("/dataservice/webapi/Permission/Login", "[\"admin\",\"pw\"]"), await Forward(id, "Login", "{\"name\":\"admin\",\"passwd\":\"pw\"}"));
            Assert.Equal(("/special/dataservice/webapi/Recipe/GetRecipeNames", "[]"), await Forward(id, "recipe/getRecipeNames"));
            // upstreamMethod picks the route; the request path still picks the handler.
            Assert.Equal(("/special/dataservice/webapi/IO/ReadTag", "[\"Tag.ProjectName\"]"), await Forward(id, "project/getProjectName?upstreamMethod=/recipe/getRecipeNames"));

            // Without an app-id the call gets 404, and the unchanged count shows it was answered
            // without forwarding.
            var calls = _fx.PeerCalls;
            Assert.Equal(HttpStatusCode.NotFound, (await Send("POST", "Login", "{}")).code);
            Assert.Equal(calls, _fx.PeerCalls);
        }

        [Fact]
        public async Task EachTransformHandlerReachesItsServiceAndItsAnswerComesBack()
        {
            var id = await Register(("/*", _fx.PeerAddress));
            const string w = "/dataservice/webapi/";
            const string rec = "{\"RecipeFullName\":\"R\",\"RecordName\":\"a\"}";
            // Each case holds the proxy path, the request JSON, the expected downstream path and
            // the expected downstream body. For example, subIDIsValid turns {"ID":"42"} into [42]
            // as a number, setRecordValues drops Description, and searchTopics adds StartPosition
            // 0 and capitalises each key.
            var cases = new (string url, string json, string path, string body)[]
            {
                ("GetAllPermissions", "", w + "Permission/GetAllPermissions", "[]"),
                ("Logout", "{\"token\":\"t\"}", w + "Permission/Logout", "[\"t\"]"),
                ("verifyPermission", "{\"permissions\":[\"p\"],\"token\":\"t\"}", w + "Permission/VerifyPermissions", "[[\"p\"],\"t\"]"),
                ("searchTopics", "{\"searchMode\":\"Properties\",\"maxSize\":9,\"modelId\":\"IO.D\",\"keyWord\":\"k\"}", w + "SearchTopics",
                    "{\"SearchMode\":\"Properties\",\"StartPosition\":0,\"MaxSize\":9,\"ModelId\":\"IO.D\",\"KeyWord\":\"k\"}"),
                ("history-trend/queryByInterval", "{\"topics\":[\"a\"],\"startTime\":\"2024-01-01T00:00:00\",\"endTime\":\"2024-01-02T00:00:00\",\"aggregate\":1,\"interval\":5,\"timeUnit\":2,\"maxCount\":9,\"isDesc\":true}",
                    w + "HDA/QueryByInterval", "[[\"a\"],\"2024-01-01T00:00:00\",\"2024-01-02T00:00:00\",1,5,2,9,true]"),
                ("writeTopicValue", "{\"key\":\"Tag.A\",\"value\":3}", w + "WriteTagValue", "{\"Key\":\"Tag.A\",\"Value\":3}"),
                ("history-alarm/queryHistoryAlarm", "{\"startTime\":\"2024-01-01T00:00:00\",\"endTime\":\"2024-01-02T00:00:00\",\"filter\":{\"levels\":[1]},\"maxCount\":5,\"isDesc\":true}",
                    w + "Alarm/QueryAlarmRecord", "[\"2024-01-01T00:00:00\",\"2024-01-02T00:00:00\",{\"Status\":null,\"Levels\":[1],\"RuleTypes\":null},5,true]"),
                ("realtime-alarm/subscribeAlarm", "", w + "Alarm/SubscribeAlarm", "[]"),
                ("realtime-alarm/subIDIsValid", "{\"ID\":\"42\"}", w + "Alarm/SubIDIsValid", "[42]"),
                ("realtime-alarm/getAllAlarmRecords", "{\"ID\":\"7\"}", w + "Alarm/GetAllAlarmRecords", "[7]"),
                ("realtime-alarm/ackedAlarm", "{\"KeyValues\":{\"id\":1}}", w + "Alarm/AckedAlarm", "[{\"id\":1}]"),
                ("recipe/importRecipeFromHMI", "{\"Content\":\"c\"}", w + "Recipe/ImportRecipeFromHMI", "[\"c\"]"),
                ("recipe/exportRecipeToHMI", "{\"RecipeFullName\":\"R\"}", w + "Recipe/ExportRecipeToHMI", "[\"R\"]"),
                ("recipe/addRecord", "{\"RecipeFullName\":\"R\",\"RecordName\":\"a\",\"Values\":[1],\"Description\":\"d\"}", w + "Recipe/AddRecord", "[\"R\",\"a\",[1],\"d\"]"),
                ("recipe/getRecordValues", rec, w + "Recipe/GetRecordValues", "[\"R\",\"a\"]"),
                ("recipe/removeRecord", rec, w + "Recipe/RemoveRecord", "[\"R\",\"a\"]"),
                ("recipe/setRecordValues", "{\"RecipeFullName\":\"R\",\"RecordName\":\"a\",\"Values\":[1],\"Description\":\"d\"}", w + "Recipe/SetRecordValues", "[\"R\",\"a\",[1]]"),
                ("recipe/loadToTag", rec, w + "Recipe/LoadToTag", "[\"R\",\"a\"]"),
                ("recipe/updateValueFromTag", rec, w + "Recipe/UpdateValueFromTag", "[\"R\",\"a\"]"),
            };
            // The cases run one after another on the same table, and the first mismatch ends the
            // test.
            foreach (var c in cases)
            {
                Assert.Equal((c.path, c.body), await Forward(id, c.url, c.json));
            }
        }

        [Fact]
        public async Task CallsTheTransformCannotServeAreNotForwarded()
        {
            var id = await Register(("/*", _fx.PeerAddress));
            // The count is taken after registering, so the asserts at the end measure only the
            // three calls between.
            var calls = _fx.PeerCalls;
            // A path outside the transform's table goes on to the proxy's own endpoints.
            Assert.Equal(HttpStatusCode.NotFound, (await Send("POST", "Login/", "{}", id)).code);
            // A body the handler cannot read leaves the response unstarted, so it goes on too, and ends empty.
            Assert.Equal((HttpStatusCode.NotFound, ""), await Send("POST", "realtime-alarm/subIDIsValid", "{\"ID\":\"x\"}", id));
            // An app-id of no registered table (or of one expired) goes on as well.
            Assert.Equal(HttpStatusCode.NotFound, (await Send("POST", "Login", "{}", Guid.NewGuid())).code);
            // None of the three calls above, the trailing-slash path, the unparsable ID or the
            // unknown app-id, reached the peer.
            Assert.Equal(calls, _fx.PeerCalls);
        }

        [Fact]
        public async Task CallOfATableWithoutAMatchingRouteGoesOnToTheProxysOwnEndpoints()
        {
            var id = await Register(("/recipe/getRecipeNames", _fx.PeerAddress));
            // The table's one route covers only getRecipeNames, so Login with this app-id matches
            // no route and ends in 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Send("POST", "Login", "{}", id)).code);
        }
    }
}
