/*
 * Converts between slash-separated URL paths and physical paths, and splits a URL path into its
 * parent path and last name.
 */
using System;
using System.IO;
using System.Linq;

namespace HMIServer.Helpers
{
    public class UriLocalHelper
    {
        public (string path, string name) SplitTwo(string path)
        {
            // E.g. "a/b/c.json" gives ("a/b", "c.json"); a path with no slash gives ("", path).
            var paths = path.Split(Path.AltDirectorySeparatorChar);
            var name = paths[^1];
            var parentPath = string.Join(Path.AltDirectorySeparatorChar, paths.Take(paths.Length - 1));
            return (parentPath, name);
        }

        public string ConverToPhysicalPath(string path)
        {
            // Null input returns null, as does the conversion below.
            return path?.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        public string ConvertToUrlPath(string path)
        {
            return path?.Replace('\\', Path.AltDirectorySeparatorChar);
        }

        public bool ValidatePath(string path)
        {
            // False for null, empty or blank input and for any path starting with "../".
            return !string.IsNullOrWhiteSpace(path) && !path.StartsWith("../");
        }
    }
}
