/*
 * Computes, during AutoMapper mapping, whether the current caller may approve a request: false
 * when its offering needs no approval, otherwise true for administrators or for authorized
 * approvers of that offering.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Mapping;

public class CanApproveRequestResolver : IValueResolver<Request, object, bool>
{
    private readonly IPermissionSvc _permissionSvc;

    public CanApproveRequestResolver(IPermissionSvc permissionSvc)
    {
        EnsureThat.Ensure.That(permissionSvc).IsNotNull();
        _permissionSvc = permissionSvc;
    }

    public bool Resolve(Request source, object destination, bool destMember, ResolutionContext context)
    {
        EnsureThat.Ensure.That(source).IsNotNull();
        EnsureThat.Ensure.That(source.Offering).IsNotNull();

        if (!source.Offering.RequiresApproval)
        {
            return false;
        }

        // The approver check runs only for non-administrators, and its task is waited on
        // synchronously because Resolve must return a plain bool.
        return _permissionSvc.IsAdministrator() || _permissionSvc.IsOfferingApproverAuthorizedAsync(source.Offering).Result;
    }
}
