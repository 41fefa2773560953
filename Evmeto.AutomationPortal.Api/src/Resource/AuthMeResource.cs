using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Resource describing the authenticated user
/// </summary>
public class AuthMeResource
{
    /// <summary>
    ///     Gets or Sets the user's display name
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    ///     Gets or Sets the user's email address
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    ///     Gets or Sets the username
    /// </summary>
    public string Username { get; set; }

    /// <summary>Roles taken from the user's role claims.</summary>
    public IEnumerable<string> Roles { get; set; }
}
