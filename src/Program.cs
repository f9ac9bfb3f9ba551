/*
 * Starts the web host with a console Serilog logger set up before anything else, so failures while
 * building or running the host are still recorded.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using GALREVAN.Framework.ApiUtils;
using Serilog;
using System;

namespace GALREVAN.SearchService.Apis
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Information)
                .Enrich.FromLogContext()
                .WriteTo.Console()
                .CreateLogger();

            try
            {
                Log.Information("Search is starting...");
                CreateHostBuilder(args).Build().Run();
            }
            catch (Exception ex)
            {
                // Any exception escaping Build or Run ends up here and is logged as fatal instead
                // of propagating out of Main.
                Log.Fatal(ex, "Error File: Host terminated unexpectedly");
            }
            finally
            {
                // Flushes buffered log events before the process exits, after both normal shutdown
                // and failure.
                Log.CloseAndFlush();
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration((hostingContext, config) =>
            {
                var env = hostingContext.HostingEnvironment;
                // Environment variables are added at the end of this chain, after the framework's
                // default configuration sources.
                config.CreateDefaultConfigurationBuilder(env)
                .AddEnvironmentVariables();
            })
                .ConfigureWebHostDefaults(webBuilder => webBuilder.UseStartup<Startup>());
    }
}
