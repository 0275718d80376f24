/*
 * Builds the generic host with web defaults, makes Startup the application configuration, and lets
 * a numeric first command-line argument set the HTTP port. Main then blocks in Run until the host
 * shuts down.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace APIProxy
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                    // The first argument is the port; without it the settings (urls) decide.
                    if (args != null && args.Length > 0 && int.TryParse(args[0], out _))
                    {
                        webBuilder.UseUrls($"http://+:{args[0]}");
                    }
                });
    }
}
