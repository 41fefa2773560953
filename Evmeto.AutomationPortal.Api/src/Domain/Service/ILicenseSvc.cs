/*
 * Returns a LicenseResource chosen by a LicenseQueryResource.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface ILicenseSvc
{
    Task<ResultResource<LicenseResource>> GetLicenseAsync(LicenseQueryResource queryResource);
}
