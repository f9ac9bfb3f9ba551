// Stand-in for the GALREVAN framework libraries: only the members that this service calls.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Entities;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace GALREVAN.Framework.ApiUtils
{
    public static class ApiUtilsExtensions
    {
        public static IConfigurationBuilder CreateDefaultConfigurationBuilder(this IConfigurationBuilder builder, IHostEnvironment env)
            => builder.SetBasePath(env.ContentRootPath)
                .AddJsonFile("appsettings.json", optional: true)
                .AddJsonFile($"appsettings.{env.EnvironmentName}.json", optional: true);

        public static IConfigurationBuilder CreateDefaultConfigurationBuilder(this IHostEnvironment env)
            => new ConfigurationBuilder().CreateDefaultConfigurationBuilder(env).AddEnvironmentVariables();

        public static void RegisterCommonServiceComponents(this IServiceCollection services, IConfiguration configuration)
            => services.AddHttpContextAccessor().AddSingleton<IHttpRequestHelper, HttpRequestHelper>();

        public static void RegisterApiVersioningComponents(this IServiceCollection services)
            => services.AddApiVersioning();

        public static void RegisterSwaggerServiceComponents(this IServiceCollection services, IConfiguration configuration, string xmlFile)
            => services.AddSwaggerGen(options => options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, xmlFile)));

        public static void UseSwaggerConfig(this IApplicationBuilder app, IConfiguration configuration)
            => app.UseSwagger().UseSwaggerUI();

        public static void UseCommonConfig(this IApplicationBuilder app)
            => app.UseRouting();
    }
}

namespace GALREVAN.Framework.Cache.Integrations
{
    public static class CacheExtensions
    {
        public static void RegisterCacheComponents(this IServiceCollection services, IConfiguration configuration)
            => services.AddDistributedMemoryCache();
    }
}

namespace GALREVAN.Framework.LoggingConfiguration
{
    public static class LoggingConfigurationExtensions
    {
        public static IConfigurationBuilder AddLogging(this IConfigurationBuilder builder)
            => builder.AddJsonFile("logging.json", optional: true);
    }
}

namespace GALREVAN.Framework.Logging.Business
{
    using Serilog;

    public static class LoggingExtensions
    {
        public static void RegisterLoggingComponents(this IServiceCollection services, IConfiguration configuration)
            => services.AddSerilog();

        public static void UseFrameworkLogging(this IApplicationBuilder app, IConfiguration configuration, IHttpContextAccessor contextAccessor)
            => app.UseSerilogRequestLogging();
    }
}

namespace GALREVAN.Framework.ApiUtils.Responses
{
    public class ResponseObject<T>
    {
        public T Data { get; set; }
        public string Message { get; set; }
    }
}

namespace GALREVAN.Framework.ApiUtils.Utils
{
    public interface IHttpRequestHelper
    {
        Guid? GetApplicationId();
    }

    public class HttpRequestHelper : IHttpRequestHelper
    {
        private readonly IHttpContextAccessor _contextAccessor;

        public HttpRequestHelper(IHttpContextAccessor contextAccessor)
        {
            _contextAccessor = contextAccessor;
        }

        public Guid? GetApplicationId()
        {
            var request = _contextAccessor.HttpContext.Request;
            string value = request.Headers["ApplicationId"];
            return Guid.TryParse(value ?? request.Query["applicationId"], out var id) ? id : null;
        }
    }

    public static class AutoMapperUtils
    {
        public static TDestination AutoMap<TSource, TDestination>(TSource source)
            => JsonSerializer.Deserialize<TDestination>(JsonSerializer.Serialize(source));
    }
}

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    public abstract class ApiControllerBase : ControllerBase
    {
        private readonly IHttpRequestHelper _httpRequestHelper;
        private readonly ILogger _logger;

        protected ApiControllerBase(IHttpRequestHelper httpRequestHelper, ILogger logger)
        {
            _httpRequestHelper = httpRequestHelper;
            _logger = logger;
        }

        protected async Task<IActionResult> ExecuteFunction<T>(Func<Guid?, Task<T>> function)
        {
            try
            {
                return Ok(new ResponseObject<T> { Data = await function(_httpRequestHelper.GetApplicationId()) });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                return StatusCode(ex is ArgumentException ? 400 : 500, new ResponseObject<T> { Message = ex.Message });
            }
        }
    }
}

namespace GALREVAN.Framework.ApiUtils.Authentication
{
    public class PermissionJWTAttribute : Attribute, IAuthorizationFilter
    {
        private readonly int _permission;

        public PermissionJWTAttribute(int permission)
        {
            _permission = permission;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var key = context.HttpContext.RequestServices.GetRequiredService<IConfiguration>()["Jwt:Key"];
            var parameters = new TokenValidationParameters { ValidateIssuer = false, ValidateAudience = false, IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)) };
            try
            {
                var user = new JwtSecurityTokenHandler().ValidateToken(context.HttpContext.Request.Headers.Authorization.ToString().Replace("Bearer ", ""), parameters, out _);
                if (!user.HasClaim("permissions", _permission.ToString()))
                {
                    context.Result = new StatusCodeResult(403);
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is SecurityTokenException)
            {
                context.Result = new UnauthorizedResult();
            }
        }
    }
}

namespace GALREVAN.Framework.Entities
{
    public class ACLObject
    {
        [JsonExtensionData]
        public Dictionary<string, JsonElement> Values { get; set; }
    }

    public class LabelsObj
    {
        [JsonExtensionData]
        public Dictionary<string, JsonElement> Values { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Interfaces
{
    public interface ILabelObjectsEntity
    {
        List<LabelsObj>? LabelsObjs { get; set; }
    }
}

namespace GALREVAN.Framework.Common
{
}
