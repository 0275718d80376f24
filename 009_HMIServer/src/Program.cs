/*
 * Starts the HMI web server as a generic host that can run as a Windows service, wires the app
 * through Startup and binds HTTP on every interface at one port, 7683 unless the first
 * command-line argument gives another.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.AspNetCore.StaticFiles;
using System.Collections.Concurrent;
using Microsoft.Extensions.FileProviders;

using System.Text.Json;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Primitives;
using System.Text.Encodings.Web;
using System.Web;
using HMIServer.Helpers;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.OpenApi.Models;
using HMIServer.Servers;
using AutoMapper;
using HMIServer.Dtos;
using HMIServer.Models;
using HMIServer.Middlewares;
using System.ComponentModel.DataAnnotations;

namespace HMIServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
               .UseWindowsService()
                .ConfigureWebHostDefaults(webBuilder =>
                {

                    string port = "7683";
                    webBuilder.UseStartup<Startup>();
                    // Only the first argument is read, and it is taken verbatim as the port text;
                    // the same args also feed the default builder's command-line configuration.
                    if (args != null && args.Length > 0)
                    {
                        port = args[0];
                    }
                    string url = $"Http://+:{ port}";
                    webBuilder.UseUrls(url);

                });
    }
}
