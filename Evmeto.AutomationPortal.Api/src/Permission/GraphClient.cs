using System.Globalization;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using Flurl.Http;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Identity.Web;
using Microsoft.Kiota.Abstractions;

namespace Evmeto.AutomationPortal.Api.Permission;

/// <summary>
/// Represents a client for accessing Microsoft Entra ID (Azure AD) Graph API operations.
/// Provides typed access to Microsoft Graph service for group and user lookup.
/// </summary>
public class GraphClient : IDirectoryClient
{
    private readonly GraphServiceClient _graphServiceClient;
    private readonly ILogger _logger;
    private readonly IConfiguration _configuration;
    private readonly ITokenAcquisition _tokenAcquisition;
    private readonly IMemoryCache _cache;
    /// <summary>
    /// Upper bound on attempts, so the loop makes at most five calls and sleeps at most four times
    /// (2, 4, 8 and 16 seconds, 30 seconds in all) before the last failure is rethrown.
    /// </summary>
    private const int MaxTryCount = 5;
    /// <summary>
    /// Matched case-insensitively against each message in the exception chain; a match ends
    /// retrying at once, because repeating the call with the same token would fail the same way.
    /// </summary>
    private const string ExpiredTokenErrorCode = "AADSTS500133";

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphClient" /> class with the specified Graph service client and
    /// logger.
    /// </summary>
    /// <param name="graphServiceClient">The client used to access Microsoft Graph API operations.</param>
    /// <param name="logger">The logger used for diagnostic and error reporting for this client.</param>
    public GraphClient(
        GraphServiceClient graphServiceClient,
        ILogger<GraphClient> logger,
        IConfiguration configuration,
        ITokenAcquisition tokenAcquisition,
        IMemoryCache cache)
    {
        _graphServiceClient = graphServiceClient;
        _logger = logger;
        _configuration = configuration;
        _tokenAcquisition = tokenAcquisition;
        _cache = cache;
    }

    /// <summary>
    /// Retrieves a list of all group names that the signed-in user is transitively a member of,
    /// including groups inherited through nested group membership.
    /// The <paramref name="principal"/> parameter is ignored by this implementation, as it uses the app's built-in authentication context to query Microsoft Graph.
    /// </summary>
    /// <param name="principal">Not used.</param>
    /// <returns>A list of group names the user is a transitive member of.</returns>
    public async Task<List<string>> GetAllTransitiveMemberOf(ClaimsPrincipal? principal = null)
    {
        // Starts at 1 so the logged attempt number and the backoff exponent both count from the
        // first call.
        var currentTry = 1;
        while (true)
        {
            try
            {
                _logger.LogInformation("Attempting to retrieve transitive member groups. Attempt {CurrentTry} of {MaxTryCount}", currentTry, MaxTryCount);
                return await TryGetAllTransitiveMemberOf();
            }
            catch (ApiException serviceException)
            {
                var errorMessage = string.Format(CultureInfo.InvariantCulture, Resources.GraphClientGroupError, serviceException.Message);
                _logger.LogError(serviceException, errorMessage);
                // Checked before the retry limit, so an expired token raises TokenExpiredException
                // on the first attempt instead of being retried.
                if (IsTokenExpired(serviceException, out var exceptionMessages))
                {
                    errorMessage = string.Format(CultureInfo.InvariantCulture, Resources.GraphClientGroupError, "Token expired");
                    // The summary message goes first, followed by the messages of the exception
                    // chain from outermost to innermost.
                    exceptionMessages.Insert(0, errorMessage);
                    throw new TokenExpiredException(exceptionMessages);
                }

                // Only other service failures reach this point; once the fifth attempt fails, the
                // original exception is rethrown with its stack trace intact.
                if (currentTry >= MaxTryCount)
                {
                    throw;
                }

                // Exponential backoff: after attempt 1 the wait is 2^1 = 2 seconds, after attempt
                // 4 it is 2^4 = 16 seconds.
                var waitTime = Math.Pow(2, currentTry);
                // This blocks the calling thread for the whole wait rather than yielding it.
                Thread.Sleep(TimeSpan.FromSeconds(waitTime));
                currentTry++;
            }
        }
    }

    /// <summary>
    /// Retrieves the set of directory groups accessible from Microsoft Graph, filtered and paginated according to the
    /// specified criteria.
    /// </summary>
    /// <param name="nextLink">The URL of the next page of results to retrieve. If null or empty, the first page is returned.</param>
    /// <param name="search">A search string used to filter groups by name or description. If null or empty, no filtering is applied.</param>
    /// <param name="pageSize">The maximum number of groups to retrieve per page. Must be zero or a positive integer.</param>
    /// <returns>An OdataQueryResult containing the list of groups and pagination information.</returns>
    public async Task<OdataQueryResult<UserGroup>> GetGroups(string? nextLink, string? search, int pageSize)
    {
        try
        {
            _logger.LogInformation("Attempting to retrieve groups.");

            // Unlike GetAllTransitiveMemberOf, a failure here is never retried; it is logged,
            // turned into TokenExpiredException if the token expired, and otherwise rethrown.
            return await TryGetGroups(nextLink, search, pageSize);
        }
        catch (ApiException serviceException)
        {
            var errorMessage = string.Format(CultureInfo.InvariantCulture, Resources.GraphClientGroupError, serviceException.Message);
            _logger.LogError(serviceException, errorMessage);
            if (IsTokenExpired(serviceException, out var exceptionMessages))
            {
                errorMessage = string.Format(CultureInfo.InvariantCulture, Resources.GraphClientGroupError, "Token expired");
                exceptionMessages.Insert(0, errorMessage);
                throw new TokenExpiredException(exceptionMessages);
            }

            throw;
        }
    }

    /// <summary>
    /// Retrieves the number of users in the directory.
    /// </summary>
    /// <returns>The count of users.</returns>
    public int GetUserCount()
    {
        // The count is shared by all callers for 24 hours. A parse failure caches 0 for that whole
        // period, while a thrown HTTP error leaves nothing cached, so the next call tries again.
        return _cache.GetOrCreate("GraphClient_UserCount", entry =>
        {
            entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(24);
            try
            {
                _logger.LogInformation("Attempting to retrieve user count.");

                // We cannot use _graphServiceClient.Users.Count because the .GetAsync() request
                // does not provide a value in .Resource (always 0). Instead the count is requested
                // directly as a plain text response, sending the ConsistencyLevel header via Flurl.
                // Only enabled users with at least one assigned license are counted.
                var baseUrl = _configuration.GetValue<string>("MicrosoftGraphAPI:BaseUrl")?.TrimEnd('/');
                var uri = new Uri(baseUrl!);
                var scope = uri.GetLeftPart(UriPartial.Authority) + "/.default";
                // The token request and the HTTP call below are awaited synchronously, because
                // GetOrCreate takes a synchronous factory.
                var token = _tokenAcquisition.GetAccessTokenForAppAsync(scope).GetAwaiter().GetResult();
                // Graph requires the ConsistencyLevel: eventual header for $count and for
                // filtering on assignedLicenses/$count; the response body is a bare number.
                var response = (baseUrl + "/users/$count?$filter=assignedLicenses/$count ne 0 and accountEnabled eq true")
                    .WithOAuthBearerToken(token)
                    .WithHeaders(new { ConsistencyLevel = "eventual" })
                    .GetStringAsync()
                    .GetAwaiter()
                    .GetResult();
                // Any body that is not a plain integer, including an empty one, is logged and
                // counted as 0 rather than thrown.
                if (!int.TryParse(response, out var count))
                {
                    var errorMessage = string.Format(CultureInfo.InvariantCulture, "Failed to parse user count response. Value: '{0}'", response);
                    _logger.LogWarning(errorMessage);
                    return 0;
                }

                return count;
            }
            catch (Flurl.Http.FlurlHttpException flurlException)
            {
                var errorMessage = string.Format(CultureInfo.InvariantCulture, "Failed to retrieve user count: {0}", flurlException.Message);
                _logger.LogError(flurlException, errorMessage);
                throw;
            }
        })!;
    }

    /// <summary>
    /// Retrieves the display name and email address of the currently signed-in user.
    /// </summary>
    /// <returns>
    /// A tuple containing the signed-in user's display name and email address.
    /// </returns>
    public async Task<(string DisplayName, string EmailAddress)> GetCurrentUserInfoAsync()
    {
        try
        {
            _logger.LogInformation("Attempting to retrieve current user information.");
            var user = await _graphServiceClient.Me
                .GetAsync(r => r.QueryParameters.Select = ["displayName", "mail", "userPrincipalName"]);
            // Falls back to the user principal name when the mail attribute is empty. The
            // null-forgiving operator suppresses the compiler warning, so either value can still
            // be null at runtime.
            return (user!.DisplayName, user.Mail ?? user.UserPrincipalName)!;
        }
        catch (ApiException serviceException)
        {
            _logger.LogError(serviceException, "Failed to retrieve current user information.");
            throw;
        }
    }

    /// <summary>
    /// Asynchronously retrieves all group names that the signed-in user is a transitive member of, using the Microsoft Graph API.
    /// </summary>
    /// <remarks>This method queries Microsoft Graph for all transitive group memberships of the signed-in user, paging through results as necessary. Group names are extracted from the returned group objects.</remarks>
    /// <returns>A list of group names representing all groups the signed-in user is a transitive member of. The list is empty if the user is not a member of any groups.</returns>
    private async Task<List<string>> TryGetAllTransitiveMemberOf()
    {
        List<string> names = [];
        // TransitiveMemberOf also returns non-group objects such as directory roles; the OfType
        // filter keeps only Group entries.
        var allResults = await _graphServiceClient.Me.TransitiveMemberOf.GetAsync();

        names.AddRange(
            allResults!.Value!
                .OfType<Group>()
                .Select(x => x.DisplayName)
                .Where(name => !string.IsNullOrEmpty(name)));

        // Follows every page until Graph returns no next page, so the full membership is returned
        // rather than only the first page.
        while (allResults.OdataNextLink != null)
        {
            allResults = await _graphServiceClient.Me.TransitiveMemberOf.WithUrl(allResults.OdataNextLink).GetAsync();

            names.AddRange(
                allResults!.Value!
                    .OfType<Group>()
                    .Select(x => x.DisplayName)
                    .Where(name => !string.IsNullOrEmpty(name)));
        }

        return names;
    }

    /// <summary>
    /// Retrieves a paginated list of groups from Microsoft Graph, optionally filtered by a search term, and returns the results as a domain query result.
    /// </summary>
    /// <remarks>If a nextLink is provided, the method retrieves the next page of results. If search is specified, only groups matching the search term in display name or description are returned. The result includes group properties such as DisplayName, Description, and Id, excluding groups without a DisplayName.</remarks>
    /// <param name="nextLink">Optional link to the next page of results from a prior query. If specified, other parameters are ignored.</param>
    /// <param name="search">Optional search term to filter groups by display name or description. If null or empty, no filtering is applied.</param>
    /// <param name="pageSize">The maximum number of groups to retrieve per page. Must be a positive integer.</param>
    /// <returns>An OdataQueryResult containing a list of matching groups, pagination information, and the total count if available.</returns>
    private async Task<OdataQueryResult<UserGroup>> TryGetGroups(string? nextLink, string? search, int pageSize)
    {
        // A continuation link already carries the search, count and page size of the first
        // request, so search and pageSize are ignored here.
        if (!string.IsNullOrEmpty(nextLink))
        {
            var groupsPage = await _graphServiceClient.Groups.WithUrl(nextLink).GetAsync();
            return CreateResult(groupsPage!);
        }

        var page = await _graphServiceClient.Groups.GetAsync(request =>
        {
            // $count=true asks Graph to include @odata.count, which CreateResult reads as TotalCount.
            request.QueryParameters.Count = true;
            if (!string.IsNullOrEmpty(search))
            {
                // Doubles each backslash so it reaches Graph escaped inside the quoted $search term.
                // The request builder percent-encodes the quotes and colon.
                search = search.Replace("\\", "\\\\"); // Backslashes are also invalid characters in the $search param and need to be escaped
                request.QueryParameters.Search = $"\"displayName:{search}\" OR \"description:{search}\"";
            }

            request.QueryParameters.Top = pageSize;
            request.QueryParameters.Select = ["displayName", "description", "id"];
            // Graph accepts $search and $count on groups only together with this header.
            request.Headers.Add("ConsistencyLevel", "eventual");
        });
        return CreateResult(page!);
    }

    /// <summary>
    /// Determines the URL for the next page of results from graph.
    /// </summary>
    /// <param name="page">Contains the query options to build the next page link.</param>
    /// <returns>The next page URL, or an empty string if there is no further page.</returns>
    private string GetNextLink(GroupCollectionResponse page)
    {
        // Graph's next link is a full URL that the caller can pass back unchanged as nextLink.
        return page.OdataNextLink ?? string.Empty;
    }

    /// <summary>
    /// Converts a collection page of graph groups to an odata query result
    /// </summary>
    /// <param name="page">The page of data to convert.</param>
    /// <returns>An odata query result of a collection of user groups</returns>
    private OdataQueryResult<UserGroup> CreateResult(GroupCollectionResponse page)
    {
        // The count is present only when the request asked for $count; when it is missing,
        // TotalCount comes out as null.
        var groups = page.Value!.Select(
                            x => new UserGroup
                            {
                                Description = x.Description,
                                DisplayName = x.DisplayName,
                                Id = x.Id
                            })
                        .Where(x => !string.IsNullOrEmpty(x.DisplayName))
                        .ToList();
        return new OdataQueryResult<UserGroup>
        {
            NextLink = GetNextLink(page),
            Items = groups,
            Count = groups.Count,
            TotalCount = (int?)page.OdataCount
        };
    }

    private static bool IsTokenExpired(Exception exception, out List<string> errorMessages)
    {
        var exc = exception;
        errorMessages = [];
        // Walks the whole InnerException chain and collects every message up to and including the
        // matching one.
        while (exc is not null)
        {
            errorMessages.Add(exc.Message);

            if (exc.Message.Contains(ExpiredTokenErrorCode, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            exc = exc.InnerException;
        }

        return false;
    }

    public class TokenResponse
    {
        [JsonPropertyName("access_token")]
        public string? AccessToken { get; set; }

        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
