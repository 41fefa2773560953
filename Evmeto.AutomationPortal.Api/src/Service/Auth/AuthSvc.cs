/*
 * Builds the current user's profile: display name and email come from a directory client, while
 * username and roles come from the claims of the current HTTP request. A token-expiry exception is
 * logged and returned as a token-expired result. Any other exception is logged and turned into a
 * result with a formatted message and the exception's stack trace.
 */
using System.Security.Claims;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.Auth;

/// <summary>
///     Auth service that uses Graph to get user information
/// </summary>
public class AuthSvc : IAuthSvc
{
    private const string CallbackScheme = "portal";
    private readonly IDirectoryClient _graphClient;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<AuthSvc> _logger;

    public AuthSvc(
        IDirectoryClient graphClient,
        IHttpContextAccessor httpContextAccessor,
        ILogger<AuthSvc> logger)
    {
        EnsureArg.IsNotNull(graphClient, nameof(graphClient));
        EnsureArg.IsNotNull(httpContextAccessor, nameof(httpContextAccessor));
        EnsureArg.IsNotNull(logger, nameof(logger));
        _graphClient = graphClient;
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
    }

    public async Task<ResultResource<AuthMeResource>> GetMeAsync()
    {
        try
        {
            // Awaited before the claims are read, so a failure here skips the claim lookup and
            // goes straight to the catch blocks.
            var (displayName, email) = await _graphClient.GetCurrentUserInfoAsync();

            var httpContext = _httpContextAccessor.HttpContext!;
            // Gives the first Name claim's value, or null when the user has none.
            var username = httpContext.User.FindFirstValue(ClaimTypes.Name);
            // Each role claim becomes one entry, duplicates included; a user with no role claims
            // gets an empty list.
            var roles = httpContext.User.Claims
                .Where(c => c.Type == ClaimTypes.Role)
                .Select(c => c.Value)
                .ToList();

            return new ResultResource<AuthMeResource>(new AuthMeResource
            {
                DisplayName = displayName,
                Email = email,
                Username = username,
                Roles = roles
            });
        }
        catch (TokenExpiredException exception)
        {
            // Must stay above the general catch, or token expiry would be handled as a generic
            // error.
            _logger.LogError(exception, "Token expired.");
            return new ResultResource<AuthMeResource>(exception);
        }
        catch (System.Exception exception)
        {
            var message = string.Format(Resources.GetCurrentUserInfoError, exception.Message);

            _logger.LogError(exception, message);
            return new ResultResource<AuthMeResource>(message, exception.StackTrace);
        }
    }
}
