/*
 * Configures Swagger generation and the Swagger UI. Generation adds bearer security only in Entra
 * ID mode and tags operations by group or controller, while the UI lists one document per
 * discovered API version.
 */
using Asp.Versioning.ApiExplorer;
using Microsoft.OpenApi.Models;

namespace Evmeto.AutomationPortal.Api.Extension
{
    public static class SwaggerServiceExtensions
    {
        public static void AddSwaggerDocumentation(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddSwaggerGen(c =>
            {
                if(configuration["Authentication:Mode"] == "EntraId")
                {
                    c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                    {
                        Type = SecuritySchemeType.Http,
                        Scheme = "bearer",
                        BearerFormat = "JWT",
                        Description = "Paste a valid JWT access token."
                    });

                    // The reference Id must equal the definition name "Bearer" for this
                    // requirement to attach that scheme to every operation.
                    c.AddSecurityRequirement(new OpenApiSecurityRequirement
                    {
                        {
                            new OpenApiSecurityScheme
                            {
                                Reference = new OpenApiReference
                                {
                                    Type = ReferenceType.SecurityScheme,
                                    Id = "Bearer"
                                }
                            },
                            Array.Empty<string>()
                        }
                    });
                }

                // An explicit group name wins, then the controller name. An endpoint with neither
                // aborts generation with an exception.
                c.TagActionsBy(api =>
                {
                    if (api.GroupName != null)
                    {
                        return new[] { api.GroupName };
                    }

                    if (api.ActionDescriptor is Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor controllerActionDescriptor)
                    {
                        return new[] { controllerActionDescriptor.ControllerName };
                    }

                    throw new InvalidOperationException("Unable to determine tag for endpoint.");
                });
                // Returning true puts every endpoint into every Swagger document, regardless of
                // its version group.
                c.DocInclusionPredicate((name, api) => true);
            });
        }

        public static void UseSwaggerDocumentation(this IApplicationBuilder app, IConfiguration configuration, IApiVersionDescriptionProvider provider)
        {
            app.UseSwagger();
            app.UseSwaggerUI(options =>
            {
                // build a swagger endpoint for each discovered API version
                foreach (var description in provider.ApiVersionDescriptions)
                {
                    // With group v1 this registers swagger/v1/swagger.json labelled V1. The path
                    // is relative, which matches the UI being served at the root through the empty
                    // RoutePrefix.
                    options.SwaggerEndpoint($"swagger/{description.GroupName}/swagger.json", description.GroupName.ToUpperInvariant());
                }

                options.DisplayRequestDuration();
                options.RoutePrefix = string.Empty;
            });
        }
    }
}
