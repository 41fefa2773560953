/*
 * Turns API resource objects into domain queries and entities for services and their folders, and
 * maps repository results back into resource results. Each public method works the same way. It
 * checks its arguments and the caller's role or offering authorization, calls the service or
 * offering repository, and converts any exception into an error-carrying result instead of letting
 * it escape. Non-administrators who are not developers get only read access, limited to services
 * or folders for which the permission service grants at least one offering. Writes go through
 * private helpers at the end of the class that stage a change, commit it through the shared unit
 * of work and then reload the entity.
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
using Evmeto.AutomationPortal.Api.Service.Offering;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Evmeto.AutomationPortal.Api.Service.Field;
using Microsoft.Extensions.Logging;
using Model = Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Service
{
    /// <summary>
    /// Every public method catches its own exceptions, so callers must inspect the returned
    /// resource for an error rather than expect a throw.
    /// </summary>
    public class ServiceSvc : IServiceSvc
    {
        /// <summary>
        /// Supplies both the role checks (administrator, developer) and the per-offering
        /// authorization filter used by the read paths.
        /// </summary>
        private readonly IPermissionSvc _permissionSvc;
        private readonly IServiceRepository _serviceRepository;
        private readonly IOfferingRepository _offeringRepository;
        /// <summary>
        /// Used only by the purge branch of service deletion.
        /// </summary>
        private readonly IMaintenanceRepository _maintenanceRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Changes staged through the service, offering or maintenance repository are written only
        /// when CompleteAsync is awaited in the helpers at the end of the class.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILogger<ServiceSvc> _logger;

        public ServiceSvc(IPermissionSvc permissionSvc, IServiceRepository serviceRepository,
            IOfferingRepository offeringRepository, IMaintenanceRepository maintenanceRepository, IMapper mapper, 
            IUnitOfWork unitOfWork, ILogger<ServiceSvc> logger)
        {
            // A null dependency throws here, at construction, instead of failing later as a null
            // reference inside a request.
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(serviceRepository, nameof(serviceRepository));
            EnsureArg.IsNotNull(offeringRepository, nameof(offeringRepository));
            EnsureArg.IsNotNull(maintenanceRepository, nameof(maintenanceRepository));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            EnsureArg.IsNotNull(logger, nameof(logger));

            _permissionSvc = permissionSvc;
            _serviceRepository = serviceRepository;
            _offeringRepository = offeringRepository;
            _maintenanceRepository = maintenanceRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
            _logger = logger;
        }

        /// <summary>
        /// Returns a page of services, either all of them or only those the caller is authorized
        /// for. Sorting problems, token expiry and anything else are returned as an error result,
        /// not rethrown.
        /// </summary>
        public async Task<QueryResultResource<ServiceResource>> GetServicesAsync(ServiceQueryResource queryResource)
        {
            try
            {
                // The argument exception thrown here is not one of the specific catch types, so it
                // falls through to the final catch and comes back as an error result formatted
                // with GetServicesError.
                EnsureArg.IsNotNull(queryResource, nameof(queryResource));

                // The resource query is mapped first because both the unrestricted and the
                // restricted repository calls take the domain ServiceQuery.
                var query = _mapper.Map<ServiceQueryResource, ServiceQuery>(queryResource);

                QueryResult<Model.Service> result;
                // Administrators and developers skip offering authorization entirely. Everyone
                // else goes through the authorized-id lookup and the active-services query, which
                // receives that id list.
                if (_permissionSvc.IsAdministrator() || _permissionSvc.IsDeveloper())
                {
                    result = await _serviceRepository.GetServicesAsync(query);
                }
                else
                {
                    // The same mapped query is passed along, so its Id filter and MobileActive
                    // flag also narrow which offerings are checked.
                    var authorizedServiceIds = await GetAuthorizedServiceIds(query);
                    result = await _serviceRepository.GetActiveServicesAsync(query, authorizedServiceIds);
                }

                // The domain QueryResult is converted to the resource shape only on success. The
                // catch blocks build the resource result directly.
                return _mapper.Map<QueryResult<Model.Service>, QueryResultResource<ServiceResource>>(result);
            }
            catch (OrderByException ex)
            {
                // The OrderByException message is returned as is, together with its stack trace,
                // so the caller sees which ordering was rejected.
                _logger.LogError(ex, "Order by error.");
                return new QueryResultResource<ServiceResource>(ex.Message, ex.StackTrace);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new QueryResultResource<ServiceResource>(ex);
            }
            catch (Exception ex)
            {
                // For unexpected failures, the exception message is inserted into the
                // GetServicesError resource format, and that same text is logged and returned.
                var errorMessage = string.Format(Resources.GetServicesError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new QueryResultResource<ServiceResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Collects the ids of services that have at least one active, non-deleted offering of type
        /// Offering that the permission service authorizes through AdSecurityGroup. Example:
        /// authorized offerings belonging to services 3, 3 and 7 yield [3, 7]. If nothing is
        /// authorized, the list is empty.
        /// </summary>
        private async Task<IList<int>> GetAuthorizedServiceIds(ServiceQuery serviceQuery)
        {
            // The base filter always requires type Offering, Active true and Deleted false. The
            // two optional narrowings below are added on top.
            var offeringQuery = new OfferingFilter
            {
                OfferingType = new OfferingTypeFilter
                {
                    Eq = OfferingType.Offering
                },
                Active = new BoolFilter { Eq = true },
                Deleted = new BoolFilter { Eq = false }
            };

            // When the service query already filters by Id, the same filter object is reused as
            // the offerings' ServiceId filter, so only offerings of those services are checked.
            if (serviceQuery.Filter?.Id != null)
            {
                offeringQuery.ServiceId = serviceQuery.Filter.Id;
            }
            // MobileActive is applied only when it is true. A false value adds no filter at all,
            // rather than requiring MobileActive to be false.
            if (serviceQuery.MobileActive)
            {
                offeringQuery.MobileActive = new NullableBoolFilter { Eq = true };
            }

            // Candidate offerings are loaded first, and the permission service then narrows them.
            // Authorization therefore never sees offerings that the filter excluded.
            var offerings = await _offeringRepository.GetOfferingsForAuthorizationCheck(offeringQuery);
            var authorizedOfferings =
                await _permissionSvc.GetAuthorizedOfferingsAsync(offerings, OfferingGroupType.AdSecurityGroup, true);
            // Several authorized offerings can belong to the same service, so Distinct keeps each
            // service id once.
            return authorizedOfferings.Select(o => o.ServiceId).Distinct().ToList();
        }

        /// <summary>
        /// Returns one service after an authorization check. A forbidden caller gets a
        /// ResourceForbiddenException converted into a result, and the repository is not queried
        /// for the service itself.
        /// </summary>
        public async Task<ResultResource<ServiceResource>> GetServiceAsync(int serviceId)
        {
            try
            {
                // Ids of zero or below throw here and reach the final catch, so they are reported
                // as a GetServiceError result, not as not-found.
                EnsureArg.IsGt(serviceId, 0, nameof(serviceId));

                // The check runs before the fetch, so an unauthorized caller receives "forbidden"
                // even for a service that does not exist.
                var isServiceAuthorized = await IsServiceAuthorized(serviceId);
                if (!isServiceAuthorized)
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Service", serviceId));
                }

                // Any ResourceNotFoundException thrown while fetching is caught below and returned
                // as a not-found result.
                var result = await _serviceRepository.GetServiceAsync(serviceId);
                return _mapper.Map<Result<Model.Service>, ResultResource<ServiceResource>>(result);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<ServiceResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<ServiceResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<ServiceResource>(ex);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(Resources.GetServiceError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<ServiceResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true for administrators and developers. For anyone else it returns true only
        /// when at least one active, non-deleted offering of type Offering in this service passes
        /// the AdSecurityGroup authorization.
        /// </summary>
        private async Task<bool> IsServiceAuthorized(int serviceId)
        {
            // The role check is repeated here so this helper can be used on its own without first
            // checking the role in the caller.
            if (_permissionSvc.IsAdministrator() || _permissionSvc.IsDeveloper())
            {
                return true;
            }

            // The service id is fixed through ServiceId, so unlike GetAuthorizedServiceIds this
            // filter never depends on a caller's query.
            var offeringQuery = new OfferingFilter
            {
                ServiceId = new IdFilter { Eq = serviceId },
                OfferingType = new OfferingTypeFilter
                {
                    Eq = OfferingType.Offering
                },
                Active = new BoolFilter { Eq = true },
                Deleted = new BoolFilter { Eq = false }
            };
            var offerings = await _offeringRepository.GetOfferingsForAuthorizationCheck(offeringQuery);
            var authorizedOfferings =
                await _permissionSvc.GetAuthorizedOfferingsAsync(offerings, OfferingGroupType.AdSecurityGroup, true);
            // A service with no qualifying offerings, or with none that are authorized, is treated
            // as forbidden.
            return authorizedOfferings.Any();
        }

        /// <summary>
        /// Lists the offerings of a service through the offering repository. No role or
        /// authorization check is made in this method, and it has no forbidden catch.
        /// </summary>
        public async Task<QueryResultResource<OfferingResource>> GetServiceOfferings(int serviceId, OfferingQueryResource queryResource)
        {
            try
            {
                EnsureArg.IsGt(serviceId, 0, nameof(serviceId));
                EnsureArg.IsNotNull(queryResource, nameof(queryResource));

                var query = _mapper.Map<OfferingQueryResource, OfferingQuery>(queryResource);
                // The service id is passed separately from the mapped query, so a filter in the
                // query cannot replace it.
                var result = await _offeringRepository.GetServiceOfferingsAsync(serviceId, query);

                return _mapper.Map<QueryResult<Model.Offering>, QueryResultResource<OfferingResource>>(result);
            }
            catch (OrderByException ex)
            {
                _logger.LogError(ex, "Order by error.");
                return new QueryResultResource<OfferingResource>(ex.Message, ex.StackTrace);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new QueryResultResource<OfferingResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new QueryResultResource<OfferingResource>(ex);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(Resources.GetServiceOfferingsError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new QueryResultResource<OfferingResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Same flow as GetServiceOfferings, but for folders, and the mapped results are
        /// FolderResource items.
        /// </summary>
        public async Task<QueryResultResource<FolderResource>> GetServiceFolders(int serviceId, FolderQueryResource queryResource)
        {
            try
            {
                EnsureArg.IsGt(serviceId, 0, nameof(serviceId));
                EnsureArg.IsNotNull(queryResource, nameof(queryResource));

                // Folder queries are mapped onto the same OfferingQuery type used for offerings,
                // and the folder results come back as Model.Offering entities.
                var query = _mapper.Map<FolderQueryResource, OfferingQuery>(queryResource);
                var result = await _offeringRepository.GetServiceFoldersAsync(serviceId, query);

                return _mapper.Map<QueryResult<Model.Offering>, QueryResultResource<FolderResource>>(result);
            }
            catch (OrderByException ex)
            {
                _logger.LogError(ex, "Order by error.");
                return new QueryResultResource<FolderResource>(ex.Message, ex.StackTrace);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new QueryResultResource<FolderResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new QueryResultResource<FolderResource>(ex);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(Resources.GetServiceFoldersError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new QueryResultResource<FolderResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Only administrators and developers may create a service. The new entity is built from
        /// the resource, saved, committed and reloaded, then mapped back.
        /// </summary>
        public async Task<ResultResource<ServiceResource>> CreateServiceAsync(NewServiceResource newServiceResource)
        {
            try
            {
                EnsureArg.IsNotNull(newServiceResource, nameof(newServiceResource));

                // The role check runs after the null check, so a null resource is reported as a
                // general error, not as forbidden.
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "Service"));
                }

                // The builder receives the permission service and the mapper, so the finished
                // entity may reflect the current user as well as the resource contents.
                var builder = new NewServiceBuilder(_permissionSvc, _mapper);
                var service = builder.BuildServiceForCreate(newServiceResource);

                // AddServiceAsync commits and reloads. A DbUpdateException comes back as
                // PortalApiException and is handled by the final catch.
                var newService = await AddServiceAsync(service);

                return _mapper.Map<Result<Model.Service>, ResultResource<ServiceResource>>(newService);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<ServiceResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<ServiceResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<ServiceResource>(ex);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(Resources.CreateServiceError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<ServiceResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies only the changed fields to an existing service. When nothing differs, the stored
        /// service is returned without a write.
        /// </summary>
        public async Task<ResultResource<ServiceResource>> UpdateServiceAsync(int serviceId, UpdateServiceResource updateServiceResource)
        {
            try
            {
                EnsureArg.IsGt(serviceId, 0, nameof(serviceId));
                EnsureArg.IsNotNull(updateServiceResource, nameof(updateServiceResource));

                // Updates are limited to administrators and developers, with no per-service
                // authorization check.
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Service", serviceId));
                }

                // The service is loaded and then changed in place by the setter, so the same
                // tracked entity is later passed to the repository's Update.
                var service = (await _serviceRepository.GetServiceAsync(serviceId)).Resource;
                var setter = new UpdateServiceSetter(service);

                // SetModifiedFields returns whether any field changed, which decides between
                // writing and just echoing the current entity.
                var isModified = setter.SetModifiedFields(updateServiceResource);
                if (isModified)
                {
                    // This calls the private UpdateServiceAsync(Model.Service) overload, which
                    // commits and reloads, and the result is wrapped in a new Result before
                    // mapping.
                    var newService = await UpdateServiceAsync(service);
                    return _mapper.Map<Result<Model.Service>, ResultResource<ServiceResource>>(new Result<Model.Service>(newService));
                }
                // With no modifications, the loaded entity is wrapped and returned as is, and the
                // unit of work is never completed.
                return _mapper.Map<Result<Model.Service>, ResultResource<ServiceResource>>(new Result<Model.Service>(service));
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<ServiceResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<ServiceResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<ServiceResource>(ex);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(Resources.UpdateServiceError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<ServiceResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Either purges the service through the maintenance repository or soft-deletes it together
        /// with all of its offerings and their fields, depending on deleteResource.Purge. The
        /// result carries the id and which of the two happened.
        /// </summary>
        public async Task<DeleteResultResource> DeleteServiceAsync(int serviceId, DeleteResource deleteResource)
        {
            try
            {
                EnsureArg.IsGt(serviceId, 0, nameof(serviceId));
                EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));

                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Service", serviceId));
                }

                // The service must be loaded in both branches, because the purge receives the
                // entity rather than its id.
                var service = (await _serviceRepository.GetServiceAsync(serviceId)).Resource;
                var setter = new UpdateServiceSetter(service);

                // The id is set up front, so even a soft delete that changes nothing returns the
                // id without Deleted being set to true.
                var result = new DeleteResultResource { Id = serviceId };

                // Purge takes precedence: when Purge is true, the soft-delete flags are never
                // touched.
                if (deleteResource.Purge)
                {
                    await PurgeServiceAsync(service);
                    result.Purged = true;
                }
                else
                {
                    // SetDeleted returns false when the service is already marked deleted. In that
                    // case the offerings are left untouched and nothing is saved.
                    var isModified = setter.SetDeleted(true);
                    if (isModified)
                    {
                        // The deletion cascades by hand. Each offering and each of its fields is
                        // flagged, and the setters' own return values are ignored.
                        foreach (var offering in service.Offerings)
                        {
                            var offeringSetter = new UpdateOfferingSetter(offering);
                            offeringSetter.SetDeleted(true);
                            // Fields is used through List.ForEach, so it has to be a List. Every
                            // field is flagged whatever its current state.
                            offering.Fields.ForEach(field =>
                            {
                                var fieldSetter = new UpdateFieldSetter(field);
                                fieldSetter.SetDeleted(true);
                            });
                        }
                        // A single Update and commit on the service writes the service flag
                        // together with the offering and field flags set above.
                        await UpdateServiceAsync(service);
                        result.Deleted = true;
                    }
                }

                // When no error occurs, the returned object shows Purged, Deleted or neither, for
                // a service that was already soft-deleted.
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
                var errorMessage = string.Format(Resources.DeleteServiceError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new DeleteResultResource(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates a folder under an existing service. Only administrators and developers may do
        /// this, and the forbidden message names the resource type "Offering".
        /// </summary>
        public async Task<ResultResource<FolderResource>> CreateFolderAsync(int serviceId, NewFolderResource newFolderResource)
        {
            try
            {
                EnsureArg.IsGt(serviceId, 0, nameof(serviceId));
                EnsureArg.IsNotNull(newFolderResource, nameof(newFolderResource));

                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "Offering"));
                }

                // The service is loaded to get its Id. This call blocks on the task through
                // GetAwaiter().GetResult() instead of awaiting it.
                var service = _serviceRepository.GetServiceAsync(serviceId).GetAwaiter().GetResult().Resource;

                var builder = new NewFolderBuilder(_permissionSvc, _mapper);
                // The builder gets the loaded service's Id, not the serviceId argument, so the
                // folder is always tied to a service that was found.
                var folder = builder.BuildFolderForCreate(service.Id, newFolderResource);

                // Shares the add, commit and reload path used for services, but through the
                // offering repository.
                var newFolder = await AddOfferingAsync(folder);

                return _mapper.Map<Result<Model.Offering>, ResultResource<FolderResource>>(newFolder);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<FolderResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<FolderResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<FolderResource>(ex);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(Resources.CreateFolderError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<FolderResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns one folder. Administrators and developers skip the check, and other callers must
        /// pass IsFolderAuthorized first.
        /// </summary>
        public async Task<ResultResource<FolderResource>> GetFolderAsync(int folderId)
        {
            try
            {
                EnsureArg.IsGt(folderId, 0, nameof(folderId));

                // Here the role check lives in the caller. IsFolderAuthorized has no role shortcut
                // of its own.
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    var isServiceAuthorized = await IsFolderAuthorized(folderId);
                    if (!isServiceAuthorized)
                    {
                        throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Folder", folderId));
                    }
                }

                // The fetch runs only after the caller has passed the check, so an unauthorized
                // caller gets "forbidden" before any lookup.
                var result = await _offeringRepository.GetFolderAsync(folderId);
                return _mapper.Map<Result<Model.Offering>, ResultResource<FolderResource>>(result);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<FolderResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<FolderResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<FolderResource>(ex);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(Resources.GetFolderError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<FolderResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Exports all services, or only the ids listed in queryResource.ServiceIds. This is
        /// limited to administrators and developers.
        /// </summary>
        public async Task<ResultResource<ExportResource>> ExportAsync(ExportServiceQueryResource queryResource)
        {
            try
            {
                // The role check runs before queryResource is read, so a non-privileged caller is
                // refused whatever the query contains.
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Service"));
                }

                // A null or empty ServiceIds string means export everything through the
                // parameterless repository call.
                if (string.IsNullOrEmpty(queryResource.ServiceIds))
                {
                    var result = await _serviceRepository.ExportAsync();
                    return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(result);
                }
                else
                {
                    // The ids are comma-separated integers. For example, "5,2,5" parses to [5, 2,
                    // 5], and int.Parse accepts surrounding spaces, so "5, 2" also works. A part
                    // such as "x" or an empty part, as in "5,,2", throws a FormatException, which
                    // the final catch returns as an ExportServiceError.
                    var serviceIds = queryResource.ServiceIds?.Split(',')?.Select(int.Parse)?.ToArray() ?? Array.Empty<int>();
                    // Distinct removes repeated ids before the repository call, so "5,2,5" exports
                    // services 5 and 2 once each.
                    var result = await _serviceRepository.ExportAsync(serviceIds.Distinct().ToArray());
                    return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(result);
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
                var errorMessage = string.Format(Resources.ExportServiceError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<ExportResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Exports a single service by id. It has the same role restriction and error handling as
        /// the list export, and its failures are also formatted with ExportServiceError.
        /// </summary>
        public async Task<ResultResource<ExportResource>> ExportAsync(int serviceId)
        {
            try
            {
                EnsureArg.IsGt(serviceId, 0, nameof(serviceId));

                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Service", serviceId));
                }

                var result = await _serviceRepository.ExportAsync(serviceId);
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
                var errorMessage = string.Format(Resources.ExportServiceError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<ExportResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Imports services from the resource for administrators and developers. A successful
        /// import returns an empty ImportResultResource, with no details of what was created.
        /// </summary>
        public async Task<ImportResultResource> ImportAsync(ServiceImportResource importResource)
        {
            try
            {
                EnsureArg.IsNotNull(importResource, nameof(importResource));

                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Service"));
                }

                // The resource is mapped to the domain ServiceImport before it is handed to the
                // repository.
                var import = _mapper.Map<ServiceImportResource, ServiceImport>(importResource);
                // The current user name from the permission service is passed along with the
                // import.
                await _serviceRepository.ImportAsync(import, _permissionSvc.GetUserName());
                // This service does not call the unit of work here, unlike the add and update
                // helpers below.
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
                var errorMessage = string.Format(Resources.ImportServiceError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ImportResultResource(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Authorizes a folder by loading it as an offering by id and asking the permission service
        /// whether it passes AdSecurityGroup authorization. A missing or deleted folder gives
        /// false, which the caller reports as forbidden.
        /// </summary>
        private async Task<bool> IsFolderAuthorized(int folderId)
        {
            // Unlike the service checks, this filter sets neither the offering type nor Active, so
            // any non-deleted offering with this id is checked.
            var offeringQuery = new OfferingFilter
            {
                Id = new IdFilter { Eq = folderId },
                Deleted = new BoolFilter { Eq = false }
            };
            var offerings = await _offeringRepository.GetOfferingsForAuthorizationCheck(offeringQuery);
            var authorizedOfferings =
                await _permissionSvc.GetAuthorizedOfferingsAsync(offerings, OfferingGroupType.AdSecurityGroup, true);
            return authorizedOfferings.Any();
        }

        /// <summary>
        /// Applies changed fields to a folder for administrators and developers, and saves only
        /// when something differs.
        /// </summary>
        public async Task<ResultResource<FolderResource>> UpdateFolderAsync(int folderId, UpdateFolderResource updateFolderResource)
        {
            try
            {
                EnsureArg.IsGt(folderId, 0, nameof(folderId));
                EnsureArg.IsNotNull(updateFolderResource, nameof(updateFolderResource));

                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Offering", folderId));
                }

                // The folder is loaded through the general GetOfferingAsync, so the setter works
                // on the tracked offering entity.
                var folder = (await _offeringRepository.GetOfferingAsync(folderId)).Resource;
                var setter = new UpdateFolderSetter(folder);

                // When the setter reports no change, the loaded folder is returned and nothing is
                // committed.
                var isModified = setter.SetModifiedFields(updateFolderResource);
                if (isModified)
                {
                    var newFolder = await UpdateOfferingAsync(folder);
                    return _mapper.Map<Result<Model.Offering>, ResultResource<FolderResource>>(new Result<Model.Offering>(newFolder));
                }
                return _mapper.Map<Result<Model.Offering>, ResultResource<FolderResource>>(new Result<Model.Offering>(folder));
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<FolderResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<FolderResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<FolderResource>(ex);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(Resources.UpdateFolderError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<FolderResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Lists the offerings in a folder through the offering repository. No role or
        /// authorization check is made in this method.
        /// </summary>
        public async Task<QueryResultResource<OfferingResource>> GetFolderOfferingsAsync(int folderId, OfferingQueryResource queryResource)
        {
            try
            {
                EnsureArg.IsGt(folderId, 0, nameof(folderId));
                EnsureArg.IsNotNull(queryResource, nameof(queryResource));

                var query = _mapper.Map<OfferingQueryResource, OfferingQuery>(queryResource);
                // The folder id is passed separately from the mapped query, so a filter in the
                // query cannot replace it. A ResourceNotFoundException from this call is returned
                // as a not-found result.
                var result = await _offeringRepository.GetFolderOfferingsAsync(folderId, query);

                return _mapper.Map<QueryResult<Model.Offering>, QueryResultResource<OfferingResource>>(result);
            }
            catch (OrderByException ex)
            {
                _logger.LogError(ex, "Order by error.");
                return new QueryResultResource<OfferingResource>(ex.Message, ex.StackTrace);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new QueryResultResource<OfferingResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new QueryResultResource<OfferingResource>(ex);
            }
            catch (Exception ex)
            {
                // Failures are formatted with ListOfferingError rather than a folder-specific
                // message.
                var errorMessage = string.Format(Resources.ListOfferingError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new QueryResultResource<OfferingResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Stages a new service, commits it and reloads it. The order matters: nothing is written
        /// until CompleteAsync, and the reload runs only after the commit.
        /// </summary>
        private async Task<Result<Model.Service>> AddServiceAsync(Model.Service service)
        {
            try
            {
                // The repository returns a Result wrapper, and its Resource is the entity that
                // gets reloaded and then returned to the caller.
                var newService = await _serviceRepository.AddAsync(service);
                // This is the commit point for everything staged in the unit of work, not only
                // this entity.
                await _unitOfWork.CompleteAsync();
                // The reload runs only after a successful commit, so the entity is reloaded only
                // once the add has been written.
                await _serviceRepository.ReloadAsync(newService.Resource);
                return newService;
            }
            catch (DbUpdateException ex)
            {
                // The inner exception message is appended because the database's own error is
                // usually carried there, while the outer message stays generic.
                var errorMessage = $"{nameof(AddServiceAsync)} error. {ex.Message} {ex.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }

        /// <summary>
        /// Same add, commit and reload sequence as AddServiceAsync, used when creating folders.
        /// </summary>
        private async Task<Result<Model.Offering>> AddOfferingAsync(Model.Offering offering)
        {
            try
            {
                var newOffering = await _offeringRepository.AddAsync(offering);
                await _unitOfWork.CompleteAsync();
                await _offeringRepository.ReloadAsync(newOffering.Resource);
                return newOffering;
            }
            catch (DbUpdateException ex)
            {
                var errorMessage = $"{nameof(AddOfferingAsync)} error. {ex.Message} {ex.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }

        /// <summary>
        /// Marks a loaded service as updated, commits and reloads. Every change made in place
        /// beforehand, including the soft-delete cascade, is written in this one commit.
        /// </summary>
        private async Task<Model.Service> UpdateServiceAsync(Model.Service service)
        {
            try
            {
                // Update returns the entity, which is the one reloaded and returned. Callers use
                // this value instead of their own reference.
                var updatedService = _serviceRepository.Update(service);
                await _unitOfWork.CompleteAsync();
                await _serviceRepository.ReloadAsync(updatedService);
                return updatedService;
            }
            catch (DbUpdateException ex)
            {
                var errorMessage = $"{nameof(UpdateServiceAsync)} error. {ex.Message} {ex.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }

        /// <summary>
        /// Offering counterpart of UpdateServiceAsync, used by UpdateFolderAsync.
        /// </summary>
        private async Task<Model.Offering> UpdateOfferingAsync(Model.Offering offering)
        {
            try
            {
                var updatedOffering = _offeringRepository.Update(offering);
                await _unitOfWork.CompleteAsync();
                await _offeringRepository.ReloadAsync(updatedOffering);
                return updatedOffering;
            }
            catch (DbUpdateException ex)
            {
                var errorMessage = $"{nameof(UpdateOfferingAsync)} error. {ex.Message} {ex.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }

        /// <summary>
        /// Removes a service through the maintenance repository and commits, with no reload, so the
        /// caller receives no entity back.
        /// </summary>
        private async Task PurgeServiceAsync(Model.Service service)
        {
            try
            {
                // PurgeService is not awaited. The removal is only written when CompleteAsync runs
                // on the next line.
                _maintenanceRepository.PurgeService(service);
                await _unitOfWork.CompleteAsync();
            }
            catch (DbUpdateException ex)
            {
                // As in the other helpers, a DbUpdateException becomes a PortalApiException, which
                // DeleteServiceAsync's final catch returns as a DeleteServiceError result.
                var errorMessage = $"{nameof(PurgeServiceAsync)} error. {ex.Message} {ex.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }
    }
}
