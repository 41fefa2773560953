using System.Security.Claims;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Microsoft.AspNetCore.Authentication;

namespace Evmeto.AutomationPortal.Api.Permission;

/// <summary>
/// Claims transformation for on-premises Windows Base User Services authentication.
/// Enriches the principal with Automation Portal role claims by checking group memberships
/// against configured admin, dev, operator, and reporting groups.
/// </summary>
public class OnPremAdClaimsTransformation : IClaimsTransformation
{
    private readonly IPermissionSvc _permissionSvc;
    private readonly IConfigSettingsRepository _configSettingsRepository;

    /// <summary>
    /// Marker claim that makes the transformation idempotent. ASP.NET Core can call TransformAsync
    /// more than once per request, and without this marker the role identity would be added again.
    /// </summary>
    private const string TransformedClaimType = "https://automationportal/onpremad-transformed";
    private const string AdministratorRole = "administrator";
    private const string DeveloperRole = "developer";
    private const string OperatorRole = "operator";
    private const string ReporterRole = "reporting";

    /// <summary>
    /// Initializes a new instance of the <see cref="OnPremAdClaimsTransformation"/> class.
    /// </summary>
    /// <param name="permissionSvc">The permission service used to query group memberships.</param>
    /// <param name="configSettingsRepository">The repository used to retrieve admin, dev, operator, and reporting group configuration.</param>
    public OnPremAdClaimsTransformation(
        IPermissionSvc permissionSvc,
        IConfigSettingsRepository configSettingsRepository)
    {
        _permissionSvc = permissionSvc;
        _configSettingsRepository = configSettingsRepository;
    }

    /// <summary>
    /// Transforms the claims principal by querying the user's Windows security groups 
    /// and mapping them to Automation Portal roles based on configured group settings.
    /// </summary>
    /// <param name="principal">The principal to transform.</param>
    /// <returns>The transformed principal with added role claims.</returns>
    public async Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
    {
        // Unauthenticated principals are returned without a directory lookup and without the
        // marker.
        if (principal.HasClaim(TransformedClaimType, "true") || principal.Identity?.IsAuthenticated != true)
        {
            return principal;
        }

        var userGroups = await _permissionSvc.GetUserSecurityGroupsAsync(principal);

        // The group settings are read again on every transformation, so a configuration change
        // takes effect on the next request.
        var config = (await _configSettingsRepository.GetConfigSettings()).Resource;
        var adminGroups = config.AdminGroup;
        var devGroups = config.DevGroup;
        var operatorGroups = config.OperatorGroup;
        var reportingGroups = config.ReportingGroup;

        // The marker goes into the same new identity as the roles, so a principal with the marker
        // always carries its role claims too.
        List<Claim> claims = [new(TransformedClaimType, "true")];

        // The checks are independent, so a user in several configured groups receives several
        // roles.
        if (IsUserInGroups(userGroups, adminGroups))
        {
            claims.Add(new Claim(
                "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                AdministratorRole));
        }

        if (IsUserInGroups(userGroups, devGroups))
        {
            claims.Add(new Claim(
                "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                DeveloperRole));
        }

        if (IsUserInGroups(userGroups, operatorGroups))
        {
            claims.Add(new Claim(
                "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                OperatorRole));
        }

        if (IsUserInGroups(userGroups, reportingGroups))
        {
            claims.Add(new Claim(
                "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                ReporterRole));
        }

        // The roles are added as a separate identity; the authenticated Windows identity is left
        // unchanged.
        principal.AddIdentity(new ClaimsIdentity(claims, "OnPremAdRoles"));
        return principal;
    }

    /// <summary>
    /// Checks if the user's security groups match any of the configured group names.
    /// Configured groups are separated by semicolons and matching is case-insensitive.
    /// </summary>
    /// <param name="userGroups">The security groups the user belongs to.</param>
    /// <param name="configuredGroups">The semicolon-separated configured group names.</param>
    /// <returns>True if the user belongs to any of the configured groups.</returns>
    private static bool IsUserInGroups(List<string> userGroups, string? configuredGroups)
    {
        if (string.IsNullOrEmpty(configuredGroups))
        {
            return false;
        }

        // For example, " Admins ; Ops;;" gives ["Admins", "Ops"]; matching is by exact,
        // case-insensitive name, not by substring.
        return configuredGroups
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(g => userGroups.Contains(g, StringComparer.OrdinalIgnoreCase));
    }
}
