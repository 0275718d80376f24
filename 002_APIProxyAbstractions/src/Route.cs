/*
 * Describes one proxy route: the upstream path template it matches, the downstream target, a
 * strategy name and a description.
 */
namespace APIProxy.Abstractions
{
    public class Route
    {
        public string UpstreamPathTemplate { get; set; }

        public string DownstreamPathTemplate { get; set; }

        public string DownstreamAddress { get; set; }

        public string ProxyStrategy { get; set; }

        public string Description { get; set; }
    }
}
