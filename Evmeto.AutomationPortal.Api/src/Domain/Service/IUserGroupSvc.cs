/*
 * Declares one asynchronous call that lists user groups as an OData query result.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IUserGroupSvc
{
    Task<OdataQueryResultResource<UserGroupResource>> GetGroupsAsync(UserGroupQueryResource queryResource);
}
