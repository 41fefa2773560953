/*
 * Holds a token endpoint's JSON reply, binding the snake_case access_token and expires_in fields.
 */
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Permission;

public class TokenResponse
{
    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }
}
