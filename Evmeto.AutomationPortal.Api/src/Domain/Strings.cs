/*
 * Collects string constants used across the API. These are the web root portal name, a relative
 * path to the client project, and the query-string keys for paging, filtering and sorting,
 * together with the filter operator tokens.
 */
#pragma warning disable CS1591
namespace Evmeto.AutomationPortal.Api.Domain;
public static class Strings
{
	public const string WebRootPortalName = "EvmetoAutomationPortal";
	/// <summary>
	/// The verbatim string is a relative path, so the folder it names depends on the directory it
	/// is resolved against.
	/// </summary>
	public const string PortalClientPath = @"./../automation-portal-client";

	#region query-strings
	/// <summary>
	/// The paging keys are dotted names, so a request carries them as literal keys such as
	/// page.size and page.after.
	/// </summary>
	public const string PageSize = "page.size";
	public const string PageFirst = "page.first";
	public const string PageBefore = "page.before";
	public const string PageAfter = "page.after";
	public const string PageLast = "page.last";
	public const string Filter = "filter";
	public const string Limit = "limit";
	public const string Service = "service";
	/// <summary>
	/// The operator tokens run from eq through endsWith, followed by isNull and isNotNull, which
	/// take no comparison value.
	/// </summary>
	public const string Eq = "eq";
	public const string Ne = "ne";
	public const string Gt = "gt";
	public const string Lt = "lt";
	public const string Gte = "gte";
	public const string Lte = "lte";
	public const string Contains = "contains";
	public const string NotContains = "notContains";
	public const string StartsWith = "startsWith";
	public const string EndsWith = "endsWith";
	public const string IsNull = "isNull";
	public const string IsNotNull = "isNotNull";
	public const string Sort = "sort";
	public const string Descending = "descending";
	public const string MobileActive = "filter.mobile.active";
	public const string SecureData = "secureData";
	public const string Folder = "Folder";
	public const string IncludeLicense = "IncludeLicense";
	#endregion
}
