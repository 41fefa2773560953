/*
 * Defines configuration key paths and mode values for authentication; the keys use the colon
 * separator of .NET configuration, so each names a nested setting, such as TenantId inside EntraId
 * inside Authentication.
 */
#pragma warning disable CS1591
namespace Evmeto.AutomationPortal.Api.Domain;
public static class Constants
{
	public static class Authentication
	{
		/// <summary>
		/// EntraIdMode and WindowsAuthMode are the two mode values defined for this key.
		/// </summary>
		public const string ModeConfigKey = "Authentication:Mode";
		public const string EntraIdMode = "EntraId";
		public const string WindowsAuthMode = "WindowsAuth";

		public const string EntraIdConfigSection = "Authentication:EntraId";
		public const string EntraIdTenantId = "Authentication:EntraId:TenantId";
		public const string EntraIdClientId = "Authentication:EntraId:ClientId";
		public const string EntraIdClientSecret = "Authentication:EntraId:ClientSecret";
		public const string EntraIdInstance = "Authentication:EntraId:Instance";

		public const string WindowsAuthDomain = "Authentication:WindowsAuth:Domain";

		public const string MicrosoftGraphApiSection = "MicrosoftGraphAPI";
		public const string MicrosoftGraphApiBaseUrl = "MicrosoftGraphAPI:BaseUrl";
	}
}
