// Stand-in for ASP.NET Web API (Microsoft.AspNet.WebApi.Core): the controller base, verb and body
// attributes and the route table, as far as the self-host stand-in dispatches them.
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Http
{
    /// <summary>
    /// Base of the controllers: a public class NameController is reached at the route's
    /// {controller} = Name, its public methods at {action}.
    /// </summary>
    public abstract class ApiController
    {
    }

    /// <summary>
    /// The action answers GET only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HttpGetAttribute : Attribute
    {
    }

    /// <summary>
    /// The action answers POST only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HttpPostAttribute : Attribute
    {
    }

    /// <summary>
    /// The parameter is read from the request body by the formatter its content type picks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class FromBodyAttribute : Attribute
    {
    }

    /// <summary>
    /// Route templates of literal and {name} segments, matched in the order they were added.
    /// </summary>
    public class HttpRouteCollection
    {
        private readonly List<string[]> _templates = new List<string[]>();

        internal void Add(string routeTemplate)
        {
            _templates.Add(routeTemplate.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// The route values (names without regard to case) of the first template the path fits, or null.
        /// </summary>
        internal Dictionary<string, string> Match(string[] segments)
        {
            foreach (var template in _templates.Where(t => t.Length == segments.Length))
            {
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                bool fits = true;
                for (int i = 0; i < template.Length && fits; i++)
                {
                    if (template[i].StartsWith("{") && template[i].EndsWith("}"))
                        values[template[i].Substring(1, template[i].Length - 2)] = Uri.UnescapeDataString(segments[i]);
                    else
                        fits = string.Equals(template[i], segments[i], StringComparison.OrdinalIgnoreCase);
                }
                if (fits)
                    return values;
            }
            return null;
        }
    }

    public static class HttpRouteCollectionExtensions
    {
        public static void MapHttpRoute(this HttpRouteCollection routes, string name, string routeTemplate)
        {
            routes.Add(routeTemplate);
        }
    }
}
