/*
 * Configures the service's dependency injection container and HTTP request pipeline for the host
 * built in Program. The constructor builds its own configuration, which ConfigureServices and
 * Configure then pass to the framework's registration and middleware extensions.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.Cache.Integrations;
using GALREVAN.Framework.LoggingConfiguration;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.SearchService.Business;
using System.Reflection;

namespace GALREVAN.SearchService.Apis
{
    public class Startup
    {
        public Startup(IWebHostEnvironment env)
        {
            var builder = env.CreateDefaultConfigurationBuilder().AddLogging();

            // User secrets are layered in only in the development environment, so other
            // environments rely on the remaining configuration sources.
            if (env.IsDevelopment())
            {
                builder.AddUserSecrets<Startup>();
            }

            Configuration = builder.Build();
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Registering the built configuration as a singleton lets other components receive
            // this same instance through injection.
            services.AddSingleton(Configuration);
            services.RegisterCacheComponents(Configuration);
            services.RegisterCommonServiceComponents(Configuration);
            services.AddControllers().AddJsonOptions(options =>
            {
                //Prevent Case sensitive
                options.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
            });

            services.RegisterApiVersioningComponents();
            services.RegisterSearchComponents(Configuration);

            services.AddAuthorization();
            // The XML documentation file name comes from the running assembly, so an assembly
            // named Foo is paired with Foo.xml.
            services.RegisterSwaggerServiceComponents(Configuration, Assembly.GetExecutingAssembly().GetName().Name + ".xml");
            services.RegisterLoggingComponents(Configuration);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHttpContextAccessor contextAccessor)
        {
            // The developer exception page is added first and only in development, so it wraps
            // every middleware registered after it.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            app.UseHttpsRedirection();
            app.UseSwaggerConfig(Configuration);
            app.UseFrameworkLogging(Configuration, contextAccessor);
            app.UseCommonConfig();
            // Endpoints are mapped last; middleware runs per request in the order added here, so
            // everything above sees a request before a controller does.
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
