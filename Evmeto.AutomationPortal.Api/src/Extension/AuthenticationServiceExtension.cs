/*
 * Registers authentication and directory lookup services based on the Authentication:Mode setting.
 * It picks either Entra ID bearer tokens with a Microsoft Graph client, or Windows Negotiate with
 * an LDAP client and claims transformation.
 */
using System.Runtime.Versioning;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Permission;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.Identity.Web;

namespace Evmeto.AutomationPortal.Api.Extension
{
    /// <summary>
    /// Service registrar for the authentication mechanism in use.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class AuthenticationServiceExtension
    {
        public static void AddPortalAuthentication(this IServiceCollection services, IConfiguration configuration)
        {
            // The comparison is exact and case-sensitive. Any other value, or a missing key,
            // registers neither a scheme nor an IDirectoryClient.
            var authMethod = configuration["Authentication:Mode"];
            if (authMethod == "EntraId")
            {
                // Sign-in users with the Microsoft identity platform
                // This will lookup the settings from the Authentication:EntraId section of appsettings.json
                services.AddMicrosoftIdentityWebApiAuthentication(configuration, "Authentication:EntraId")
                        .EnableTokenAcquisitionToCallDownstreamApi()
                        .AddInMemoryTokenCaches();
                // The client comes from GraphTokenProvider.CreateClient, using the
                // MicrosoftGraphAPI section, and is created once per request scope.
                services.AddScoped(sp => GraphTokenProvider.CreateClient(sp, configuration.GetSection("MicrosoftGraphAPI")));

                services.AddScoped<IDirectoryClient, GraphClient>();
            }
            else if (authMethod == "WindowsAuth")
            {
                services.AddAuthentication(NegotiateDefaults.AuthenticationScheme).AddNegotiate();
                // Using the default policy as the fallback makes endpoints with no authorization
                // metadata require an authenticated user.
                services.AddAuthorization(options => options.FallbackPolicy = options.DefaultPolicy);

                services.AddScoped<IDirectoryClient, LdapClient>();
                services.AddScoped<IClaimsTransformation, OnPremAdClaimsTransformation>();
            }
        }
    }
}
