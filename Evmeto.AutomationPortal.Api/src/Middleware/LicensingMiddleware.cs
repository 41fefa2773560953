/*
 * Checks the stored license against the directory's user count before letting a request continue,
 * except for a few fixed paths. Invoke gets its scoped services per request, reads the license
 * from the config settings repository, and passes it with the user count to the validator. Any
 * exception in that sequence ends the request with a 403 JSON error instead of calling the next
 * delegate. The request body is buffered up front and rewound to the start before the next
 * delegate runs.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.Management.Common.DotNet.Licensing.Validator;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Middleware
{
    /// <summary>
    /// Middleware class for request license .
    /// </summary>
    public class LicensingMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ILogger _logger;

        /// <summary>
        /// Exact paths, in lower case, that skip the license check; a request path must match one
        /// of them in full.
        /// </summary>
        private static readonly List<string> WhiteList =
        [
            "/v2/license",
            "/v2/settings",
            "/v2/auth/me"
        ];

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="next"><see cref="RequestDelegate"/> for response</param>
        /// <param name="logger">logger</param>
        public LicensingMiddleware( RequestDelegate next, ILogger<LicensingMiddleware> logger )
        {
            _next = next;
            _logger = logger;
        }

        /// <summary>
        /// Validates the license and invokes the next <see cref="RequestDelegate"/>
        /// </summary>
        /// <param name="httpContext"><see cref="HttpContext"/></param>
        /// <param name="licenseSvc"><see cref="ILicenseSvc"/></param>
        /// <param name="configSettingsRepository"><see cref="IConfigSettingsRepository"/></param>
        /// <param name="configuration"><see cref="IConfiguration"/></param>
        /// <param name="licenseValidator"><see cref="IPortalLicenseValidator"/></param>
        /// <param name="directoryClient"><see cref="IDirectoryClient"/></param>
        /// <returns>task</returns>
        public async Task Invoke(HttpContext httpContext,
            ILicenseSvc licenseSvc,
            IConfigSettingsRepository configSettingsRepository,
            IConfiguration configuration,
            IPortalLicenseValidator licenseValidator,
            IDirectoryClient directoryClient)
        {
            // Buffering makes the body seekable, which the seek to the start before calling next
            // depends on.
            httpContext.Request.EnableBuffering();

            // The path is lower-cased before comparing, so "/V2/Auth/Me" matches "/v2/auth/me";
            // the query string is not part of Path.
            if ( !WhiteList.Contains( httpContext.Request.Path.ToString().ToLower() ) )
            {
                try
                {
                    var settings = await configSettingsRepository.GetConfigSettings();
                    var licenseString = settings.Resource.License;

                    // A missing or empty license is raised as a LicensingException so it gets the
                    // same formatted message as a failed validation.
                    if ( string.IsNullOrEmpty( licenseString ) )
                    {
                        throw new Management.Common.DotNet.Exception.LicensingException( "No license found." );
                    }

                    var userCount = directoryClient.GetUserCount();

                    // A LicensingException thrown here gets the message wrapped in the
                    // Resources.LicensingError format; any other exception's message is sent
                    // unchanged.
                    licenseValidator.Validate( licenseString, userCount );
                }
                catch (Management.Common.DotNet.Exception.LicensingException ex)
                {
                    await RespondWithAnError(httpContext, string.Format(Resources.LicensingError, ex.Message));
                    // Returning without calling _next stops the pipeline, so only the error body
                    // is sent.
                    return;
                }
                catch (Exception ex)
                {
                    await RespondWithAnError(httpContext, ex.Message);
                    return;
                }
            }

            httpContext.Request.Body.Seek(0, System.IO.SeekOrigin.Begin);

            await _next( httpContext );
        }

        /// <summary>
        /// Logs the message, clears any buffered response, and writes an ErrorResource as JSON with
        /// status 403.
        /// </summary>
        private async Task RespondWithAnError(HttpContext context, string errorMessge)
        {
            _logger.LogError( errorMessge );

            context.Response.Clear();
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.StatusCode = StatusCodes.Status403Forbidden;

            var errorResource = new ErrorResource( errorMessge );

            await context.Response.WriteAsync( JsonSerializer.Serialize( errorResource ) );
        }
    }
}
