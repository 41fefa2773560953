/*
 * Exposes an offering's cost saved only to administrators and developers; every other caller sees
 * 0 in the mapped result.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Mapping;

public class OfferingCostSavedResolver : IValueResolver<Offering, object, decimal>
{
    private readonly IPermissionSvc _permissionSvc;

    public OfferingCostSavedResolver(IPermissionSvc permissionSvc)
    {
        EnsureThat.Ensure.That(permissionSvc).IsNotNull();
        _permissionSvc = permissionSvc;
    }

    public decimal Resolve(Offering source, object destination, decimal destMember, ResolutionContext context)
    {
        EnsureThat.Ensure.That(source).IsNotNull();

        // Hidden values become 0, so a client cannot tell a hidden figure from a real zero saving.
        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
        {
            return 0;
        }

        return source.CostSaved;
    }
}
