/*
 * Serves one page of directory groups per call to administrators and developers. The public method
 * hands the work to the base class's Invoke together with the group error message. The private
 * method checks the query, checks the caller's role, asks the directory client for the page named
 * by NextLink with the given search and page size, and maps the result to the resource type.
 */
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Permission;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.User
{
    /// <summary>
    /// Lists directory groups for administrators and developers, one page per call, paged by the
    /// directory's next link.
    /// </summary>
    public class UserGroupSvc : SvcBase<UserGroupSvc>, IUserGroupSvc
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly IDirectoryClient _directoryClient;
        private readonly IMapper _mapper;

        public UserGroupSvc(IPermissionSvc permissionSvc, IDirectoryClient directoryClient, IMapper mapper, ILogger<UserGroupSvc> logger)
            : base(logger)
        {
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(directoryClient, nameof(directoryClient));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(logger, nameof(logger));

            _permissionSvc = permissionSvc;
            _directoryClient = directoryClient;
            _mapper = mapper;
        }

        public async Task<OdataQueryResultResource<UserGroupResource>> GetGroupsAsync(UserGroupQueryResource queryResource)
        {
            return await Invoke(async () => await GetAsync(queryResource), Resources.GraphClientGroupError);
        }

        private async Task<OdataQueryResultResource<UserGroupResource>> GetAsync(UserGroupQueryResource queryResource)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            // A page size of zero or less is rejected before any role check or directory call.
            EnsureArg.IsGt(queryResource.PageSize, 0, nameof(queryResource.PageSize));

            // Either role is enough; any other caller gets a ResourceForbiddenException naming the
            // UserGroup type.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(UserGroup)));
            }

            // The next link, search text and page size are passed to the directory client
            // unchanged.
            var groups = await _directoryClient.GetGroups(queryResource.NextLink, queryResource.Search, queryResource.PageSize);

            return _mapper.Map<OdataQueryResult<UserGroup>, OdataQueryResultResource<UserGroupResource>>(groups);
        }
    }
}
