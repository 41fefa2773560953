using Microsoft.Graph;
using Microsoft.Identity.Web;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Evmeto.AutomationPortal.Api.Permission;

/// <summary>
/// Supplies the <see cref="GraphServiceClient" /> with a token for the signed-in user, acquired on
/// their behalf for the scopes of the MicrosoftGraphAPI section.
/// </summary>
public class GraphTokenProvider(ITokenAcquisition tokenAcquisition, IEnumerable<string> scopes) : IAccessTokenProvider
{
    public AllowedHostsValidator AllowedHostsValidator { get; } = new();

    public async Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object>? additionalAuthenticationContext = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await tokenAcquisition.GetAccessTokenForUserAsync(scopes);
        }
        catch (Exception exception)
        {
            // A failed sign-in surfaces as a Graph failure with the cause inside, as GraphClient expects.
            throw new ServiceException(exception.Message, exception);
        }
    }

    /// <summary>
    /// Builds the client from MicrosoftGraphAPI:BaseUrl and MicrosoftGraphAPI:Scopes (a list, or
    /// one space-separated string).
    /// </summary>
    public static GraphServiceClient CreateClient(IServiceProvider services, IConfigurationSection section)
    {
        var scopes = section.GetSection("Scopes").GetChildren().Select(x => x.Value!).ToArray();
        if (scopes.Length == 0)
        {
            scopes = section["Scopes"]!.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        var provider = new GraphTokenProvider(services.GetRequiredService<ITokenAcquisition>(), scopes);
        return new GraphServiceClient(new BaseBearerTokenAuthenticationProvider(provider),
            section["BaseUrl"]);
    }
}
