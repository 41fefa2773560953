/*
 * Maps the OAuth-style token reply's access_token and expires_in JSON fields onto properties.
 */
using System.Text.Json.Serialization;

namespace Evmeto.Management.Common.DotNet.Licensing.Validator
{
    public class TokenResponse
    {

        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }

        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
