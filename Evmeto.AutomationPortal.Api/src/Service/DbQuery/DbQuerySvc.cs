/*
 * Serves the saved database queries: list, fetch, create, update, delete, export and import. Each
 * public method runs its body inside Invoke with a method-specific error message. Each one also
 * checks that the caller is an administrator or developer before it touches the repository, and
 * maps between request resources and domain models with AutoMapper. Create, update and delete
 * stage their changes and write them with one IUnitOfWork.CompleteAsync call, through the private
 * helpers that turn DbUpdateException into PortalApiException. An update rewrites the query's
 * outputs, parameters and field parameters from the lists sent with it.
 */
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.DbQuery
{
    /// <summary>
    /// Saved database queries with their outputs, parameters and field parameters, for
    /// administrators and developers only. Every failure is logged and returned as an error result
    /// of the method's type.
    /// </summary>
    public class DbQuerySvc : SvcBase<DbQuerySvc>, IDbQuerySvc
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly IDbQueryRepository _dbQueryRepository;
        private readonly IMapper _mapper;
        private readonly IUnitOfWork _unitOfWork;

        public DbQuerySvc(IPermissionSvc permissionSvc, IDbQueryRepository dbQueryRepository, IMapper mapper,
            IUnitOfWork unitOfWork, ILogger<DbQuerySvc> logger) : base(logger)
        {
            // Every dependency is required, so a null throws at construction rather than on first
            // use.
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(dbQueryRepository, nameof(dbQueryRepository));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            EnsureArg.IsNotNull(logger, nameof(logger));

            _permissionSvc = permissionSvc;
            _dbQueryRepository = dbQueryRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
        }

        public async Task<QueryResultResource<DbQueryResource>> GetDbQueriesAsync(DbQueryQueryResource dbQueryQueryResource)
        {
            return await Invoke(async () =>
            {
                EnsureArg.IsNotNull(dbQueryQueryResource, nameof(dbQueryQueryResource));
                CheckPermission(string.Format(Resources.ResourceForbiddenForType, "Query"));

                var query = _mapper.Map<DbQueryQueryResource, DbQueryQuery>(dbQueryQueryResource);
                var queryResult = await _dbQueryRepository.GetDbQueriesAsync(query);

                return _mapper.Map<QueryResult<Common.Domain.Model.Query>, QueryResultResource<DbQueryResource>>(queryResult);
            }, Resources.ListDatabaseQueriesError);
        }

        public async Task<ResultResource<DbQueryResource>> GetDbQueryAsync(int dbQueryId)
        {
            return await Invoke(async () =>
            {
                EnsureArg.IsGt(dbQueryId, 0, nameof(dbQueryId));
                CheckPermission(string.Format(Resources.ResourceForbidden, "Query", dbQueryId));

                // GetLiveDbQueryAsync throws ResourceNotFoundException for a missing or
                // soft-deleted query, so only a live query reaches the mapping.
                var result = new Result<Common.Domain.Model.Query>(await GetLiveDbQueryAsync(dbQueryId));

                return _mapper.Map<Result<Common.Domain.Model.Query>, ResultResource<DbQueryResource>>(result);
            }, Resources.GetDatabaseQueryError);
        }

        public async Task<ResultResource<DbQueryResource>> CreateDbQueryAsync(NewDbQueryResource newDbQueryResource)
        {
            return await Invoke(async () =>
            {
                EnsureArg.IsNotNull(newDbQueryResource, nameof(newDbQueryResource));
                // ConnectionId must be positive; an id of 0 or below fails before permission is
                // checked.
                EnsureArg.IsGt(newDbQueryResource.ConnectionId, 0, nameof(newDbQueryResource.ConnectionId));
                CheckPermission(string.Format(Resources.NewResourceForbidden, "Query"));

                // The outputs, parameters and field parameters sent with the query are added with
                // it in one save.
                var dbQuery = _mapper.Map<NewDbQueryResource, Common.Domain.Model.Query>(newDbQueryResource);
                var timestamp = DateTime.UtcNow;
                // Id 0 lets the database assign the key, whatever the request carried. Owner, the
                // timestamps and Deleted are likewise set here rather than taken from the request.
                dbQuery.Id = 0;
                dbQuery.Owner = _permissionSvc.GetUserName();
                dbQuery.Created = timestamp;
                dbQuery.Updated = timestamp;
                dbQuery.Deleted = false;

                // AddDbQueryAsync saves and reloads the query; a save failure comes back as
                // PortalApiException.
                var result = await AddDbQueryAsync(dbQuery);

                return _mapper.Map<Result<Common.Domain.Model.Query>, ResultResource<DbQueryResource>>(result);
            }, Resources.CreateDatabaseQueryError);
        }

        public async Task<ResultResource<DbQueryResource>> UpdateDbQueryAsync(int dbQueryId, UpdateDbQueryResource updateDbQueryResource)
        {
            return await Invoke(async () =>
            {
                EnsureArg.IsGt(dbQueryId, 0, nameof(dbQueryId));
                EnsureArg.IsNotNull(updateDbQueryResource, nameof(updateDbQueryResource));
                EnsureArg.IsGt(updateDbQueryResource.ConnectionId, 0, nameof(updateDbQueryResource.ConnectionId));
                CheckPermission(string.Format(Resources.ResourceForbidden, "Query", dbQueryId));

                // The stored query must be live. Its loaded outputs, parameters and field
                // parameters are what the three update helpers compare against.
                var dbQuery = await GetLiveDbQueryAsync(dbQueryId);
                var changes = _mapper.Map<UpdateDbQueryResource, Common.Domain.Model.Query>(updateDbQueryResource);

                // These scalars are replaced by the mapped values whether they differ or not, and
                // Updated is always stamped. This differs from the connection setter, which skips
                // nulls and unchanged values.
                dbQuery.Name = changes.Name;
                dbQuery.Description = changes.Description;
                dbQuery.CommandText = changes.CommandText;
                dbQuery.CommandType = changes.CommandType;
                dbQuery.ConnectionId = changes.ConnectionId;
                dbQuery.Updated = DateTime.UtcNow;

                // A missing list counts as empty, so every stored item of that kind is dropped:
                // outputs and parameters are removed and field parameters are marked deleted. An
                // output still read by another query's live parameter makes the whole update throw
                // before CompleteAsync runs.
                await UpdateQueryOutputsAsync(dbQuery, changes.QueryOutputs ?? []);
                await UpdateQueryParametersAsync(dbQuery, changes.QueryParameters ?? []);
                await UpdateFieldParametersAsync(dbQuery, changes.FieldParameters ?? []);

                // One CompleteAsync writes the query row and all staged child changes together.
                var updated = await UpdateDbQueryAsync(dbQuery);
                var result = _mapper.Map<Result<Common.Domain.Model.Query>, ResultResource<DbQueryResource>>(new Result<Common.Domain.Model.Query>(updated));

                // The field parameters marked deleted above are still in the loaded collection.
                var deletedIds = (updated.FieldParameters ?? []).Where(p => p.Deleted).Select(p => (int?)p.Id).ToHashSet();
                result.Resource.FieldParameters = result.Resource.FieldParameters?.Where(p => !deletedIds.Contains(p.Id)).ToList();

                return result;
            }, Resources.UpdateDatabaseQueryError);
        }

        public async Task<DeleteResultResource> DeleteDbQueryAsync(int dbQueryId, DeleteResource deleteResource)
        {
            return await Invoke(async () =>
            {
                EnsureArg.IsGt(dbQueryId, 0, nameof(dbQueryId));
                EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));
                CheckPermission(string.Format(Resources.ResourceForbidden, "Query", dbQueryId));

                var dbQuery = (await _dbQueryRepository.GetDbQueryForDeleteAsync(dbQueryId)).Resource;
                // A query that is already soft-deleted cannot be deleted or purged again; it reads
                // as not found.
                if (dbQuery.Deleted)
                {
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Query", dbQueryId));
                }

                // A query still used by a live field, or whose outputs feed a live parameter of
                // another live query, can be neither retired nor purged.
                var offeringNames = (dbQuery.Fields ?? [])
                    .Where(f => !f.Deleted)
                    .Select(f => f.Offering?.Name)
                    .Distinct()
                    .ToList();
                if (offeringNames.Count > 0)
                {
                    throw new ObjectInUseException(string.Format(Resources.QueryInUseByOfferings, dbQuery.Name, string.Join(", ", offeringNames)));
                }

                // Walks the live outputs to the parameters that read them, ignoring this query's
                // own parameters and those of deleted queries, and collects the other queries'
                // names. For example, an output read by a live parameter of query "Regions" blocks
                // the delete and puts "Regions" in the message.
                var queryNames = (dbQuery.QueryOutputs ?? [])
                    .Where(o => !o.Deleted)
                    .SelectMany(o => o.QueryParameters ?? [])
                    .Where(p => !p.Deleted && p.QueryId != dbQuery.Id && p.Query is { Deleted: false })
                    .Select(p => p.Query!.Name)
                    .Distinct()
                    .ToList();
                if (queryNames.Count > 0)
                {
                    throw new ObjectInUseException(string.Format(Resources.QueryInUseByQueries, dbQuery.Name, string.Join(", ", queryNames)));
                }

                var result = new DeleteResultResource { Id = dbQueryId };

                // Purge removes the row through the repository. Otherwise the query is only
                // flagged Deleted and stays in the database until a maintenance purge can take it.
                if (deleteResource.Purge)
                {
                    await RemoveDbQueryAsync(dbQuery);
                    result.Purged = true;
                }
                else
                {
                    dbQuery.Deleted = true;
                    dbQuery.Updated = DateTime.UtcNow;
                    await UpdateDbQueryAsync(dbQuery);
                    result.Deleted = true;
                }

                return result;
            }, Resources.DeleteDatabaseQueryError);
        }

        public async Task<ResultResource<ExportResource>> ExportAsync(ExportDbQueryQueryResource queryResource)
        {
            return await Invoke(async () =>
            {
                EnsureArg.IsNotNull(queryResource, nameof(queryResource));
                CheckPermission(string.Format(Resources.ResourceForbiddenForType, "Query"));

                // No ids exports every query; otherwise the comma separated ids, each once.
                Result<Export> export;
                if (string.IsNullOrEmpty(queryResource.DbQueryIds))
                {
                    export = await _dbQueryRepository.ExportAsync();
                }
                else
                {
                    // Each piece must parse as an int. For example, "4, 9,4" gives [4, 9], while
                    // "4,,9" throws FormatException on the empty piece and fails the whole export.
                    var dbQueryIds = queryResource.DbQueryIds.Split(',').Select(int.Parse).Distinct().ToArray();
                    export = await _dbQueryRepository.ExportAsync(dbQueryIds);
                }

                return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(export);
            }, Resources.ExportDbQueryError);
        }

        public async Task<ResultResource<ExportResource>> ExportAsync(int dbQueryId)
        {
            return await Invoke(async () =>
            {
                EnsureArg.IsGt(dbQueryId, 0, nameof(dbQueryId));
                CheckPermission(string.Format(Resources.ResourceForbidden, "Query", dbQueryId));

                // Single-query export checks the id range and permission, but this method does not
                // check whether the query is live.
                var export = await _dbQueryRepository.ExportAsync(dbQueryId);

                return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(export);
            }, Resources.ExportDbQueryError);
        }

        public async Task<ImportResultResource> ImportAsync(DbQueryImportResource importResource)
        {
            return await Invoke(async () =>
            {
                EnsureArg.IsNotNull(importResource, nameof(importResource));
                CheckPermission(string.Format(Resources.ResourceForbiddenForType, "Query"));

                var import = _mapper.Map<DbQueryImportResource, DbQueryImport>(importResource);
                // Imported queries are owned by the importing user, and no CompleteAsync is called
                // in this method.
                await _dbQueryRepository.ImportAsync(import, _permissionSvc.GetUserName());

                return new ImportResultResource();
            }, Resources.ImportDbQueryError);
        }

        private void CheckPermission(string forbiddenMessage)
        {
            // Either role is enough. Any other caller gets ResourceForbiddenException with the
            // message the public method built.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(forbiddenMessage);
            }
        }

        /// <summary>
        /// A soft-deleted query is reported as not found, the same as a missing one.
        /// </summary>
        private async Task<Common.Domain.Model.Query> GetLiveDbQueryAsync(int dbQueryId)
        {
            var dbQuery = (await _dbQueryRepository.GetDbQueryAsync(dbQueryId)).Resource;
            // A null from the repository is treated the same as a soft-deleted query.
            if (dbQuery == null || dbQuery.Deleted)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Query", dbQueryId));
            }

            return dbQuery;
        }

        /// <summary>
        /// Outputs sent with an id update the stored output, outputs sent without one are added,
        /// and stored outputs left out are removed unless a live parameter of another query still
        /// reads them.
        /// </summary>
        private async Task UpdateQueryOutputsAsync(Common.Domain.Model.Query dbQuery, ICollection<Common.Domain.Model.QueryOutput> outputs)
        {
            // Only live outputs can be matched, updated or removed; soft-deleted ones are ignored
            // throughout.
            var stored = (dbQuery.QueryOutputs ?? []).Where(o => !o.Deleted).ToList();

            foreach (var output in outputs)
            {
                // An incoming Id of 0 or below never matches, and neither does an Id that is not
                // among the live stored outputs. Both become new rows.
                var existing = stored.FirstOrDefault(o => o.Id == output.Id && output.Id > 0);
                if (existing == null)
                {
                    // A new output copies only ColumnName and is tied to this query, whatever Id
                    // or QueryId was sent.
                    await _dbQueryRepository.AddAsync(new Common.Domain.Model.QueryOutput { QueryId = dbQuery.Id, ColumnName = output.ColumnName });
                }
                else if (existing.ColumnName != output.ColumnName)
                {
                    existing.ColumnName = output.ColumnName;
                    _dbQueryRepository.Update(existing);
                }
            }

            // Worked case: stored outputs are 5 "Name" and 6 "Code", and the request sends {5,
            // "Title"} and {0, "Region"}. Output 5 is renamed, "Region" is added, and 6 is
            // removed.
            foreach (var removed in stored.Where(o => outputs.All(output => output.Id != o.Id)))
            {
                // Parameters of this same query do not block removal. Only live parameters of
                // other queries do, and one such use aborts the update.
                if ((removed.QueryParameters ?? []).Any(p => !p.Deleted && p.QueryId != dbQuery.Id))
                {
                    throw new ObjectInUseException(string.Format(Resources.QueryOutputInUse, removed.ColumnName, dbQuery.Name));
                }

                // Outputs are removed outright, unlike field parameters, which are only flagged.
                _dbQueryRepository.Remove(removed);
            }
        }

        private async Task UpdateQueryParametersAsync(Common.Domain.Model.Query dbQuery, ICollection<Common.Domain.Model.QueryParameter> parameters)
        {
            var stored = (dbQuery.QueryParameters ?? []).Where(p => !p.Deleted).ToList();

            foreach (var parameter in parameters)
            {
                // Matching follows the output rule: a positive Id found among the live stored
                // parameters is updated, and anything else is added new.
                var existing = stored.FirstOrDefault(p => p.Id == parameter.Id && parameter.Id > 0);
                if (existing == null)
                {
                    await _dbQueryRepository.AddAsync(new Common.Domain.Model.QueryParameter
                    {
                        QueryId = dbQuery.Id,
                        ParameterName = parameter.ParameterName,
                        QueryOutputId = parameter.QueryOutputId
                    });
                }
                else if (existing.ParameterName != parameter.ParameterName || existing.QueryOutputId != parameter.QueryOutputId)
                {
                    // An update is staged only when the name or the linked output differs.
                    existing.ParameterName = parameter.ParameterName;
                    existing.QueryOutputId = parameter.QueryOutputId;
                    _dbQueryRepository.Update(existing);
                }
            }

            // Stored parameters absent from the request are removed without any in-use check.
            foreach (var removed in stored.Where(p => parameters.All(parameter => parameter.Id != p.Id)))
            {
                _dbQueryRepository.Remove(removed);
            }
        }

        /// <summary>
        /// Field parameters left out are marked deleted; the repository has no removal for them.
        /// </summary>
        private async Task UpdateFieldParametersAsync(Common.Domain.Model.Query dbQuery, ICollection<Common.Domain.Model.FieldParameter> fieldParameters)
        {
            var stored = (dbQuery.FieldParameters ?? []).Where(p => !p.Deleted).ToList();

            foreach (var fieldParameter in fieldParameters)
            {
                // Matching follows the same positive-Id rule as outputs and parameters.
                var existing = stored.FirstOrDefault(p => p.Id == fieldParameter.Id && fieldParameter.Id > 0);
                if (existing == null)
                {
                    await _dbQueryRepository.AddAsync(new Common.Domain.Model.FieldParameter
                    {
                        QueryId = dbQuery.Id,
                        ParameterName = fieldParameter.ParameterName,
                        FieldName = fieldParameter.FieldName
                    });
                }
                else if (existing.ParameterName != fieldParameter.ParameterName || existing.FieldName != fieldParameter.FieldName)
                {
                    existing.ParameterName = fieldParameter.ParameterName;
                    existing.FieldName = fieldParameter.FieldName;
                    _dbQueryRepository.Update(existing);
                }
            }

            foreach (var removed in stored.Where(p => fieldParameters.All(fieldParameter => fieldParameter.Id != p.Id)))
            {
                // This is a soft delete, so the row stays in dbQuery.FieldParameters. That is why
                // the update response filters deleted ids out.
                removed.Deleted = true;
                _dbQueryRepository.Update(removed);
            }
        }

        private async Task<Result<Common.Domain.Model.Query>> AddDbQueryAsync(Common.Domain.Model.Query dbQuery)
        {
            try
            {
                // ReloadAsync runs only after CompleteAsync has written the row, and the reloaded
                // entity is the one the returned result carries.
                var newDbQuery = await _dbQueryRepository.AddAsync(dbQuery);
                await _unitOfWork.CompleteAsync();
                await _dbQueryRepository.ReloadAsync(newDbQuery.Resource);
                return newDbQuery;
            }
            catch (DbUpdateException exception)
            {
                // Only DbUpdateException is translated, keeping both the outer and inner messages;
                // any other exception passes through unchanged.
                var errorMessage = $"{nameof(AddDbQueryAsync)} error. {exception.Message} {exception.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }

        private async Task<Common.Domain.Model.Query> UpdateDbQueryAsync(Common.Domain.Model.Query dbQuery)
        {
            try
            {
                var updatedDbQuery = _dbQueryRepository.Update(dbQuery);
                await _unitOfWork.CompleteAsync();
                await _dbQueryRepository.ReloadAsync(updatedDbQuery);
                return updatedDbQuery;
            }
            catch (DbUpdateException exception)
            {
                var errorMessage = $"{nameof(UpdateDbQueryAsync)} error. {exception.Message} {exception.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }

        private async Task RemoveDbQueryAsync(Common.Domain.Model.Query dbQuery)
        {
            try
            {
                // On the purge path, the removal is staged and saved together here, so a
                // DbUpdateException surfaces as PortalApiException naming this method.
                _dbQueryRepository.Remove(dbQuery);
                await _unitOfWork.CompleteAsync();
            }
            catch (DbUpdateException exception)
            {
                var errorMessage = $"{nameof(RemoveDbQueryAsync)} error. {exception.Message} {exception.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }
    }
}
