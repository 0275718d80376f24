/*
 * Registers three static file servers in order: the web root at the site root with default files,
 * the system gallery under /system-gallery, and project images under /image with directory
 * browsing, served through ProjectImageFileProvider. That provider takes the first path segment as
 * a project name and serves the rest from that project's image folder. The gallery server is added
 * only if its folder exists at the moment this method runs.
 */
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using HMIServer.Servers;

namespace HMIServer.Middlewares
{
    public static class HMIFileServerExtensions
    {
        public static IApplicationBuilder UseHMIFileServer(this IApplicationBuilder app, DirectoryProvider directoryProvider)
        {

            app.UseFileServer(new FileServerOptions
            {
                EnableDefaultFiles = true,
                FileProvider = new PhysicalFileProvider(directoryProvider.GetWebRootDir())
            });

            if (Directory.Exists(directoryProvider.GetSystemGalleryDir()))
            {
                app.UseFileServer(new FileServerOptions
                {
                    EnableDefaultFiles = true,
                    RequestPath = "/system-gallery",
                    FileProvider = new PhysicalFileProvider(directoryProvider.GetSystemGalleryDir())
                });
            }

            app.UseFileServer(new FileServerOptions
            {
                EnableDefaultFiles = true,
                EnableDirectoryBrowsing = true,
                RequestPath = "/image",
                FileProvider = new ProjectImageFileProvider(directoryProvider)
            });
            return app;
        }
    }

    public class ProjectImageFileProvider : IFileProvider
    {
        private readonly DirectoryProvider _directoryProvider;

        public ProjectImageFileProvider(DirectoryProvider directoryProvider)
        {
            _directoryProvider = directoryProvider;
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            // A missing project folder gives no provider, so the lookup falls back to not found.
            return GetPhysicalFileProvider(ref subpath)?.GetDirectoryContents(subpath) ?? NotFoundDirectoryContents.Singleton;
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            return GetPhysicalFileProvider(ref subpath)?.GetFileInfo(subpath) ?? new NotFoundFileInfo(subpath);
        }

        public IChangeToken Watch(string filter)
        {
            return null;
        }

        /// <summary>
        /// /image/{project}/xxx => {project}/image/xxx
        /// </summary>
        private PhysicalFileProvider GetPhysicalFileProvider(ref string subpath)
        {
            // The middleware passes the path after /image, e.g. "/demo/icons/a.png" splits into
            // "demo" and "icons/a.png"; "/demo" alone leaves an empty remainder.
            var parts = subpath.TrimStart('/').Split('/', 2);
            var dir = _directoryProvider.GetProjectImagesDir(parts[0]);
            subpath = parts.Length > 1 ? parts[1] : "";
            // A new provider for the project folder is built on each lookup.
            return Directory.Exists(dir) ? new PhysicalFileProvider(dir) : null;
        }
    }
}
