/*
 * Runs the list and list-value operations of the portal API: reading, creating, updating,
 * soft-deleting or purging, exporting and importing. Each public method first checks that the
 * caller is an administrator or a developer. It then maps the incoming resource to a domain query
 * or entity, calls the list repository, and maps the domain result back to a resource. Writes go
 * through private helpers that stage a change in the repository, commit it with the unit of work,
 * and then reload the saved entity. No public method lets an exception escape; each one logs the
 * exception and returns it inside an error result object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ListQuery = Evmeto.AutomationPortal.Api.Domain.Query.ListQuery;

namespace Evmeto.AutomationPortal.Api.Service.List;
public class ListSvc : IListSvc
{
    /// <summary>
    /// Answers the role checks and supplies the user name for imports; it is also handed to the
    /// list builder.
    /// </summary>
    private readonly IPermissionSvc _permissionSvc;

    /// <summary>
    /// Loads, stages and reloads lists and list values; changes staged here are saved only when the
    /// unit of work completes.
    /// </summary>
    private readonly IListRepository _listRepository;

    /// <summary>
    /// Converts between API resources and domain models in both directions.
    /// </summary>
    private readonly IMapper _mapper;

    /// <summary>
    /// Commits the staged repository changes; only the private helpers at the bottom of the class
    /// call CompleteAsync.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    private readonly ILogger<ListSvc> _logger;

    public ListSvc(IPermissionSvc permissionSvc, IListRepository listRepository, IMapper mapper, IUnitOfWork unitOfWork, ILogger<ListSvc> logger)
    {
        // These guards throw straight to the caller at construction time, unlike the guards in the
        // public methods, which sit inside try blocks and come back as error results.
        EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
        EnsureArg.IsNotNull(listRepository, nameof(listRepository));
        EnsureArg.IsNotNull(mapper, nameof(mapper));
        EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
        EnsureArg.IsNotNull(logger, nameof(logger));
        _permissionSvc = permissionSvc;
        _listRepository = listRepository;
        _mapper = mapper;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    /// Returns a filtered or paged set of lists by mapping the query resource to a ListQuery,
    /// running it in the repository and mapping the QueryResult back.
    /// </summary>
    public async Task<QueryResultResource<ListResource>> GetListsAsync(ListQueryResource queryResource)
    {
        try
        {
            // Runs inside the try, so a null argument surfaces through the general catch as a
            // ListListsError result rather than as a thrown ArgumentNullException.
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            // Access rule shared by every public method: a caller with neither the administrator
            // nor the developer role is refused.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "List"));
            }

            ListQuery query = _mapper.Map<ListQueryResource, ListQuery>(queryResource);
            QueryResult<Common.Domain.Model.List> list = await _listRepository.GetListsAsync(query);
            return _mapper.Map<QueryResult<Common.Domain.Model.List>, QueryResultResource<ListResource>>(list);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new QueryResultResource<ListResource>(fex);
        }
        catch (OrderByException bex)
        {
            _logger.LogError(bex, "Order by error.");
            return new QueryResultResource<ListResource>(bex.Message, bex.StackTrace);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new QueryResultResource<ListResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.ListListsError, ex.Message);
            _logger.LogError(ex, message);
            return new QueryResultResource<ListResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Same flow as GetListsAsync, but it queries list values with a ListValueQuery instead of
    /// lists.
    /// </summary>
    public async Task<QueryResultResource<ListValueResource>> GetListValuesAsync(ListValueQueryResource queryResource)
    {
        try
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "List"));
            }

            ListValueQuery query = _mapper.Map<ListValueQueryResource, ListValueQuery>(queryResource);
            QueryResult<ListValue> list = await _listRepository.GetListValuesAsync(query);
            return _mapper.Map<QueryResult<ListValue>, QueryResultResource<ListValueResource>>(list);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new QueryResultResource<ListValueResource>(fex);
        }
        catch (OrderByException bex)
        {
            _logger.LogError(bex, "Order by error.");
            return new QueryResultResource<ListValueResource>(bex.Message, bex.StackTrace);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new QueryResultResource<ListValueResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.ListListValuesError, ex.Message);
            _logger.LogError(ex, message);
            return new QueryResultResource<ListValueResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Fetches one list by id and maps the repository Result to a ResultResource.
    /// </summary>
    public async Task<ResultResource<ListResource>> GetListAsync(int listId)
    {
        try
        {
            // Ids must be at least 1; for example, 0 or -3 fails here and comes back as a
            // GetListError result.
            EnsureArg.IsGt(listId, 0, nameof(listId));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "List", listId));
            }

            Result<Common.Domain.Model.List> list = await _listRepository.GetListAsync(listId);
            return _mapper.Map<Result<Common.Domain.Model.List>, ResultResource<ListResource>>(list);
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new ResultResource<ListResource>(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new ResultResource<ListResource>(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new ResultResource<ListResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.GetListError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ListResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Single list-value counterpart of GetListAsync; the forbidden message names the type
    /// "ListValue" together with the requested id.
    /// </summary>
    public async Task<ResultResource<ListValueResource>> GetListValueAsync(int listValueId)
    {
        try
        {
            EnsureArg.IsGt(listValueId, 0, nameof(listValueId));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "ListValue", listValueId));
            }

            Result<ListValue> listValue = await _listRepository.GetListValueAsync(listValueId);
            return _mapper.Map<Result<ListValue>, ResultResource<ListValueResource>>(listValue);
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new ResultResource<ListValueResource>(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new ResultResource<ListValueResource>(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new ResultResource<ListValueResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.GetListValueError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ListValueResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Creates a list: the builder turns the resource into a domain List, and AddListAsync saves it
    /// and returns the reloaded entity.
    /// </summary>
    public async Task<ResultResource<ListResource>> CreateListAsync(NewListResource newListResource)
    {
        try
        {
            EnsureArg.IsNotNull(newListResource, nameof(newListResource));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "List"));
            }

            // The builder receives the permission service as well as the mapper.
            NewListBuilder builder = new NewListBuilder(_permissionSvc, _mapper);
            Common.Domain.Model.List newListToCreate = builder.BuildListForCreate(newListResource);
            Result<Common.Domain.Model.List> list = await AddListAsync(newListToCreate);
            return _mapper.Map<Result<Common.Domain.Model.List>, ResultResource<ListResource>>(list);
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new ResultResource<ListResource>(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new ResultResource<ListResource>(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new ResultResource<ListResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.CreateListError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ListResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Adds one value to an existing list, loading the list first so the builder can use its
    /// current number of values.
    /// </summary>
    public async Task<ResultResource<ListValueResource>> CreateListValueAsync(int listId, NewListValueResource newListValueResource)
    {
        try
        {
            EnsureArg.IsNotNull(newListValueResource, nameof(newListValueResource));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "ListValue"));
            }

            // The repository result is unwrapped straight to its Resource, so the list must exist
            // before the value can be built.
            Common.Domain.Model.List list = (await _listRepository.GetListAsync(listId)).Resource;
            NewListValueBuilder builder = new NewListValueBuilder(_mapper);
            // The list's current value count is passed with the list id; for example, with three
            // values already present the builder receives 3.
            Common.Domain.Model.ListValue newListValueToCreate = builder.BuildListValueForCreate(listId, list.Values.Count, newListValueResource);
            Result<Common.Domain.Model.ListValue> listValue = await AddListValueAsync(newListValueToCreate);
            return _mapper.Map<Result<Common.Domain.Model.ListValue>, ResultResource<ListValueResource>>(listValue);
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new ResultResource<ListValueResource>(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new ResultResource<ListValueResource>(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new ResultResource<ListValueResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.CreateListValueError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ListValueResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Updates a list and reconciles its values with the request. Values missing from the request
    /// are soft-deleted, known ids are updated and reordered, and entries without an id are added.
    /// The list is saved only when something changed.
    /// </summary>
    public async Task<ResultResource<ListResource>> UpdateListAsync(int listId, UpdateListResource updateListResource)
    {
        try
        {
            // Both guards run before the role check, so a bad id or a null body is reported as an
            // UpdateListError instead of as forbidden.
            EnsureArg.IsGt(listId, 0, nameof(listId));
            EnsureArg.IsNotNull(updateListResource, nameof(updateListResource));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "List", listId));
            }

            Common.Domain.Model.List list = (await _listRepository.GetListAsync(listId)).Resource;
            UpdateListSetter listSetter = new UpdateListSetter(list);
            // The setter applies the list's own changed fields and reports whether anything
            // differed; this value starts the modified flag.
            bool modified = listSetter.SetModifiedFields(updateListResource);
            // First pass soft-deletes each existing value whose id is absent from the request. An
            // empty request list matches nothing, so All returns true for every value and all of
            // them are flagged deleted.
            foreach (Common.Domain.Model.ListValue? listValue in list.Values)
            {
                if (updateListResource.Values.All(v => v.Id != listValue.Id))
                {
                    listValue.Deleted = true;
                    // The soft delete is staged through the repository here; it is saved later
                    // only through the UpdateListAsync call below.
                    _listRepository.Update(listValue);
                    modified = true;
                }
            }

            // Position in the request defines the order. For the request [id 5, new, id 9], value
            // 5 gets 0, the new value gets 1 and value 9 gets 2.
            int order = 0;
            foreach (ListValueResource? listValueResource in updateListResource.Values)
            {
                if (listValueResource.Id.HasValue)
                {
                    // SingleOrDefault throws when two existing values share the id. That exception
                    // ends up in the general catch.
                    Common.Domain.Model.ListValue? listValue = list.Values.SingleOrDefault(v => v.Id == listValueResource.Id);
                    // A request id that matches none of the list's values is skipped silently, but
                    // the order counter still advances past it.
                    if (listValue != null)
                    {
                        UpdateListValueSetter listValueSetter = new UpdateListValueSetter(listValue);
                        // The non-short-circuit |= always runs both setters, so the order is
                        // applied even when the fields were already changed.
                        modified |= listValueSetter.SetModifiedFields(listValueResource);
                        modified |= listValueSetter.SetOrder(order);
                    }
                }
                else
                {
                    // Entries with no id are new values, built with the current position as their
                    // order.
                    NewListValueBuilder builder = new NewListValueBuilder(_mapper);
                    Common.Domain.Model.ListValue newListValueToCreate = builder.BuildListValueForCreate(order, listValueResource);
                    await _listRepository.AddAsync(newListValueToCreate);
                    // The new value is attached to the loaded list and the flag is forced, so the
                    // save below always runs when a value was added.
                    list.Values.Add(newListValueToCreate);
                    modified = true;
                }

                order++;
            }

            // Only a detected change leads to a commit and reload; otherwise the loaded list is
            // mapped back as it is, with no write.
            if (modified)
            {
                Common.Domain.Model.List updatedList = await UpdateListAsync(list);
                return _mapper.Map<Result<Common.Domain.Model.List>, ResultResource<ListResource>>(new Result<Common.Domain.Model.List>(updatedList));
            }

            return _mapper.Map<Result<Common.Domain.Model.List>, ResultResource<ListResource>>(new Result<Common.Domain.Model.List>(list));
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new ResultResource<ListResource>(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new ResultResource<ListResource>(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new ResultResource<ListResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.UpdateListError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ListResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Updates the fields of a single list value and commits only when the setter reports that
    /// something differed.
    /// </summary>
    public async Task<ResultResource<ListValueResource>> UpdateListValueAsync(int listValueId, UpdateListValueResource updateListValueResource)
    {
        try
        {
            EnsureArg.IsGt(listValueId, 0, nameof(listValueId));
            EnsureArg.IsNotNull(updateListValueResource, nameof(updateListValueResource));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "ListValue", listValueId));
            }

            Common.Domain.Model.ListValue listValue = (await _listRepository.GetListValueAsync(listValueId)).Resource;
            UpdateListValueSetter listValueSetter = new UpdateListValueSetter(listValue);
            // The setter's return value decides whether any database write happens.
            bool modified = listValueSetter.SetModifiedFields(updateListValueResource);
            if (modified)
            {
                Common.Domain.Model.ListValue updatedListValue = await UpdateListValueAsync(listValue);
                return _mapper.Map<Result<Common.Domain.Model.ListValue>, ResultResource<ListValueResource>>(new Result<Common.Domain.Model.ListValue>(updatedListValue));
            }

            // Nothing changed, so the entity as loaded is returned without a save.
            return _mapper.Map<Result<Common.Domain.Model.ListValue>, ResultResource<ListValueResource>>(new Result<Common.Domain.Model.ListValue>(listValue));
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new ResultResource<ListValueResource>(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new ResultResource<ListValueResource>(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new ResultResource<ListValueResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.UpdateListValueError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ListValueResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Deletes a list, either by purging it from the store or by soft-deleting it together with all
    /// of its values, after refusing lists that are still used by fields.
    /// </summary>
    public async Task<DeleteResultResource> DeleteListAsync(int listId, DeleteResource deleteResource)
    {
        try
        {
            EnsureArg.IsGt(listId, 0, nameof(listId));
            EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "List", listId));
            }

            // Loads the list through the delete-specific repository query, because CheckListInUse
            // needs the list's Fields.
            Common.Domain.Model.List list = (await _listRepository.GetListForDelete(listId)).Resource;
            // Must run before any change is staged; if the list is in use, the exception leaves
            // the method before anything is removed or flagged.
            CheckListInUse(list, deleteResource.Purge);
            UpdateListSetter listSetter = new UpdateListSetter(list);
            // The result always carries the id; Purged or Deleted is set only on the branch that
            // actually acts.
            DeleteResultResource result = new DeleteResultResource
            {
                Id = listId
            };
            // Purge removes the list through the repository and commits at once.
            if (deleteResource.Purge)
            {
                await PurgeListAsync(list);
                result.Purged = true;
            }
            else if (listSetter.SetDeleted(true))
            {
                // Cascades the soft delete to every value; each value setter's return is ignored
                // because the list-level save below commits them together.
                list.Values.ForEach(v =>
                {
                    UpdateListValueSetter valueSetter = new UpdateListValueSetter(v);
                    valueSetter.SetDeleted(true);
                });
                await UpdateListAsync(list);
                result.Deleted = true;
            }

            return result;
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new DeleteResultResource(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new DeleteResultResource(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new DeleteResultResource(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.DeleteListError, ex.Message);
            _logger.LogError(ex, message);
            return new DeleteResultResource(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Throws ObjectInUseException when fields still refer to the list. A purge counts every field,
    /// while a soft delete counts only fields not yet deleted. For example, a list whose only field
    /// is soft-deleted can be soft-deleted but not purged.
    /// </summary>
    private static void CheckListInUse(Common.Domain.Model.List list, bool forPurge)
    {
        IEnumerable<Common.Domain.Model.Field> fields = forPurge ? list.Fields : list.Fields.Where(f => !f.Deleted);
        if (fields.Any())
        {
            throw new ObjectInUseException(string.Format(Resources.ListInUse, list.Name));
        }
    }

    /// <summary>
    /// Deletes one list value, either by removing it (purge) or by setting its deleted flag. Unlike
    /// DeleteListAsync, there is no in-use check.
    /// </summary>
    public async Task<DeleteResultResource> DeleteListValueAsync(int listValueId, DeleteResource deleteResource)
    {
        try
        {
            EnsureArg.IsGt(listValueId, 0, nameof(listValueId));
            EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "ListValue", listValueId));
            }

            Common.Domain.Model.ListValue listValue = (await _listRepository.GetListValueAsync(listValueId)).Resource;
            UpdateListValueSetter listValueSetter = new UpdateListValueSetter(listValue);
            DeleteResultResource result = new DeleteResultResource
            {
                Id = listValueId
            };
            // The purge path removes the value and commits in RemoveListValueAsync.
            if (deleteResource.Purge)
            {
                await RemoveListValueAsync(listValue);
                result.Purged = true;
            }
            else if (listValueSetter.SetDeleted(true))
            {
                await UpdateListValueAsync(listValue);
                result.Deleted = true;
            }

            return result;
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new DeleteResultResource(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new DeleteResultResource(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new DeleteResultResource(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.DeleteListValueError, ex.Message);
            _logger.LogError(ex, message);
            return new DeleteResultResource(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Exports either every list or the lists named in a comma-separated id string.
    /// </summary>
    public async Task<ResultResource<ExportResource>> ExportAsync(ExportListQueryResource queryResource)
    {
        try
        {
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Service"));
            }

            Result<Export>? export;
            // A null or empty id string selects the repository's full export.
            if (string.IsNullOrEmpty(queryResource.ListIds))
            {
                export = await _listRepository.ExportAsync();
            }
            else
            {
                // Each comma-separated piece goes through int.Parse. Surrounding spaces are
                // accepted, but an empty or non-numeric piece such as "3,,5" throws a
                // FormatException, which the general catch reports as an ExportListError.
                int[]? listIds = queryResource.ListIds?.Split(',')
                    .Select(int.Parse).ToArray() ?? [];
                // Repeated ids are collapsed before the repository call; for example, "3,5,3"
                // becomes [3, 5].
                int[] uniqueListValuesToExport = listIds.Distinct().ToArray();
                export = await _listRepository.ExportAsync(uniqueListValuesToExport);
            }

            return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(export);
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new ResultResource<ExportResource>(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new ResultResource<ExportResource>(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new ResultResource<ExportResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.ExportListError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ExportResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Exports a single list by id; an id below 1 is rejected by the guard and returned as an
    /// ExportListError result.
    /// </summary>
    public async Task<ResultResource<ExportResource>> ExportAsync(int listId)
    {
        try
        {
            EnsureArg.IsGt(listId, 0, nameof(listId));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "List", listId));
            }

            Result<Export> export = await _listRepository.ExportAsync(listId);
            return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(export);
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new ResultResource<ExportResource>(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new ResultResource<ExportResource>(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new ResultResource<ExportResource>(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.ExportListError, ex.Message);
            _logger.LogError(ex, message);
            return new ResultResource<ExportResource>(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Maps the import resource to a domain ListImport and hands it to the repository together with
    /// the current user name. On success it returns an empty ImportResultResource.
    /// </summary>
    public async Task<ImportResultResource> ImportAsync(ListImportResource importResource)
    {
        try
        {
            EnsureArg.IsNotNull(importResource, nameof(importResource));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Service"));
            }

            ListImport import = _mapper.Map<ListImportResource, ListImport>(importResource);
            // The user name is read from the permission service at call time and passed with the
            // import.
            await _listRepository.ImportAsync(import, _permissionSvc.GetUserName());
            return new ImportResultResource();
        }
        catch (ResourceNotFoundException fex)
        {
            _logger.LogError(fex, "Resource not found.");
            return new ImportResultResource(fex);
        }
        catch (ResourceForbiddenException fex)
        {
            _logger.LogError(fex, "Resource forbidden.");
            return new ImportResultResource(fex);
        }
        catch (TokenExpiredException tex)
        {
            _logger.LogError(tex, "Token expired.");
            return new ImportResultResource(tex);
        }
        catch (Exception ex)
        {
            string message = string.Format(Resources.ImportListError, ex.Message);
            _logger.LogError(ex, message);
            return new ImportResultResource(message, ex.StackTrace);
        }
    }

    /// <summary>
    /// Stages the new list, commits it, then reloads it through the repository. The reload runs
    /// only if the commit succeeded.
    /// </summary>
    private async Task<Result<Common.Domain.Model.List>> AddListAsync(Common.Domain.Model.List list)
    {
        try
        {
            Result<Common.Domain.Model.List> newList = await _listRepository.AddAsync(list);
            await _unitOfWork.CompleteAsync();
            await _listRepository.ReloadAsync(newList.Resource);
            return newList;
        }
        catch (DbUpdateException ex)
        {
            string message = $"{nameof(AddListAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Same stage, commit and reload sequence as AddListAsync, applied to a single list value.
    /// </summary>
    private async Task<Result<Common.Domain.Model.ListValue>> AddListValueAsync(Common.Domain.Model.ListValue listValue)
    {
        try
        {
            Result<Common.Domain.Model.ListValue> newListValue = await _listRepository.AddAsync(listValue);
            await _unitOfWork.CompleteAsync();
            await _listRepository.ReloadAsync(newListValue.Resource);
            return newListValue;
        }
        catch (DbUpdateException ex)
        {
            string message = $"{nameof(AddListValueAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Marks the list as updated in the repository, then commits. The commit also saves anything
    /// else staged on the same unit of work, such as the soft-deleted or newly added values from
    /// the public UpdateListAsync.
    /// </summary>
    private async Task<Common.Domain.Model.List> UpdateListAsync(Common.Domain.Model.List list)
    {
        try
        {
            Common.Domain.Model.List updatedList = _listRepository.Update(list);
            // The reload follows the commit, so the returned list is reloaded only after a
            // successful save.
            await _unitOfWork.CompleteAsync();
            await _listRepository.ReloadAsync(updatedList);
            return updatedList;
        }
        catch (DbUpdateException ex)
        {
            string message = $"{nameof(UpdateListAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Single-value version of UpdateListAsync: update, commit, reload, return the updated entity.
    /// </summary>
    private async Task<Common.Domain.Model.ListValue> UpdateListValueAsync(Common.Domain.Model.ListValue listValue)
    {
        try
        {
            Common.Domain.Model.ListValue updatedListValue = _listRepository.Update(listValue);
            await _unitOfWork.CompleteAsync();
            await _listRepository.ReloadAsync(updatedListValue);
            return updatedListValue;
        }
        catch (DbUpdateException ex)
        {
            string message = $"{nameof(UpdateListValueAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Removes the list and commits with no reload, because nothing remains to return.
    /// </summary>
    private async Task PurgeListAsync(Common.Domain.Model.List list)
    {
        try
        {
            _listRepository.Remove(list);
            await _unitOfWork.CompleteAsync();
        }
        catch (DbUpdateException ex)
        {
            string message = $"{nameof(PurgeListAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Removes one list value and commits; as with a list purge, the caller receives only a status.
    /// </summary>
    private async Task RemoveListValueAsync(Common.Domain.Model.ListValue listValue)
    {
        try
        {
            _listRepository.Remove(listValue);
            await _unitOfWork.CompleteAsync();
        }
        catch (DbUpdateException ex)
        {
            string message = $"{nameof(RemoveListValueAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }
}
