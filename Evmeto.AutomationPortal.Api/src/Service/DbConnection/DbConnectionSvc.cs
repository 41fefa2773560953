/*
 * Manages stored database connection records: listing, fetching, creating, updating, soft or hard
 * deleting, testing, listing stored procedures, and exporting or importing them. Every public
 * method first checks that the caller is an administrator or developer. It then maps the incoming
 * resource to a domain query or entity with AutoMapper, calls the connection repository, and maps
 * the domain result back to a resource. Each public method catches the exceptions raised in its
 * body, logs them, and returns a result resource built either from the exception or from a
 * formatted message plus stack trace. Writes go through private helpers that stage the change on
 * the repository and commit it with the unit of work; adds and updates also reload the entity
 * afterwards.
 */
using AutoMapper;
using EnsureThat;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.DbConnection
{
    /// <summary>
    /// Service layer between the API resources and the connection repository; it holds no state
    /// beyond its injected dependencies.
    /// </summary>
    public class DbConnectionSvc : IDbConnectionSvc
    {
        /// <summary>
        /// Answers the administrator and developer role checks, supplies the user name recorded on
        /// import, and is passed to the builder on create.
        /// </summary>
        private readonly IPermissionSvc _permissionSvc;
        private readonly IDbConnectionRepository _dbConnectionRepository;
        private readonly IConfigSettingsRepository _configSettingsRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Commits whatever the repository has staged; each private write helper calls it exactly
        /// once per write.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILogger<DbConnectionSvc> _logger;


        /// <summary>
        /// Rejects any null dependency up front through EnsureThat, so the methods below use every
        /// field without further null checks.
        /// </summary>
        public DbConnectionSvc(IPermissionSvc permissionSvc, IDbConnectionRepository dbConnectionRepository, IConfigSettingsRepository configSettingsRepository, IMapper mapper, IUnitOfWork unitOfWork, ILogger<DbConnectionSvc> logger)
        {
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(dbConnectionRepository, nameof(dbConnectionRepository));
            EnsureArg.IsNotNull(configSettingsRepository, nameof(configSettingsRepository));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            EnsureArg.IsNotNull(logger, nameof(logger));

            _permissionSvc = permissionSvc;
            _dbConnectionRepository = dbConnectionRepository;
            _configSettingsRepository = configSettingsRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
            _logger = logger;
        }


        /// <summary>
        /// Returns the connections matching the mapped query, or a result carrying the error
        /// instead of throwing.
        /// </summary>
        public async Task<QueryResultResource<DbConnectionResource>> GetDbConnectionsAsync(DbConnectionQueryResource connectionQueryResource)
        {
            try
            {
                // A null query resource throws an argument exception here, which falls through to
                // the last catch and comes back as a formatted listing error.
                EnsureArg.IsNotNull(connectionQueryResource, nameof(connectionQueryResource));

                // The role check sits inside the try, so a refusal is returned as a forbidden
                // result rather than propagating to the caller.
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "DatabaseConnection"));

                DbConnectionQuery query = _mapper.Map<DbConnectionQueryResource, DbConnectionQuery>(connectionQueryResource);

                QueryResult<Common.Domain.Model.DatabaseConnection> queryResult = await _dbConnectionRepository.GetDbConnectionsAsync(query);

                return _mapper.Map<QueryResult<Common.Domain.Model.DatabaseConnection>, QueryResultResource<DbConnectionResource>>(queryResult);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new QueryResultResource<DbConnectionResource>(ex);
            }
            catch (OrderByException ex)
            {
                _logger.LogError(ex, "Order by error.");
                // Order-by failures return their own message and stack trace, without the
                // listing-error wrapper used for other failures.
                return new QueryResultResource<DbConnectionResource>(ex.Message, ex.StackTrace);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new QueryResultResource<DbConnectionResource>(ex);
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                // A SQL exception numbered 229 is reported the same way as the role-check refusal,
                // by passing the exception itself. Every other SQL error takes the formatted
                // listing-error path below.
                if (ex.Number == 229)
                {
                    _logger.LogError(ex, "Resource forbidden.");
                    return new QueryResultResource<DbConnectionResource>(ex);
                }

                string errorMessage = string.Format(Resources.ListDatabaseConnectionsError, ex.Message);

                _logger.LogError(ex, errorMessage);
                // Unlike the forbidden branch above, this branch returns the formatted message
                // together with the stack trace.
                return new QueryResultResource<DbConnectionResource>(errorMessage, ex.StackTrace);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.ListDatabaseConnectionsError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new QueryResultResource<DbConnectionResource>(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Fetches one connection by id and maps it to a resource; missing or soft-deleted records
        /// come back as not-found results.
        /// </summary>
        public async Task<ResultResource<DbConnectionResource>> GetDbConnectionAsync(int dbConnectionId)
        {
            try
            {
                // Ids of zero or below fail here with an argument exception from EnsureThat. That
                // exception reaches the final catch, so the caller sees a formatted error, not a
                // not-found result.
                EnsureArg.IsGt(dbConnectionId, 0, nameof(dbConnectionId));

                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "DatabaseConnection", dbConnectionId));

                Result<Common.Domain.Model.DatabaseConnection> result = await _dbConnectionRepository.GetDbConnectionAsync(dbConnectionId);

                // A record flagged Deleted is treated exactly like a missing one, so soft-deleted
                // connections are invisible through this method.
                if (result.Resource == null || result.Resource.Deleted)
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "DatabaseConnection", dbConnectionId));

                return _mapper.Map<Result<Common.Domain.Model.DatabaseConnection>, ResultResource<DbConnectionResource>>(result);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<DbConnectionResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<DbConnectionResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<DbConnectionResource>(ex);
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                if (ex.Number == 229)
                {
                    _logger.LogError(ex, "Resource forbidden.");
                    return new ResultResource<DbConnectionResource>(ex);
                }

                string errorMessage = string.Format(Resources.GetDatabaseQueryError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new ResultResource<DbConnectionResource>(errorMessage, ex.StackTrace);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.GetDatabaseConnectionError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new ResultResource<DbConnectionResource>(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Builds a new connection entity from the request, inserts and commits it, and returns the
        /// reloaded result mapped to a resource.
        /// </summary>
        public async Task<ResultResource<DbConnectionResource>> CreateDbConnectionAsync(NewDbConnectionResource newDbConnectionResource)
        {
            try
            {
                EnsureArg.IsNotNull(newDbConnectionResource, nameof(newDbConnectionResource));

                /* Permissions, Administrator and Developer only. */
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "DatabaseConnection"));

                // The builder receives the permission service and mapper alongside the request and
                // produces the entity to insert.
                NewDbConnectionBuilder builder = new(_permissionSvc, _mapper);
                Common.Domain.Model.DatabaseConnection databaseConnection = builder.BuildDatabaseConnectionForCreate(newDbConnectionResource);

                // Adding, committing and reloading all happen in the helper. A database update
                // failure comes back from it as a PortalApiException, which the general catch
                // below turns into the create-error message.
                Result<Common.Domain.Model.DatabaseConnection> createDbConnectionResult = await AddDatabaseConnectionAsync(databaseConnection);

                return _mapper.Map<Result<Common.Domain.Model.DatabaseConnection>, ResultResource<DbConnectionResource>>(createDbConnectionResult);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<DbConnectionResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<DbConnectionResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<DbConnectionResource>(ex);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.CreateDatabaseConnectionError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new ResultResource<DbConnectionResource>(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Applies only the changed fields of the request to a stored connection and commits them,
        /// skipping the write entirely when nothing differs.
        /// </summary>
        public async Task<ResultResource<DbConnectionResource>> UpdateDbConnectionAsync(int dbConnectionId, UpdateDbConnectionResource updateDbConnectionResource)
        {
            try
            {
                EnsureArg.IsGt(dbConnectionId, 0, nameof(dbConnectionId));
                EnsureArg.IsNotNull(updateDbConnectionResource, nameof(updateDbConnectionResource));

                /* Permissions, Administrator and Developer only. */
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "DatabaseConnection", dbConnectionId));

                // The entity is loaded first so that the not-found check and the setter both work
                // on the current stored state.
                Result<Common.Domain.Model.DatabaseConnection> dbConnectionResult = await _dbConnectionRepository.GetDbConnectionAsync(dbConnectionId);

                if (dbConnectionResult.Resource == null || dbConnectionResult.Resource.Deleted)
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "DatabaseConnection", dbConnectionId));

                // The setter writes onto the instance the repository just returned, so the update
                // helper saves that same loaded entity.
                UpdateDbConnectionSetter setter = new(dbConnectionResult.Resource);

                // SetModifiedFields reports whether any field actually changed. When none did, the
                // loaded record is wrapped in a new result and returned without a commit or
                // reload.
                bool modified = setter.SetModifiedFields(updateDbConnectionResource);

                if (!modified)
                    return _mapper.Map<Result<Common.Domain.Model.DatabaseConnection>, ResultResource<DbConnectionResource>>(new(dbConnectionResult.Resource));

                // The helper stages, commits and reloads the entity, so the mapped result reflects
                // the stored row after the write.
                Common.Domain.Model.DatabaseConnection updatedDatabaseConnection = await UpdateDatabaseConnectionAsync(dbConnectionResult.Resource);
                
                return _mapper.Map<Result<Common.Domain.Model.DatabaseConnection>, ResultResource<DbConnectionResource>>(new(updatedDatabaseConnection));
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<DbConnectionResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<DbConnectionResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<DbConnectionResource>(ex);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.UpdateDatabaseConnectionError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new ResultResource<DbConnectionResource>(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Deletes a connection either softly, by flagging it Deleted, or permanently when Purge is
        /// set; connections still used by live queries are refused.
        /// </summary>
        public async Task<DeleteResultResource> DeleteDbConnectionAsync(int dbConnectionId, DeleteResource deleteResource)
        {
            try
            {
                EnsureArg.IsGt(dbConnectionId, 0, nameof(dbConnectionId));
                EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));

                /* Permissions, Administrator and Developer only. */
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "DatabaseConnection", dbConnectionId));

                Result<Common.Domain.Model.DatabaseConnection> dbConnectionResult = await _dbConnectionRepository.GetDbConnectionAsync(dbConnectionId);

                Common.Domain.Model.DatabaseConnection dbConnection = dbConnectionResult.Resource;

                // Already soft-deleted connections count as not found, so deleting the same
                // connection twice yields a not-found result the second time.
                if (dbConnection == null || dbConnection.Deleted)
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "DatabaseConnection", dbConnectionId));

                // Any query on this connection that is not itself soft-deleted blocks both delete
                // modes. For example, one live query and two deleted ones still block it. This
                // exception has no catch of its own here, so it is handled by the general catch.
                if (dbConnection.Queries.Any(q => q.Deleted == false))
                    throw new ObjectInUseException(string.Format(Resources.ConnectionInUse, dbConnection.Name));

                UpdateDbConnectionSetter setter = new(dbConnection);
                // The result always carries the id; Purged or Deleted is set later to show which
                // path actually wrote.
                DeleteResultResource result = new() { Id = dbConnectionId };

                // Purge removes the row outright through the remove helper. Otherwise the record
                // is only flagged Deleted and saved as an update.
                if (deleteResource.Purge)
                {
                    await RemoveDatabaseConnectionAsync(dbConnection);
                    result.Purged = true;
                }
                else
                {
                    // The entity is saved and Deleted set on the result only when SetDeleted
                    // reports a change; otherwise the result carries just the id.
                    if (setter.SetDeleted(true))
                    {
                        await UpdateDatabaseConnectionAsync(dbConnection);
                        result.Deleted = true;
                    }
                }

                return result;
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new DeleteResultResource(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new DeleteResultResource(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new DeleteResultResource(ex);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.DeleteDatabaseConnectionError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new DeleteResultResource(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Asks the repository to test the connection with the given id. Success returns a default
        /// result; any exception the test throws comes back through the catches, and the general
        /// ones are formatted with the test-error message.
        /// </summary>
        public async Task<TestDbConnectionResultResource> TestAsync(int dbConnectionId)
        {
            try
            {
                /* Permissions, Administrator and Developer only. */
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "DatabaseConnection", dbConnectionId));

                // The id is passed straight to the repository without a range check, so any lookup
                // failure surfaces from there.
                await _dbConnectionRepository.TestAsync(dbConnectionId);

                return new TestDbConnectionResultResource();
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new TestDbConnectionResultResource(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new TestDbConnectionResultResource(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new TestDbConnectionResultResource(ex);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.TestDatabaseConnectionError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new TestDbConnectionResultResource(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Lists the stored procedures reachable through one connection, using an offset-based
        /// query mapped from the request and an offset result mapped back.
        /// </summary>
        public async Task<OffsetQueryResultResource<DbStoredProcedureResource>> GetStoredProceduresAsync(int dbConnectionId, DbStoredProcedureQueryResource dbStoredProcedureQueryResource)
        {
            try
            {
                EnsureArg.IsGt(dbConnectionId, 0, nameof(dbConnectionId));

                /* Permissions, Administrator and Developer only. */
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "DatabaseConnection", dbConnectionId));

                DbStoredProcedureQuery dbStoredProcedureQuery = _mapper.Map<DbStoredProcedureQueryResource, DbStoredProcedureQuery>(dbStoredProcedureQueryResource);

                // Both the connection id and the mapped query go to the repository, which decides
                // which procedures and which offset window to return.
                OffsetQueryResult<Common.Domain.Model.StoredProcedure> offsetQueryResult = await _dbConnectionRepository.GetStoredProceduresAsync(dbConnectionId, dbStoredProcedureQuery);

                return _mapper.Map<OffsetQueryResult<Common.Domain.Model.StoredProcedure>, OffsetQueryResultResource<DbStoredProcedureResource>>(offsetQueryResult);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new OffsetQueryResultResource<DbStoredProcedureResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new OffsetQueryResultResource<DbStoredProcedureResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new OffsetQueryResultResource<DbStoredProcedureResource>(ex);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.GetDatabaseConnectionError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new OffsetQueryResultResource<DbStoredProcedureResource>(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Exports either every connection or only the ids listed in the comma-separated string on
        /// the query resource.
        /// </summary>
        public async Task<ResultResource<ExportResource>> ExportAsync(ExportDbConnectionQueryResource queryResource)
        {
            try
            {
                /* Permissions, Administrator and Developer only. */
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Service"));

                // A null or empty id string selects the export of all connections with no
                // filtering.
                if (string.IsNullOrEmpty(queryResource.DbConnectionIds))
                {
                    Result<Domain.ImportExport.Export> result = await _dbConnectionRepository.ExportAsync();
                    return _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(result);
                }
                else
                {
                    // The string is split on commas and each part parsed as an int, for example
                    // "3,5,3" becomes [3,5,3]. A part such as "a", or an empty part from "3,,5",
                    // makes int.Parse throw a FormatException, which the general catch returns as
                    // an export error.
                    int[] DbConnectionIds = queryResource.DbConnectionIds?.Split(',').Select(int.Parse).ToArray() ?? [];
                    // Distinct removes repeated ids before the repository call, so [3,5,3] is
                    // exported as [3,5].
                    Result<Domain.ImportExport.Export> result = await _dbConnectionRepository.ExportAsync(DbConnectionIds.Distinct().ToArray());
                    return _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(result);
                }
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<ExportResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<ExportResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<ExportResource>(ex);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.ExportDbConnectionError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new ResultResource<ExportResource>(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Exports a single connection by id after the same id range and role checks used
        /// elsewhere.
        /// </summary>
        public async Task<ResultResource<ExportResource>> ExportAsync(int dbConnectionId)
        {
            try
            {
                EnsureArg.IsGt(dbConnectionId, 0, nameof(dbConnectionId));

                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "DatabaseConnection", dbConnectionId));

                Result<Domain.ImportExport.Export> export = await _dbConnectionRepository.ExportAsync(dbConnectionId);

                return _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(export);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<ExportResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<ExportResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<ExportResource>(ex);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.ExportDbConnectionError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new ResultResource<ExportResource>(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Maps the import resource to a domain import and hands it to the repository together with
        /// the current user's name. Success returns a default import result.
        /// </summary>
        public async Task<ImportResultResource> ImportAsync(DbConnectionImportResource importResource)
        {
            try
            {
                EnsureArg.IsNotNull(importResource, nameof(importResource));

                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "DbConnection"));

                DbConnectionImport dbConnectionImport = _mapper.Map<DbConnectionImportResource, DbConnectionImport>(importResource);

                // Passing the user name here lets the repository record who performed the import;
                // this service itself stores nothing about it.
                await _dbConnectionRepository.ImportAsync(dbConnectionImport, _permissionSvc.GetUserName());

                return new ImportResultResource();
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ImportResultResource(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ImportResultResource(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ImportResultResource(ex);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.ImportDbConnectionError, ex.Message);

                _logger.LogError(ex, errorMessage);
                return new ImportResultResource(errorMessage, ex.StackTrace);
            }
        }


        /// <summary>
        /// Commit order matters: the entity is staged, the unit of work saves it, and only then is
        /// it reloaded. The returned result therefore holds the entity as refreshed from the store
        /// after the commit.
        /// </summary>
        private async Task<Result<Common.Domain.Model.DatabaseConnection>> AddDatabaseConnectionAsync(Common.Domain.Model.DatabaseConnection databaseConnection)
        {
            try
            {
                Result<Common.Domain.Model.DatabaseConnection> newDatabaseConnection = await _dbConnectionRepository.AddAsync(databaseConnection);
                await _unitOfWork.CompleteAsync();
                await _dbConnectionRepository.ReloadAsync(newDatabaseConnection.Resource);
                return newDatabaseConnection;
            }
            catch (DbUpdateException exception)
            {
                // Only DbUpdateException is wrapped. The message joins the helper name, the update
                // message and the inner exception's message when there is one, and other
                // exceptions pass through unchanged to the caller's catches.
                string errorMessage = $"{nameof(AddDatabaseConnectionAsync)} error. {exception.Message} {exception.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }


        /// <summary>
        /// Stages the changes on the tracked entity, commits them, and reloads the entity so the
        /// caller maps the values stored after the commit.
        /// </summary>
        private async Task<Common.Domain.Model.DatabaseConnection> UpdateDatabaseConnectionAsync(Common.Domain.Model.DatabaseConnection databaseConnection)
        {
            try
            {
                Common.Domain.Model.DatabaseConnection updatedDatabaseConnection = _dbConnectionRepository.Update(databaseConnection);
                await _unitOfWork.CompleteAsync();
                await _dbConnectionRepository.ReloadAsync(updatedDatabaseConnection);
                return updatedDatabaseConnection;
            }
            catch (DbUpdateException exception)
            {
                string errorMessage = $"{nameof(UpdateDbConnectionAsync)} error. {exception.Message} {exception.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }


        /// <summary>
        /// Stages the removal and commits it. No reload follows, because the row no longer exists
        /// once the commit succeeds.
        /// </summary>
        private async Task RemoveDatabaseConnectionAsync(Common.Domain.Model.DatabaseConnection databaseConnection)
        {
            try
            {
                _dbConnectionRepository.Remove(databaseConnection);
                await _unitOfWork.CompleteAsync();
            }
            catch (DbUpdateException exception)
            {
                // As in the other helpers, a database update failure becomes a PortalApiException
                // carrying the outer and inner messages, which the delete method reports through
                // its general catch.
                string errorMessage = $"{nameof(RemoveDatabaseConnectionAsync)} error. {exception.Message} {exception.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }
    }
}
