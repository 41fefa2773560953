/*
 * Serves the offering endpoints. It turns request resources into domain queries or entities with
 * AutoMapper, calls the offering repository, and maps the results back into resource wrappers.
 * Every public method runs its work inside a try block and turns each failure into a result object
 * that carries the error, logging it first instead of throwing. Writes go through private helpers
 * that stage a change on a repository and commit it with the unit of work's CompleteAsync; adds
 * and updates then reload the entity before returning it. Role checks against the permission
 * service come before any repository write, and the config cache feeds one setting into the
 * offering details mapping.
 */
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Api.Service.Config;
using Evmeto.AutomationPortal.Api.Service.Field;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.Offering;

public class OfferingSvc : IOfferingSvc
{
    private readonly IPermissionSvc _permissionSvc;
    private readonly IOfferingRepository _offeringRepository;
    /// <summary>
    /// Used only by PurgeOfferingAsync; every other read and write goes through the offering
    /// repository.
    /// </summary>
    private readonly IMaintenanceRepository _maintenanceRepository;
    private readonly IMapper _mapper;
    /// <summary>
    /// The single commit point: repository calls in this class only stage changes until
    /// CompleteAsync is awaited in one of the private helpers.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<OfferingSvc> _logger;
    /// <summary>
    /// Built in the constructor from the settings repository, which is not kept as a field;
    /// MapConfig reads ConfigSettings from it whenever offering details are mapped.
    /// </summary>
    private readonly ConfigCache _configCache;

    public OfferingSvc(IPermissionSvc permissionSvc,
        IOfferingRepository offeringRepository,
        IMaintenanceRepository maintenanceRepository,
        IConfigSettingsRepository configSettingsRepository,
        IMapper mapper,
        IUnitOfWork unitOfWork,
        ILogger<OfferingSvc> logger)
    {
        // Each dependency is checked before it is assigned, so a missing registration fails at
        // construction with an argument exception instead of surfacing later as a null reference
        // inside a request.
        EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
        EnsureArg.IsNotNull(offeringRepository, nameof(offeringRepository));
        EnsureArg.IsNotNull(maintenanceRepository, nameof(maintenanceRepository));
        EnsureArg.IsNotNull(configSettingsRepository, nameof(configSettingsRepository));
        EnsureArg.IsNotNull(mapper, nameof(mapper));
        EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
        EnsureArg.IsNotNull(logger, nameof(logger));

        _permissionSvc = permissionSvc;
        _offeringRepository = offeringRepository;
        _maintenanceRepository = maintenanceRepository;
        _mapper = mapper;
        _unitOfWork = unitOfWork;
        _logger = logger;
        // One ConfigCache exists per service instance; how long its settings stay cached depends
        // on ConfigCache and on how this service is registered.
        _configCache = new ConfigCache(configSettingsRepository);
    }

    #region IOfferingSvc

    public async Task<QueryResultResource<OfferingOrFolderResource>> GetOfferingsAsync(
        OfferingOrFolderQueryResource queryResource)
    {
        // Handler order matters: the specific exception types must come before the general
        // Exception handler or they would never be reached. OrderByException keeps its own
        // message, while other failures, including the ArgumentNullException from the guard below,
        // are wrapped in the ListOfferingError format.
        try
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));

            // The repository works on the mapped OfferingQuery, not on the resource, so a new
            // field on the resource needs a matching map before it can affect the query.
            var query = _mapper.Map<OfferingOrFolderQueryResource, OfferingQuery>(queryResource);
            var offerings = await _offeringRepository.GetOfferingsAsync(query);

            var resource = _mapper.Map<QueryResult<Common.Domain.Model.Offering>,
                QueryResultResource<OfferingOrFolderResource>>(offerings);
            return resource;
        }
        catch (OrderByException e)
        {
            _logger.LogError(e, "Order by error.");
            // Built from the raw message and stack trace, so the caller sees the ordering error
            // text without the ListOfferingError wording used by the general handler.
            return new QueryResultResource<OfferingOrFolderResource>(e.Message, e.StackTrace);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            // Passes the exception object itself, unlike the message-and-trace constructor used
            // for the other failures.
            return new QueryResultResource<OfferingOrFolderResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.ListOfferingError, e.Message);
            _logger.LogError(e, message);
            return new QueryResultResource<OfferingOrFolderResource>(message, e.StackTrace);
        }
    }

    /// <summary>
    /// Same flow and the same error wording as GetOfferingsAsync; only the repository call that
    /// selects the favorites differs.
    /// </summary>
    public async Task<QueryResultResource<OfferingOrFolderResource>> GetFavoriteOfferingsAsync(
        OfferingOrFolderQueryResource queryResource)
    {
        try
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            
            var query = _mapper.Map<OfferingOrFolderQueryResource, OfferingQuery>(queryResource);
            var offerings = await _offeringRepository.GetFavoriteOfferingsAsync(query);

            var resource = _mapper.Map<QueryResult<Common.Domain.Model.Offering>,
                QueryResultResource<OfferingOrFolderResource>>(offerings);
            return resource;
        }
        catch (OrderByException e)
        {
            _logger.LogError(e, "Order by error.");
            return new QueryResultResource<OfferingOrFolderResource>(e.Message, e.StackTrace);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new QueryResultResource<OfferingOrFolderResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.ListOfferingError, e.Message);
            _logger.LogError(e, message);
            return new QueryResultResource<OfferingOrFolderResource>(message, e.StackTrace);
        }
    }

    public async Task<ResultResource<OfferingDetailsResource>> GetOfferingAsync(int offeringId)
    {
        try
        {
            // IsGt rejects zero and negatives. For example, offeringId 0 throws
            // ArgumentOutOfRangeException, which the general handler returns as a GetOfferingError
            // result rather than a not-found one.
            EnsureArg.IsGt(offeringId, 0, nameof(offeringId));

            var offering = await _offeringRepository.GetOfferingAsync(offeringId);
            
            // MapConfig runs as the per-call options callback, so the StayOnRequest setting is
            // placed in the mapping context's Items under that key before the mapping starts. This
            // is the only mapping in the class that receives it.
            return _mapper.Map<Result<Common.Domain.Model.Offering>, ResultResource<OfferingDetailsResource>>(offering, opt =>
                MapConfig(opt.Items));
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new ResultResource<OfferingDetailsResource>(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new ResultResource<OfferingDetailsResource>(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new ResultResource<OfferingDetailsResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.GetOfferingError, e.Message);
            _logger.LogError(e, message);
            return new ResultResource<OfferingDetailsResource>(message, e.StackTrace);
        }
    }

    public async Task<ResultResource<OfferingMarkdownResource>> GetOfferingMarkdownAsync(int offeringId)
    {
        try
        {
            EnsureArg.IsGt(offeringId, 0, nameof(offeringId));

            // Get the Offering to see if a user is authorized to access
            var offering = (await _offeringRepository.GetOfferingAsync(offeringId)).Resource;
            // The offering is loaded only to decide access. The markdown is read after
            // authorization succeeds, so a denied caller never triggers the markdown query and
            // gets a ResourceForbidden result instead.
            var authResult = await _permissionSvc.IsOfferingAuthorizedAsync(offering);
            if (!authResult)
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Offering",
                    offeringId));
            }
            
            // Fetched by offering id, not by a markdown id; the markdown is addressed through its
            // owning offering throughout this class.
            var attr = await _offeringRepository.GetOfferingMarkdownAsync(offeringId);
            return _mapper.Map<Result<OfferingMarkdown>, ResultResource<OfferingMarkdownResource>>(attr);
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new ResultResource<OfferingMarkdownResource>(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new ResultResource<OfferingMarkdownResource>(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new ResultResource<OfferingMarkdownResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.GetOfferingMarkdownError, e.Message);
            _logger.LogError(e, message);
            return new ResultResource<OfferingMarkdownResource>(message, e.StackTrace);
        }
    }

    public async Task<ResultResource<OfferingResource>> CreateOfferingAsync(
        NewOfferingResource newOfferingResource)
    {
        try
        {
            EnsureArg.IsNotNull(newOfferingResource, nameof(newOfferingResource));

            // Check user is authorized to create a new Offering
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                // Reached when the caller is neither administrator nor developer. It is thrown
                // inside the try so that the ResourceForbiddenException handler below returns it
                // as a result.
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "Offering"));
            }

            // The builder receives the permission service and the mapper, so it can draw on the
            // current user and the mapping profile; the built entity is then committed and
            // reloaded by AddOfferingAsync.
            var newOfferingBuilder = new NewOfferingBuilder(_permissionSvc, _mapper);
            var offering = newOfferingBuilder.BuildOfferingForCreate(newOfferingResource);
            var newOffering = await AddOfferingAsync(offering);
            // Maps the Result returned by AddOfferingAsync, which holds the entity after its
            // reload.
            return _mapper.Map<Result<Common.Domain.Model.Offering>, ResultResource<OfferingResource>>(newOffering);
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new ResultResource<OfferingResource>(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new ResultResource<OfferingResource>(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new ResultResource<OfferingResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.CreateOfferingError, e.Message);
            _logger.LogError(e, message);
            return new ResultResource<OfferingResource>(message, e.StackTrace);
        }
    }

    public async Task<ResultResource<OfferingResource>> UpdateOfferingAsync(
        int offeringId,
        UpdateOfferingResource updateOfferingResource)
    {
        try
        {
            EnsureArg.IsGt(offeringId, 0, nameof(offeringId));
            EnsureArg.IsNotNull(updateOfferingResource, nameof(updateOfferingResource));

            // Check user is authorized to update the Offering
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Offering",
                    offeringId));
            }

            // Loaded before the setter runs, so the setter works on the stored entity and only the
            // fields it changes differ from the database.
            var offering = (await _offeringRepository.GetOfferingAsync(offeringId)).Resource;

            var offeringSetter = new UpdateOfferingSetter(offering);
            // SetModifiedFields reports whether it changed anything. When it reports false, no
            // Update call or commit happens and the loaded offering is returned as it was read.
            var modified = offeringSetter.SetModifiedFields(updateOfferingResource);
            if (modified)
            {
                // Goes through the private overload, which stages, commits and reloads. That
                // overload returns the bare entity, so it is wrapped in a new Result here for the
                // mapper.
                offering = await UpdateOfferingAsync(offering);
                return _mapper.Map<Result<Common.Domain.Model.Offering>, ResultResource<OfferingResource>>(
                    new Result<Common.Domain.Model.Offering>(offering));
            }

            // No update, return passed in model
            return _mapper.Map<Result<Common.Domain.Model.Offering>, ResultResource<OfferingResource>>(
                new Result<Common.Domain.Model.Offering>(offering));
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new ResultResource<OfferingResource>(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new ResultResource<OfferingResource>(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new ResultResource<OfferingResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.UpdateOfferingError, e.Message);
            _logger.LogError(e, message);
            return new ResultResource<OfferingResource>(message, e.StackTrace);
        }
    }

    public async Task<DeleteResultResource> DeleteOfferingAsync(int offeringId,
        DeleteResource deleteResource)
    {
        try
        {
            EnsureArg.IsGt(offeringId, 0, nameof(offeringId));
            EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));

            // Check user is authorized to delete the Offering
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Offering",
                    offeringId));
            }

            EnsureArg.IsGt(offeringId, 0, nameof(offeringId));
            EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));

            // Loaded with its children because the soft-delete branch iterates offering.Children,
            // and UpdateOfferingRecursiveAsync stops when Children is null.
            var offering = (await _offeringRepository.GetOfferingWithChildrenAsync(offeringId)).Resource;

            var offeringSetter = new UpdateOfferingSetter(offering);

            // Starts with only Id set. Purged or Deleted is switched on by whichever branch runs;
            // if neither runs, the caller gets the Id with both flags left at their defaults.
            var result = new DeleteResultResource
            {
                Id = offeringId
            };
       
            // Purge takes priority. With Purge true the offering is purged through the maintenance
            // repository and SetDeleted is never called; with Purge false the soft delete runs
            // only when SetDeleted reports true.
            if (deleteResource.Purge)
            {
                await PurgeOfferingAsync(offering);
                result.Purged = true;
            }
            else if (offeringSetter.SetDeleted(true))
            {
                // Flags the fields of the offering itself and of each direct child before the
                // update is staged, so they are saved by the same commit as the offering.
                offering.Fields.ForEach(field =>
                {
                    var fieldSetter =new UpdateFieldSetter(field);
                    fieldSetter.SetDeleted(true);
                });
                foreach (var child in offering.Children)
                {
                    child.Fields.ForEach(field =>
                    {
                        var fieldSetter =new UpdateFieldSetter(field);
                        fieldSetter.SetDeleted(true);
                    });
                }
                
                // The private UpdateOfferingAsync first marks every descendant offering deleted
                // through the recursive pass, then commits everything in one CompleteAsync. For
                // example, with A containing B and B containing C, deleting A marks B and C as
                // well.
                await UpdateOfferingAsync(offering);
                result.Deleted = true;
            }
            return result;
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new DeleteResultResource(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new DeleteResultResource(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new DeleteResultResource(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.DeleteOfferingError, e.Message);
            _logger.LogError(e, message);
            return new DeleteResultResource(message, e.StackTrace);
        }
    }

    public async Task<ResultResource<OfferingMarkdownResource>> CreateMarkdownAsync(int offeringId,
        NewOfferingMarkdownResource newOfferingMarkdownResource)
    {
        try
        {
            EnsureArg.IsNotNull(newOfferingMarkdownResource, nameof(newOfferingMarkdownResource));

            // Check user is authorized to create new OfferingMarkdown
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "OfferingMarkdown"));
            }

            var newMarkdownBuilder = new NewOfferingMarkdownBuilder(_permissionSvc, _mapper);
            // The builder binds the new markdown to offeringId. No separate positive-id guard runs
            // before this in this method.
            var markdown = newMarkdownBuilder.BuildOfferingMarkdownForCreate(offeringId, newOfferingMarkdownResource);
            // Commits and reloads through AddOfferingMarkdownAsync; a DbUpdateException there
            // comes back wrapped in a PortalApiException and reaches the general handler below.
            var newMarkdown = await AddOfferingMarkdownAsync(markdown);
            return _mapper.Map<Result<OfferingMarkdown>, ResultResource<OfferingMarkdownResource>>(newMarkdown);
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new ResultResource<OfferingMarkdownResource>(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new ResultResource<OfferingMarkdownResource>(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new ResultResource<OfferingMarkdownResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.CreateOfferingMarkdownError, e.Message);
            _logger.LogError(e, message);
            return new ResultResource<OfferingMarkdownResource>(message, e.StackTrace);
        }
    }

    public async Task<ResultResource<OfferingMarkdownResource>> UpdateMarkdownAsync(int offeringId,
        UpdateOfferingMarkdownResource updateOfferingMarkdownResource)
    {
        try
        {
            EnsureArg.IsGt(offeringId, 0, nameof(offeringId));
            EnsureArg.IsNotNull(updateOfferingMarkdownResource, nameof(updateOfferingMarkdownResource));

            // Check user is authorized to update the OfferingMarkdown
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Offering",
                    offeringId));
            }

            // The markdown is located by its owning offering's id, matching how
            // GetOfferingMarkdownAsync reads it.
            var markdown = (await _offeringRepository.GetOfferingMarkdownAsync(offeringId)).Resource;

            var markdownSetter = new UpdateOfferingMarkdownSetter(markdown);
            // Same modified-or-not split as UpdateOfferingAsync: when nothing changed, no write
            // happens and the loaded markdown is returned as it was read.
            var modified = markdownSetter.SetModifiedFields(updateOfferingMarkdownResource);

            if (modified)
            {
                markdown = await UpdateOfferingMarkdownAsync(markdown);
                return _mapper.Map<Result<OfferingMarkdown>, ResultResource<OfferingMarkdownResource>>(
                    new Result<OfferingMarkdown>(markdown));
            }

            // No update, return passed in model
            return _mapper.Map<Result<OfferingMarkdown>, ResultResource<OfferingMarkdownResource>>(
                new Result<OfferingMarkdown>(markdown));
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new ResultResource<OfferingMarkdownResource>(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new ResultResource<OfferingMarkdownResource>(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new ResultResource<OfferingMarkdownResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.UpdateOfferingMarkdownError, e.Message);
            _logger.LogError(e, message);
            return new ResultResource<OfferingMarkdownResource>(message, e.StackTrace);
        }
    }

    public async Task<DeleteMarkdownResultResource> DeleteMarkdownAsync(int offeringId)
    {
        try
        {
            EnsureArg.IsGt(offeringId, 0, nameof(offeringId));

            // Check user is authorized to delete the OfferingMarkdown
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Offering",
                    offeringId));
            }

            // Loaded first because Remove needs the entity instance rather than an id.
            var markdownData = (await _offeringRepository.GetOfferingMarkdownAsync(offeringId)).Resource;
            await RemoveOfferingMarkdownAsync(markdownData);

            // A default result signals success; the failure handlers below return the same type
            // built from an exception or a message.
            return new DeleteMarkdownResultResource();
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new DeleteMarkdownResultResource(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new DeleteMarkdownResultResource(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new DeleteMarkdownResultResource(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.DeleteOfferingError, e.Message);
            _logger.LogError(e, message);
            return new DeleteMarkdownResultResource(message, e.StackTrace);
        }
    }

    public async Task<ResultResource<ExportResource>> ExportAsync(ExportOfferingQueryResource queryResource)
    {
        try
        {
            // Check user is authorized to export Offerings
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Service"));
            }

            // Selection order: an explicit id list, then a folder, then the service. For example,
            // OfferingIds empty with FolderId 7 exports folder 7, while OfferingIds empty with no
            // FolderId exports the whole ServiceId.
            if (string.IsNullOrEmpty(queryResource.OfferingIds))
            {
                if (queryResource.FolderId.HasValue)
                {
                    var export = await _offeringRepository.ExportByFolderIdAsync(queryResource.FolderId.Value);
                    return _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(export);
                }

                var serviceExport = await _offeringRepository.ExportByServiceIdAsync(queryResource.ServiceId);
                return _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(serviceExport);
            }

            // Parses a comma-separated list, e.g. "4,9,4" becomes [4, 9, 4] and then [4, 9] after
            // Distinct below. A non-numeric or empty entry, as in "4,,9", makes int.Parse throw
            // FormatException, which the general handler returns as an ExportOfferingError result.
            var idList = queryResource.OfferingIds?.Split(',').Select(int.Parse).ToArray() ?? [];
            // With ids present, FolderId still chooses the folder export over the service export;
            // the ids are deduplicated before either repository call.
            if (queryResource.FolderId.HasValue)
            {
                var export = await
                    _offeringRepository.ExportByFolderIdAsync(queryResource.FolderId.Value, idList.Distinct().ToArray());

                return _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(export);
            }

            var serviceIdExport =
                await _offeringRepository.ExportByServiceIdAsync(queryResource.ServiceId, idList.Distinct().ToArray());

            return _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(serviceIdExport);
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new ResultResource<ExportResource>(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new ResultResource<ExportResource>(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new ResultResource<ExportResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.ExportOfferingError, e.Message);
            _logger.LogError(e, message);
            return new ResultResource<ExportResource>(message, e.StackTrace);
        }
    }

    public async Task<ResultResource<ExportResource>> ExportAsync(int offeringId)
    {
        try
        {
            EnsureArg.IsGt(offeringId, 0, nameof(offeringId));

            // Check user is authorized to export the Offering
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Offering",
                    offeringId));
            }

            // Exports a single offering by id; the positive-id guard and the role check both run
            // before the repository is touched.
            var export = await _offeringRepository.ExportAsync(offeringId);
            return _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(export);
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new ResultResource<ExportResource>(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new ResultResource<ExportResource>(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new ResultResource<ExportResource>(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.ExportOfferingError, e.Message);
            _logger.LogError(e, message);
            return new ResultResource<ExportResource>(message, e.StackTrace);
        }
    }

    public async Task<ImportResultResource> ImportAsync(OfferingImportResource importResource)
    {
        try
        {
            EnsureArg.IsNotNull(importResource, nameof(importResource));

            // Check user is authorized to import Offerings
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Offering"));
            }

            // The resource is mapped to the domain import model first, and the repository receives
            // it together with the current user's name, so the import is tied to the caller.
            var import = _mapper.Map<OfferingImportResource, Domain.ImportExport.OfferingImport>(importResource);
            await _offeringRepository.ImportAsync(import, _permissionSvc.GetUserName());

            // Success carries no data; a failure anywhere in mapping or import is returned through
            // one of the exception constructors below.
            return new ImportResultResource();
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new ImportResultResource(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new ImportResultResource(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new ImportResultResource(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.ImportOfferingError, e.Message);
            _logger.LogError(e, message);
            return new ImportResultResource(message, e.StackTrace);
        }
    }

    public async Task<OfferingPermissionsResultResource> UpdatePermissionsAsync(
        OfferingPermissionsResource permissionsResource)
    {
        try
        {
            EnsureArg.IsNotNull(permissionsResource, nameof(permissionsResource));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "Permission"));
            }

            // The whole permission set is mapped and handed to the repository in one call; the
            // repository's OfferingPermissionsResult is mapped back unchanged in shape.
            var permissions =
                _mapper.Map<OfferingPermissionsResource, Common.Domain.Model.OfferingPermissions>(
                    permissionsResource);
            var result = await _offeringRepository.UpdatePermissionsAsync(permissions);

            return _mapper.Map<Domain.Query.OfferingPermissionsResult, OfferingPermissionsResultResource>(result);
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            return new OfferingPermissionsResultResource(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new OfferingPermissionsResultResource(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new OfferingPermissionsResultResource(e);
        }
        catch (Exception e)
        {
            var message = string.Format(Resources.UpdateOfferingPermissionError, e.Message);
            _logger.LogError(e, message);
            return new OfferingPermissionsResultResource(message, e.StackTrace);
        }
    }
    #endregion IOfferingSvc

    /// <summary>
    /// Purges the <see cref="Common.Domain.Model.Offering"/>
    /// </summary>
    /// <param name="offering"></param>
    /// <returns></returns>
    /// <exception cref="PortalApiException"></exception>
    private async Task PurgeOfferingAsync(Common.Domain.Model.Offering offering)
    {
        // Purging goes through the maintenance repository but commits through the shared unit of
        // work, so any other changes staged on that unit are committed together with it.
        try
        {
            _maintenanceRepository.PurgeOffering(offering);
            await _unitOfWork.CompleteAsync();
        }
        catch (DbUpdateException e)
        {
            // Combines the outer and inner messages into one string, e.g. "PurgeOfferingAsync
            // error. <outer> <inner>", because the database detail is often only on
            // InnerException. The resulting PortalApiException is handled by the public caller's
            // handlers.
            var message = $"{nameof(PurgeOfferingAsync)} error. {e.Message} {e.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Adds a new <see cref="Common.Domain.Model.Offering" />
    /// </summary>
    /// <param name="offering"></param>
    /// <returns></returns>
    private async Task<Result<Common.Domain.Model.Offering>> AddOfferingAsync(
        Common.Domain.Model.Offering offering)
    {
        try
        {
            // AddAsync stages the entity and returns a Result around it. The commit follows, and
            // only after that can the reload see the stored row, so the order of these three calls
            // matters.
            var newOffering = await _offeringRepository.AddAsync(offering);
            await _unitOfWork.CompleteAsync();

            await _offeringRepository.ReloadAsync(newOffering.Resource);

            return newOffering;
        }
        catch (DbUpdateException e)
        {
            var message = $"{nameof(AddOfferingAsync)} error. {e.Message} {e.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Updates an existing <see cref="Common.Domain.Model.Offering"/>
    /// </summary>
    /// <param name="offering"></param>
    /// <returns></returns>
    private async Task<Common.Domain.Model.Offering> UpdateOfferingAsync(Common.Domain.Model.Offering offering)
    {
        try
        {
            // Must run before Update and the commit, so that every descendant staged here is saved
            // by the same CompleteAsync.
            await UpdateOfferingRecursiveAsync(offering);

            var updatedOffering = _offeringRepository.Update(offering);
            await _unitOfWork.CompleteAsync();

            // The entity is reloaded after the commit and then returned, so callers map the
            // refreshed instance rather than the one they passed in.
            await _offeringRepository.ReloadAsync(updatedOffering);

            return updatedOffering;
        }
        catch (DbUpdateException e)
        {
            var message = $"{nameof(UpdateOfferingAsync)} error. {e.Message} {e.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    private async Task UpdateOfferingRecursiveAsync(Common.Domain.Model.Offering offering)
    {
        // Set children (Folders) Deleted
        if (offering.Children == null)
        {
            // Base case of the recursion: an offering whose Children is null ends that branch.
            return;
        }

        // Depth-first walk: each child is marked deleted and staged, then reloaded with its own
        // children and recursed into. No commit happens here; the caller commits the whole tree at
        // once. Each level costs one GetOfferingWithChildrenAsync call per child.
        foreach (var child in offering.Children)
        {
            var offeringSetter = new UpdateOfferingSetter(child);
            offeringSetter.SetDeleted(true);
            _offeringRepository.Update(child);
            // Check for children and repeat
            var recursiveChild = (await _offeringRepository.GetOfferingWithChildrenAsync(child.Id)).Resource;
            // Recurses on the freshly loaded child rather than on the one in the parent's
            // collection, so grandchildren are present even when the parent was loaded only one
            // level deep.
            await UpdateOfferingRecursiveAsync(recursiveChild);
        }
    }

    /// <summary>
    /// Adds a new <see cref="Common.Domain.Model.OfferingMarkdown" />
    /// </summary>
    /// <param name="offeringMarkdown"></param>
    /// <returns></returns>
    private async Task<Result<Common.Domain.Model.OfferingMarkdown>> AddOfferingMarkdownAsync(
        Common.Domain.Model.OfferingMarkdown offeringMarkdown)
    {
        try
        {
            // Same stage, commit, reload sequence as AddOfferingAsync, but using the
            // markdown-specific repository methods.
            var newOfferingMarkdown = await _offeringRepository.AddMarkdownAsync(offeringMarkdown);
            await _unitOfWork.CompleteAsync();

            await _offeringRepository.ReloadMarkdownAsync(newOfferingMarkdown.Resource);

            return newOfferingMarkdown;
        }
        catch (DbUpdateException e)
        {
            var message = $"{nameof(AddOfferingAsync)} error. {e.Message} {e.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Updates an existing <see cref="Common.Domain.Model.OfferingMarkdown"/>
    /// </summary>
    /// <param name="offeringMarkdown"></param>
    /// <returns></returns>
    private async Task<Common.Domain.Model.OfferingMarkdown> UpdateOfferingMarkdownAsync(
        Common.Domain.Model.OfferingMarkdown offeringMarkdown)
    {
        try
        {
            // UpdateMarkdown stages the change and returns the entity, which is committed and then
            // reloaded before it is handed back to UpdateMarkdownAsync.
            var updatedOfferingMarkdown = _offeringRepository.UpdateMarkdown(offeringMarkdown);
            await _unitOfWork.CompleteAsync();

            await _offeringRepository.ReloadMarkdownAsync(updatedOfferingMarkdown);

            return updatedOfferingMarkdown;
        }
        catch (DbUpdateException e)
        {
            var message = $"{nameof(UpdateOfferingAsync)} error. {e.Message} {e.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    /// <summary>
    /// Removes an existing <see cref="Common.Domain.Model.OfferingMarkdown" />
    /// </summary>
    /// <param name="offeringMarkdown"></param>
    /// <returns></returns>
    private async Task RemoveOfferingMarkdownAsync(Common.Domain.Model.OfferingMarkdown offeringMarkdown)
    {
        try
        {
            // Remove only stages the deletion; the row is gone once CompleteAsync succeeds.
            _offeringRepository.Remove(offeringMarkdown);
            await _unitOfWork.CompleteAsync();
        }
        catch (DbUpdateException e)
        {
            var message = $"{nameof(RemoveOfferingMarkdownAsync)} error. {e.Message} {e.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    private void MapConfig(IDictionary<string, object> items)
    {
        // The key string must match the one the mapping reads from the context's Items; it is
        // overwritten on each call, so every mapping sees the cache's current value.
        items["StayOnRequest"] = _configCache.ConfigSettings.StayOnRequest;
    }
}
