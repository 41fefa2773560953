/*
 * Declares one call, GetMeAsync, which returns an AuthMeResource inside a ResultResource.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IAuthSvc
{
    Task<ResultResource<AuthMeResource>> GetMeAsync();
}
