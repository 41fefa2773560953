/*
 * Exposes create, read, update, delete, query, export and import operations for fields, with every
 * exception turned into an error result instead of rethrown. Public methods run the same steps:
 * validate arguments, check the caller's role through the permission service, map incoming
 * resources to domain objects with AutoMapper, call the field repository, then map the domain
 * result back to a resource. Each exception type is logged and wrapped in the method's result
 * type, so callers check the returned resource for errors. Writes go through three private helpers
 * that stage the change on the repository, commit it through the unit of work and, for adds and
 * updates, reload the entity.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.Field;

using Field = Evmeto.AutomationPortal.Common.Domain.Model.Field;
using CustomQuery = Evmeto.AutomationPortal.Api.Domain.Query.CustomQuery;

/// <summary>
/// Stateless apart from its injected collaborators, so one instance can serve any number of calls;
/// it holds no per-request data of its own.
/// </summary>
public class FieldSvc : IFieldSvc
{
    /// <summary>
    /// Supplies the administrator and developer role checks that gate every public method except
    /// QueryAsync, and the user name passed to imports.
    /// </summary>
    private readonly IPermissionSvc _permissionSvc;
    private readonly IFieldRepository _fieldRepository;
    /// <summary>
    /// Read only by QueryAsync, for the query timeout in seconds.
    /// </summary>
    private readonly IConfigSettingsRepository _configSettingsRepository;
    private readonly IMapper _mapper;
    /// <summary>
    /// Commits whatever the repository has staged; the private write helpers call it straight after
    /// staging, so each write is saved on its own.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<FieldSvc> _logger;

    public FieldSvc(IPermissionSvc permissionSvc, IFieldRepository fieldRepository,
        IConfigSettingsRepository configSettingsRepository, IMapper mapper, IUnitOfWork unitOfWork,
        ILogger<FieldSvc> logger)
    {
        // These guards sit outside any try block, so a missing dependency throws to whoever builds
        // the service instead of becoming an error result.
        EnsureThat.EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
        EnsureThat.EnsureArg.IsNotNull(fieldRepository, nameof(fieldRepository));
        EnsureThat.EnsureArg.IsNotNull(configSettingsRepository, nameof(configSettingsRepository));
        EnsureThat.EnsureArg.IsNotNull(mapper, nameof(mapper));
        EnsureThat.EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
        EnsureThat.EnsureArg.IsNotNull(logger, nameof(logger));

        _permissionSvc = permissionSvc;
        _fieldRepository = fieldRepository;
        _configSettingsRepository = configSettingsRepository;
        _mapper = mapper;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    /// QueryAsync does no role check of its own; it passes the field id, the mapped query and the
    /// configured timeout to the repository and maps the column results back.
    /// </summary>
    public async Task<CustomQueryResultResource<CustomQueryColumnResource>> QueryAsync(int fieldId, CustomQueryResource customQueryResource)
    {
        try
        {
            // The guards run inside the try, so a bad id or null resource throws an argument
            // exception that reaches the final catch and comes back as a CustomQueryError result
            // rather than propagating.
            EnsureThat.EnsureArg.IsGt(fieldId, 0, nameof(fieldId));
            EnsureThat.EnsureArg.IsNotNull(customQueryResource, nameof(customQueryResource));

            // The timeout is read by waiting on the settings task inline, before the awaited
            // repository call, and is passed on unchanged as seconds.
            int queryTimeout = _configSettingsRepository.GetConfigSettings().GetAwaiter().GetResult().Resource
                .QueryTimeoutSec;
            var query = _mapper.Map<CustomQueryResource, CustomQuery>(customQueryResource);
            var customQueryResult = await _fieldRepository.QueryAsync(fieldId, query, queryTimeout);
            var queryResult = _mapper.Map<CustomQueryResult<CustomQueryColumn>, CustomQueryResultResource<CustomQueryColumnResource>>(customQueryResult);

            return queryResult;
        }
        catch (OrderByException ex)
        {
            // C# requires the specific catch clauses to come before the catch of Exception, which
            // would otherwise swallow them; this one builds its result from the message and stack
            // trace instead of the exception object.
            _logger.LogError(ex, "Order by error.");
            return new CustomQueryResultResource<CustomQueryColumnResource>(ex.Message, ex.StackTrace);
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new CustomQueryResultResource<CustomQueryColumnResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new CustomQueryResultResource<CustomQueryColumnResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new CustomQueryResultResource<CustomQueryColumnResource>(ex);
        }
        catch (Exception ex)
        {
            // The resource string is a format with a placeholder for the exception message, so the
            // logged text and the returned message are the same string.
            var message = string.Format(Resources.CustomQueryError, ex.Message);
            _logger.LogError(ex, message);
            return new CustomQueryResultResource<CustomQueryColumnResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Replaces a field's order value; fieldId is passed to the repository without the positive-id
    /// check the other single-field methods make.
    /// </summary>
    public async Task<ResultResource<FieldResource>> UpdateOrderAsync(int fieldId, UpdateFieldOrderResource updateFieldOrderResource)
    {
        try
        {
            EnsureThat.EnsureArg.IsNotNull(updateFieldOrderResource, nameof(updateFieldOrderResource));

            // The caller passes if they hold either role; the forbidden exception thrown here is
            // caught a few lines below, so the caller gets an error result, never the exception.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "Field"));
            }

            var result = await _fieldRepository.UpdateOrderAsync(fieldId, updateFieldOrderResource.Order);
            return _mapper.Map<Result<Field>, ResultResource<FieldResource>>(result);
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (Exception ex)
        {
            var message = string.Format(Resources.UpdateFieldOrderError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<FieldResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Lists fields matching the mapped query. There is no not-found catch here, so such an
    /// exception would fall to the final catch and be reported with the ListFieldsError message.
    /// </summary>
    public async Task<QueryResultResource<FieldResource>> GetFieldsAsync(FieldQueryResource queryResource)
    {
        try
        {
            EnsureThat.EnsureArg.IsNotNull(queryResource, nameof(queryResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Field"));
            }

            // Mapping the query and the repository call can both throw OrderByException, which
            // gets its own result carrying the raw message.
            var query = _mapper.Map<FieldQueryResource, FieldQuery>(queryResource);
            var queryResult = await _fieldRepository.GetFieldsAsync(query);
            return _mapper.Map<QueryResult<Field>, QueryResultResource<FieldResource>>(queryResult);
        }
        catch (OrderByException ex)
        {
            _logger.LogError(ex, "Order by error.");
            return new QueryResultResource<FieldResource>(ex.Message, ex.StackTrace);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new QueryResultResource<FieldResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new QueryResultResource<FieldResource>(ex);
        }
        catch (Exception ex)
        {
            var message = string.Format(Resources.ListFieldsError, ex.Message);
            _logger.LogError(ex, message);
            return new QueryResultResource<FieldResource>(message, ex.StackTrace);
        }
    }

    public async Task<ResultResource<FieldResource>> GetFieldAsync(int fieldId)
    {
        try
        {
            EnsureThat.EnsureArg.IsGt(fieldId, 0, nameof(fieldId));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Field", fieldId));
            }

            // The repository result is mapped as is, so whatever error state it carries reaches
            // the caller unchanged.
            var result = await _fieldRepository.GetFieldAsync(fieldId);
            return _mapper.Map<Result<Field>, ResultResource<FieldResource>>(result);
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (Exception ex)
        {
            var message = string.Format(Resources.GetFieldError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<FieldResource>(message, ex.StackTrace);
        }
    }

    public async Task<ResultResource<FieldResource>> CreateFieldAsync(NewFieldResource newFieldResource)
    {
        try
        {
            EnsureThat.EnsureArg.IsNotNull(newFieldResource, nameof(newFieldResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "Field"));
            }

            // The builder turns the incoming resource into a new Field entity; AddFieldAsync then
            // commits it and reloads it before it is mapped back.
            var newFieldBuilder = new NewFieldBuilder(_mapper);
            Field field = newFieldBuilder.BuildFieldForCreate(newFieldResource);
            // A database failure arrives here as PortalApiException from the helper and is
            // reported through the final catch with the CreateFieldError message.
            Result<Field> newField = await AddFieldAsync(field);
            return _mapper.Map<Result<Field>, ResultResource<FieldResource>>(newField);
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (Exception ex)
        {
            var message = string.Format(Resources.CreateFieldError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<FieldResource>(message, ex.StackTrace);
        }
    }

    public async Task<ResultResource<FieldResource>> UpdateFieldAsync(int fieldId, UpdateFieldResource updateFieldResource)
    {
        try
        {
            EnsureThat.EnsureArg.IsGt(fieldId, 0, nameof(fieldId));
            EnsureThat.EnsureArg.IsNotNull(updateFieldResource, nameof(updateFieldResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Service", fieldId));
            }

            // Loads the current entity; the setter below changes this same object, which is what
            // the update helper saves.
            Field field = (await _fieldRepository.GetFieldAsync(fieldId)).Resource;
            var updateFieldSetter = new UpdateFieldSetter(field);
            // The setter copies the supplied values onto the loaded field and returns whether any
            // value actually changed.
            var valuesModified = updateFieldSetter.SetModifiedFields(updateFieldResource);
            // When nothing changed, no commit happens and the loaded field is returned as it was,
            // so an update with identical values costs only the read.
            if (valuesModified)
            {
                // Resolves to the private UpdateFieldAsync(Field) overload by its argument type,
                // not to this public method.
                Field updatedField = await UpdateFieldAsync(field);
                return _mapper.Map<Result<Field>, ResultResource<FieldResource>>(new Result<Field>(updatedField));
            }

            return _mapper.Map<Result<Field>, ResultResource<FieldResource>>(new Result<Field>(field));
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ResultResource<FieldResource>(ex);
        }
        catch (Exception ex)
        {
            var message = string.Format(Resources.UpdateFieldError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<FieldResource>(message, ex.StackTrace);
        }
    }

    public async Task<DeleteResultResource> DeleteFieldAsync(int fieldId, DeleteResource deleteResource)
    {
        try
        {
            EnsureThat.EnsureArg.IsGt(fieldId, 0, nameof(fieldId));
            EnsureThat.EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Service", fieldId));
            }

            // The field is loaded first even when it is to be purged, so a missing id fails here,
            // before any removal is attempted.
            var field = (await _fieldRepository.GetFieldAsync(fieldId)).Resource;
            var fieldSetter = new UpdateFieldSetter(field);
            // The result always carries the requested id; Purged and Deleted tell which path ran.
            var result = new DeleteResultResource { Id = fieldId };

            // Purge (hard delete) takes priority over soft delete
            if (deleteResource.Purge)
            {
                await RemoveFieldAsync(field);
                result.Purged = true;
            }
            else if (fieldSetter.SetDeleted(true))
            {
                await UpdateFieldAsync(field);
                result.Deleted = true;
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
            var message = string.Format(Resources.DeleteFieldError, ex.Message);
            _logger.LogError(ex, message);
            return new DeleteResultResource(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Exports either every field of an offering or only the listed ones, depending on whether any
    /// ids were supplied.
    /// </summary>
    public async Task<ResultResource<ExportResource>> ExportAsync(ExportFieldQueryResource queryResource)
    {
        try
        {
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Service"));
            }

            // A null or empty id list means the whole offering is exported.
            if (string.IsNullOrEmpty(queryResource.FieldIds))
            {
                Result<Export> resultFields = await _fieldRepository.ExportFields(queryResource.OfferingId);
                return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(resultFields);
            }
            else
            {
                // The ids arrive as one comma-separated string: "3,5,3" parses to [3,5,3], and
                // Distinct then passes [3,5]. A trailing comma as in "3," gives an empty entry
                // that int.Parse rejects, and that FormatException is reported through the final
                // catch as an ExportFieldError result.
                int[] listOfFieldIds = queryResource.FieldIds?.Split(',').Select(int.Parse).ToArray() ?? Array.Empty<int>();
                Result<Export> resultFields = await _fieldRepository.ExportFields(queryResource.OfferingId, listOfFieldIds.Distinct().ToArray());
                return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(resultFields);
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
            var message = string.Format(Resources.ExportFieldError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ExportResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Exports a single field by id, with the same role gate as the other single-field methods.
    /// </summary>
    public async Task<ResultResource<ExportResource>> ExportAsync(int fieldId)
    {
        try
        {
            EnsureThat.EnsureArg.IsGt(fieldId, 0, nameof(fieldId));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Field", fieldId));
            }

            Result<Export> result = await _fieldRepository.ExportField(fieldId);
            return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(result);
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
            var message = string.Format(Resources.ExportFieldError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ExportResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Imports fields from a mapped import payload; the repository receives the current user's name
    /// together with the data.
    /// </summary>
    public async Task<ImportResultResource> ImportAsync(FieldImportResource importResource)
    {
        try
        {
            EnsureThat.EnsureArg.IsNotNull(importResource, nameof(importResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Offering"));
            }

            var fieldImport = _mapper.Map<FieldImportResource, FieldImport>(importResource);
            await _fieldRepository.ImportFields(fieldImport, _permissionSvc.GetUserName());
            // On success the result carries no details; only the error paths fill it in.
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
            var message = string.Format(Resources.ImportFieldError, ex.Message);
            _logger.LogError(ex, message);
            return new ImportResultResource(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Order matters: the add is staged, then committed, then the entity is reloaded after the
    /// commit.
    /// </summary>
    private async Task<Result<Field>> AddFieldAsync(Field field)
    {
        try
        {
            Result<Field> newField = await _fieldRepository.AddAsync(field);
            await _unitOfWork.CompleteAsync();
            await _fieldRepository.ReloadAsync(newField.Resource);
            return newField;
        }
        catch (DbUpdateException dbe)
        {
            string message = $"{nameof(AddFieldAsync)} error. {dbe.Message} {dbe.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Same stage, commit and reload order as AddFieldAsync; the entity returned by the
    /// repository's Update is what gets reloaded and returned.
    /// </summary>
    private async Task<Field> UpdateFieldAsync(Field field)
    {
        try
        {
            Field updatedField = _fieldRepository.Update(field);
            await _unitOfWork.CompleteAsync();
            await _fieldRepository.ReloadAsync(updatedField);
            return updatedField;
        }
        catch (DbUpdateException dbe)
        {
            string message = $"{nameof(UpdateFieldAsync)} error. {dbe.Message} {dbe.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// No reload follows the commit, since the row has been removed; database failures are wrapped
    /// the same way as in the other helpers.
    /// </summary>
    private async Task RemoveFieldAsync(Field field)
    {
        try
        {
            _fieldRepository.Remove(field);
            await _unitOfWork.CompleteAsync();
        }
        catch (DbUpdateException dbe)
        {
            string message = $"{nameof(RemoveFieldAsync)} error. {dbe.Message} {dbe.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }
}
