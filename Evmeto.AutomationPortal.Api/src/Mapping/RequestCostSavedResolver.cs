/*
 * Exposes a request's cost saved only to administrators and developers, the same rule used for
 * offerings; all other callers receive 0.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Mapping;

public class RequestCostSavedResolver : IValueResolver<Request, object, decimal>
{
    private readonly IPermissionSvc _permissionSvc;

    public RequestCostSavedResolver(IPermissionSvc permissionSvc)
    {
        EnsureThat.Ensure.That(permissionSvc).IsNotNull();
        _permissionSvc = permissionSvc;
    }

    public decimal Resolve(Request source, object destination, decimal destMember, ResolutionContext context)
    {
        EnsureThat.Ensure.That(source).IsNotNull();

        // The check depends only on the permission service's view of the caller, not on the
        // request, so every request is masked alike for one caller.
        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
        {
            return 0;
        }

        return source.CostSaved;
    }
}
