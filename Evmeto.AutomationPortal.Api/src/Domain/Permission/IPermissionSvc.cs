/*
 * Declares authorization for the current user. It covers role checks, per-item checks for
 * offerings, requests and wiki items, and filters that trim offering or wiki item lists down to
 * the authorized ones.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Security.Claims;

namespace Evmeto.AutomationPortal.Api.Domain.Permission;

public interface IPermissionSvc
{
	bool IsAdministrator();
	bool IsDeveloper();
	bool IsReporter();
	/// <summary>
	/// The default groupType combines the AdSecurityGroup and Approval flags, so both group kinds
	/// are considered unless the caller narrows it; includeDeveloperRole defaults to true.
	/// </summary>
	Task<bool> IsOfferingAuthorizedAsync(Offering offering, OfferingGroupType groupType = OfferingGroupType.AdSecurityGroup | OfferingGroupType.Approval, bool includeDeveloperRole = true);
	Task<bool> IsOfferingApproverAuthorizedAsync(Offering offering);
	Task<bool> IsRequestAuthorizedAsync(Request request);
	Task<bool> IsWikiItemAuthorizedAsync(WikiItem wikiItem, bool includeDeveloperRole = true);
	Task<IEnumerable<Offering>> GetAuthorizedOfferingsAsync(IEnumerable<Offering> offerings, OfferingGroupType groupType = OfferingGroupType.AdSecurityGroup | OfferingGroupType.Approval, bool includeDeveloperRole = true);
	Task<IEnumerable<WikiItem>> GetAuthorizedWikiItemsAsync(IEnumerable<WikiItem> wikiItems, bool includeDeveloperRole = true);
	string GetUserName();
	Task<List<string>> GetUserSecurityGroupsAsync(ClaimsPrincipal? principal = null);
}
