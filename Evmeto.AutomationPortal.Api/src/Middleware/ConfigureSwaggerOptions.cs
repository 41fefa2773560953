using Asp.Versioning.ApiExplorer;
using AutoFilterer.Swagger;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Evmeto.AutomationPortal.Api.Middleware
{
    /// <summary>
    /// Configures the Swagger generation options.
    /// </summary>
    /// <remarks>This allows API versioning to define a Swagger document per API version after the
    /// <see cref="IApiVersionDescriptionProvider"/> service has been resolved from the service container.</remarks>
    public class ConfigureSwaggerOptions : IConfigureNamedOptions<SwaggerGenOptions>
    {
        private readonly IApiVersionDescriptionProvider _provider;

        public ConfigureSwaggerOptions( IApiVersionDescriptionProvider provider ) => _provider = provider;

        /// <inheritdoc />
        public void Configure( SwaggerGenOptions options )
        {
            options.UseAutoFiltererParameters();

            // One document per version, keyed by group name, so UI endpoints must use the same
            // names.
            foreach ( var description in _provider.ApiVersionDescriptions )
            {
                options.SwaggerDoc( description.GroupName, CreateVersionInfo( description ) );
            }
        }

        private static OpenApiInfo CreateVersionInfo( ApiVersionDescription description )
        {
            var info = new OpenApiInfo()
            {
                Title = "Evmeto Automation Portal API",
                Version = description.ApiVersion.ToString()
            };

            if ( description.IsDeprecated )
            {
                // Description starts null, so the result is this sentence with its leading space.
                info.Description += " This API version has been deprecated.";
            }

            return info;
        }

        /// <summary>
        /// The options name is ignored, so every named instance gets the same documents.
        /// </summary>
        public void Configure( string? name, SwaggerGenOptions options )
        {
            Configure( options );
        }
    }
}
