/*
 * Checks, through the HMI service in HMIServerFixture, that ProjectHelper creates a project whose
 * view folder the service then lists and serves pages from.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;
using ZALVIRIO.SCADA.HMI.Common;

namespace Tests
{
    /// <summary>The HMI configuration's project on the HMI service, whose view API the designer lists and opens pages through.</summary>
    public class HMITests : IClassFixture<HMIServerFixture>
    {
        private readonly HMIServerFixture _server;

        public HMITests(HMIServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void The_config_creates_its_project_on_the_hmi_service_where_its_pages_are_listed()
        {
            // HMIDevService.Port is pointed at the fixture's port before the project is added.
            HMIDevService.Port = _server.Client.BaseAddress.Port;
            Assert.True(ProjectHelper.AddProject("Line1"));
            // A second add of the same name returns false.
            Assert.False(ProjectHelper.AddProject("Line1"));
            // The page is written on disk into the project's view folder, under the service's
            // content folder.
            File.WriteAllText(Path.Combine(_server.Content, "Line1", "view", "Main.svg"), "<svg/>");

            var projects = JsonNode.Parse(_server.Client.GetStringAsync("api/projects").Result).AsArray();
            Assert.Contains("Line1", projects.Select(p => (string)p));
            var tree = _server.Client.PostAsync("api/views/tree?project=Line1", null).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("Main.svg", tree);
            Assert.Equal("<svg/>", _server.Client.GetStringAsync("api/views/file?project=Line1&path=Main.svg").Result);
        }
    }
}
