/*
 * Sets up the HMI server's web host. The constructor builds one DirectoryProvider from the
 * "hmi-root" and "hmi-content" settings. ConfigureServices registers that provider, plus gallery,
 * project and user services built on it, as singletons. Configure then builds the request pipeline
 * around it. The runtime calls the constructor, then ConfigureServices, then Configure, so
 * DirectoryProvider is always set before either method reads it.
 */
using HMIServer.Helpers;
using HMIServer.Middlewares;
using HMIServer.Servers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using Microsoft.Extensions.Hosting;

namespace HMIServer
{
	public class Startup
    {
        public Startup(IConfiguration configuration, IWebHostEnvironment env)
        {

            this.Configuration = configuration;
            var hmiRoot = configuration["hmi-root"];
            var contentDir = configuration["hmi-content"];
            DirectoryProvider = new DirectoryProvider(env, hmiRoot, contentDir);
        }

        public IConfiguration Configuration { get; }

        public DirectoryProvider DirectoryProvider { get; set; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
		{

            services.AddSingleton<MimeTypes>();
            services.AddSingleton<UriLocalHelper>();
            // One FileHelper instance is registered and also handed to the three services below,
            // so they and anything resolved from the container share the same object.
            var fileHelper = new FileHelper();

            services.AddSingleton<FileHelper>(fileHelper);

            services.AddSingleton<DetectOS>();


            // Registers the instance built in the constructor, so injected code and the file
            // server middleware use one provider.
            services.AddSingleton<DirectoryProvider>(DirectoryProvider);
            var galleryService = new GalleryService(DirectoryProvider, fileHelper);
            services.AddSingleton<GalleryService>(galleryService);

            var projectService = new ProjectService(DirectoryProvider, fileHelper);
            services.AddSingleton<ProjectService>(projectService);

            var userService = new UserService(DirectoryProvider, fileHelper);
            services.AddSingleton<UserService>(userService);



            services.AddAutoMapper(this.GetType().Assembly);


            services.AddCors();
            services.AddControllers();
            services.Configure<EventLogSettings>(options =>
            {
                options.SourceName = "HMIServer.exe";
            });

            services.AddSwaggerGen(c => {
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "HMI-Server API", Version = "v1" });
            });

            services.Configure<FormOptions>(x =>
            {
                // Lets multipart uploads reach int.MaxValue bytes, 2,147,483,647 or about 2 GB.
                x.MultipartBodyLengthLimit = int.MaxValue;
            });

            // If using IIS:
            services.Configure<IISServerOptions>(options =>
            {
                // Applies the same body size limit when the app is hosted under IIS.
                options.MaxRequestBodySize = int.MaxValue;
            });


        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Added before routing, so this middleware sees each request before any controller
            // endpoint is chosen.
            app.UseHMIFileServer(this.DirectoryProvider);

            app.UseRouting();

            // Any origin is accepted by returning true for every origin, while credentials stay
            // disallowed. The content-disposition header is exposed so browser scripts can read
            // download file names.
            app.UseCors(x => x
                .AllowAnyMethod()
                .AllowAnyHeader()
                .SetIsOriginAllowed(origin => true) // allow any origin
                .DisallowCredentials()
                .WithExposedHeaders("content-disposition")
                );

            app.UseSwagger();
            app.UseSwaggerUI(c => {
                // The relative path resolves against the Swagger UI page and matches the "v1"
                // document registered in ConfigureServices.
                c.SwaggerEndpoint("v1/swagger.json", "HMI-Server V1");
                c.DocExpansion(Swashbuckle.AspNetCore.SwaggerUI.DocExpansion.None);
            });

            app.UseAuthorization();

            // Controllers are mapped after UseRouting and UseAuthorization, the order endpoint
            // routing requires.
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });

        }
    }
}
