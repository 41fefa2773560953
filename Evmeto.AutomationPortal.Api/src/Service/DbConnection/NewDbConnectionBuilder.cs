/*
 * Maps a create request to a new DatabaseConnection and stamps it. Created and Updated share one
 * UTC instant, Deleted starts false, and Owner is the current user's name from the permission
 * service. The entity is only built here, not added or saved.
 */
using System;
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.DbConnection
{
    /// <summary>
    /// Turns a create request into a database connection owned by the calling user.
    /// </summary>
    public class NewDbConnectionBuilder
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly IMapper _mapper;

        public NewDbConnectionBuilder(IPermissionSvc permissionSvc, IMapper mapper)
        {
            _permissionSvc = permissionSvc;
            _mapper = mapper;
        }

        public Common.Domain.Model.DatabaseConnection BuildDatabaseConnectionForCreate(NewDbConnectionResource dbConnectionResource)
        {
            var now = DateTime.UtcNow;
            var databaseConnection = _mapper.Map<NewDbConnectionResource, Common.Domain.Model.DatabaseConnection>(dbConnectionResource);
            databaseConnection.Created = now;
            databaseConnection.Updated = now;
            databaseConnection.Deleted = false;
            // Owner always comes from the caller, so any value the mapping set is replaced.
            databaseConnection.Owner = _permissionSvc.GetUserName();

            return databaseConnection;
        }
    }
}
