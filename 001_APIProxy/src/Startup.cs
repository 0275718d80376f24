/*
 * Registers the proxy's services and builds its request pipeline. Route selection and route table
 * management are singletons, and one transform generator is created here and preloaded with a
 * single transform under a strategy key. The HTTP client factory, AutoMapper profiles and MVC
 * controllers are added after that. The request-data transform middleware runs before routing, so
 * it sees each request before any endpoint is selected.
 */
using APIProxy.Abstractions.Interfaces;
using APIProxy.Abstractions.Services;
using APIProxy.Middleware;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace APIProxy
{
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IRouteSelector, RouteSelectorService>();
            services.AddSingleton<IRouteTableManager, RouteTableManagerService>();

            // The HMI server writes "mellaria" as the proxy strategy of a project's routes.
            var transformGenerator = new TransformGeneratorService();
            // The key must match the strategy string stored on routes exactly, or no route will
            // resolve to this transform.
            transformGenerator.AddTransform<ZALVIRIO.MDC.HMI.Transform.Transform>("mellaria");
            // The instance is populated before it is registered, so every consumer of
            // ITransformGenerator gets the generator with the transform already added.
            services.AddSingleton<ITransformGenerator>(transformGenerator);

            services.AddHttpClient();
            // AutoMapper scans only this assembly for mapping profiles.
            services.AddAutoMapper(this.GetType().Assembly);
            services.AddControllers();
        }

        public void Configure(IApplicationBuilder app)
        {
            // This sits before UseRouting, so the middleware cannot read endpoint or route data.
            app.UseRequestDataTransformMiddleware();

            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
