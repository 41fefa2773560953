/*
 * Checks whether a requested state change on an existing request is allowed, and throws
 * PortalApiException with a formatted resource message when it is not. The constructor keeps the
 * current request and a permission service. ValidateRequestState first blocks moves between
 * Approved and Rejected, and moves from Closed into either of them. It then applies role rules:
 * administrators may set any state that passed those checks, and approvers of an offering that
 * requires approval may set only Approved, Rejected or Closed. Everyone else may only close.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.Request;

public class UpdateRequestValidator
{
    private readonly Common.Domain.Model.Request _request;
    private readonly IPermissionSvc _permissionSvc;
    /// <summary>
    /// Every state comparison uses InvariantCultureIgnoreCase, so "approved" or "APPROVED" match
    /// these constants too.
    /// </summary>
    private const string Approved = "Approved";
    private const string Rejected = "Rejected";
    private const string Closed = "Closed";

    public UpdateRequestValidator(Common.Domain.Model.Request request, IPermissionSvc permissionSvc)
    {
        EnsureThat.EnsureArg.IsNotNull(request, nameof(request));
        EnsureThat.EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));

        _request = request;
        _permissionSvc = permissionSvc;
    }


    public async Task ValidateRequestState(UpdateRequestResource updateRequest)
    {
        EnsureThat.EnsureArg.IsNotNull(updateRequest, nameof(updateRequest));
        EnsureThat.EnsureArg.IsNotNullOrWhiteSpace(updateRequest.State, nameof(updateRequest.State));

        // Transition checks run before the permission checks, so not even an administrator can
        // approve a rejected or closed request.
        if (updateRequest.State.Equals(Approved, StringComparison.InvariantCultureIgnoreCase))
        {
            if (_request.State.Equals(Rejected, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new PortalApiException(string.Format(Resources.StateNotPermittedWithReason, updateRequest.State, _request.Id, Rejected));
            }
            else if (_request.State.Equals(Closed, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new PortalApiException(string.Format(Resources.StateNotPermittedWithReason, updateRequest.State, _request.Id, Closed));
            }
        }
        else if (updateRequest.State.Equals(Rejected, StringComparison.InvariantCultureIgnoreCase))
        {

            if (_request.State.Equals(Approved, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new PortalApiException(string.Format(Resources.StateNotPermittedWithReason, updateRequest.State, _request.Id, Approved));
            }
            else if (_request.State.Equals(Closed, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new PortalApiException(string.Format(Resources.StateNotPermittedWithReason, updateRequest.State, _request.Id, Closed));
            }
        }

        // Administrators return here and skip the role rules, so they may also set states other
        // than the three constants.
        if (_permissionSvc.IsAdministrator())
        {
            return;
        }
        else if (_request.Offering.RequiresApproval)
        {
            // The approver lookup is only awaited when the offering requires approval.
            var isApprover = await _permissionSvc.IsOfferingApproverAuthorizedAsync(_request.Offering);
            if (isApprover)
            {
                if (!updateRequest.State.Equals(Approved, StringComparison.InvariantCultureIgnoreCase)
                    && !updateRequest.State.Equals(Rejected, StringComparison.InvariantCultureIgnoreCase)
                    && !updateRequest.State.Equals(Closed, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new PortalApiException(string.Format(Resources.StateNotPermitted, updateRequest.State, _request.Id));
                }
            }
            else if (!updateRequest.State.Equals(Closed, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new PortalApiException(string.Format(Resources.StateNotPermitted, updateRequest.State, _request.Id));
            }
        }
        else if (!updateRequest.State.Equals(Closed, StringComparison.InvariantCultureIgnoreCase))
        {
            throw new PortalApiException(string.Format(Resources.StateNotPermitted, updateRequest.State, _request.Id));
        }
    }
}
