/*
 * Runs the request workflow of the automation portal API: listing, reading, creating, updating and
 * deleting requests and their history rows, and turning each outcome into a result resource.
 * Public methods check their arguments, load domain objects through the repositories and map them
 * to resources with AutoMapper. They catch the known exception types and return them as error
 * results instead of throwing. Writes that touch several tables run inside one unit-of-work
 * transaction. A request row is saved first so its generated Id can be used by the history, secure
 * data and attachment rows that follow. Field data goes in as validated JSON and comes out as a
 * per-field list built against the offering's fields.
 */
using AutoMapper;
using CsvHelper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Service.Config;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.AspNetCore.Http;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    using Field = Evmeto.AutomationPortal.Common.Domain.Model.Field;
    /// <summary>
    /// Turns the repository layer into the request service contract; callers get error results
    /// rather than exceptions for not-found, forbidden, expired-token, order-by and other failures.
    /// </summary>
    public class RequestSvc : IRequestSvc
    {
        /// <summary>
        /// Supplies the current user name and role checks, and filters offerings by group
        /// membership for the create permission check.
        /// </summary>
        private readonly IPermissionSvc _permissionSvc;
        private readonly IRequestRepository _requestRepository;
        private readonly IRequestAttachmentRepository _requestAttachmentRepository;
        private readonly IOfferingRepository _offeringRepository;
        private readonly IServiceRepository _serviceRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Shared unit of work; `CompleteAsync` saves pending repository changes and
        /// `BeginTransactionAsync` groups several saves so they commit or roll back together.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILogger<RequestSvc> _logger;
        /// <summary>
        /// Built once per service instance from the config settings repository and shared by the
        /// attachment builders, the update setter and `MapConfig`.
        /// </summary>
        private readonly ConfigCache _configCache;

        /// <summary>
        /// Every dependency is required; a null argument throws here, before any field is set. The
        /// config settings repository is not kept itself, only wrapped in the `ConfigCache`.
        /// </summary>
        public RequestSvc(IPermissionSvc permissionSvc,
                          IRequestRepository requestRepository,
                          IRequestAttachmentRepository requestAttachmentRepository,
                          IOfferingRepository offeringRepository,
                          IServiceRepository serviceRepository,
                          IConfigSettingsRepository configSettingsRepository,
                          IMapper mapper,
                          IUnitOfWork unitOfWork,
                          ILogger<RequestSvc> logger)
        {
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(requestRepository, nameof(requestRepository));
            EnsureArg.IsNotNull(requestAttachmentRepository, nameof(requestAttachmentRepository));
            EnsureArg.IsNotNull(offeringRepository, nameof(offeringRepository));
            EnsureArg.IsNotNull(serviceRepository, nameof(serviceRepository));
            EnsureArg.IsNotNull(configSettingsRepository, nameof(configSettingsRepository));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            EnsureArg.IsNotNull(logger, nameof(logger));
            _permissionSvc = permissionSvc;
            _requestRepository = requestRepository;
            _requestAttachmentRepository = requestAttachmentRepository;
            _offeringRepository = offeringRepository;
            _serviceRepository = serviceRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
            _logger = logger;
            // The cache is created in the constructor so that all calls on this instance read
            // settings through the same object.
            _configCache = new ConfigCache(configSettingsRepository);
        }

        /// <summary>
        /// Maps the incoming query resource to a domain `RequestQuery`, runs it and maps the paged
        /// result back. `MapConfig` puts the currency symbol and reject-reason flag into the
        /// mapping context on the way out.
        /// </summary>
        public async Task<QueryResultResource<RequestResource>> GetRequestsAsync(RequestQueryResource queryResource)
        {
            try
            {
                // This argument check sits inside the try, so a null query comes back as a generic
                // list error result instead of an exception.
                EnsureArg.IsNotNull(queryResource, nameof(queryResource));
                var query = _mapper.Map<RequestQueryResource, RequestQuery>(queryResource);
                var requestLookupList = await _requestRepository.GetRequestsAsync(query);
                return _mapper.Map<QueryResult<Common.Domain.Model.Request>, QueryResultResource<RequestResource>>(
                    requestLookupList,
                    opt => MapConfig(opt.Items));
            }
            catch (OrderByException ex)
            {
                _logger.LogError(ex, "Order by error.");
                // An order-by failure is reported with its own message and stack trace, not
                // wrapped in the generic list-error text.
                return new QueryResultResource<RequestResource>(ex.Message, ex.StackTrace);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new QueryResultResource<RequestResource>(ex);
            }
            catch (Exception ex)
            {
                // Any other failure is formatted into the localized list-error message, logged,
                // and returned together with the stack trace.
                var msg = string.Format(Resources.ListRequestError, ex.Message);
                _logger.LogError(ex, msg);
                return new QueryResultResource<RequestResource>(msg, ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads one request with its offering and maps it. It then replaces the mapped `Data` with
        /// a per-field list built from the stored JSON. Secure field values are added only when the
        /// caller asks for them.
        /// </summary>
        public async Task<ResultResource<RequestDetailsResource>> GetRequestAsync(int requestId,
                                                                                   RequestDetailQueryResource queryResource)
        {
            try
            {
                // Ids of zero or below fail here and are returned through the generic get-error
                // branch, because `EnsureArg` throws an argument exception, not
                // `ResourceNotFoundException`.
                EnsureArg.IsGt(requestId, 0, nameof(requestId));

                var result = await _requestRepository.GetRequestAsync(requestId);
                // All of the offering's fields are used here, deleted ones included, so stored
                // data for a field deleted after creation can still be labelled. Creation uses
                // only non-deleted fields.
                var offeringFields = result.Resource.Offering.Fields.ToList();

                var requestResource = _mapper.Map<Result<Common.Domain.Model.Request>, ResultResource<RequestDetailsResource>>(
                    result,
                    opt => MapConfig(opt.Items));

                // Secure data is returned only for an explicit `SecureData == true`. A null query
                // resource, or a null or false flag, leaves it null, and the output builder then
                // gets no secure values.
                var requestSecureData = queryResource?.SecureData == true
                    ? result.Resource.SecureData
                    : null;

                // Overwrites whatever the mapper put in `Data`; the output list is always built
                // from the raw JSON string plus the optional secure rows.
                requestResource.Resource.Data = BuildRequestDataOutput(result.Resource.Data,
                                                                       requestSecureData,
                                                                       offeringFields);

                return requestResource;
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<RequestDetailsResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<RequestDetailsResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<RequestDetailsResource>(ex);
            }
            catch (Exception ex)
            {
                var msg = string.Format(Resources.GetRequestError, ex.Message);
                _logger.LogError(ex, msg);
                return new ResultResource<RequestDetailsResource>(msg, ex.StackTrace);
            }
        }

        /// <summary>
        /// Lists the history rows of one request through the repository, using paging and ordering
        /// mapped from the query resource. The repository's not-found and forbidden exceptions come
        /// back as error results.
        /// </summary>
        public async Task<QueryResultResource<RequestHistoryResource>> GetRequestHistoryAsync(int requestId,
                                                                                               RequestHistoryQueryResource queryResource)
        {
            try
            {
                EnsureArg.IsGt(requestId, 0, nameof(requestId));
                EnsureArg.IsNotNull(queryResource, nameof(queryResource));

                var query = _mapper.Map<RequestHistoryQueryResource, RequestHistoryQuery>(queryResource);
                var requestHistoryResult = await _requestRepository.GetRequestHistoryAsync(requestId, query);

                return _mapper.Map<QueryResult<RequestHistory>, QueryResultResource<RequestHistoryResource>>(requestHistoryResult);
            }
            catch (OrderByException ex)
            {
                _logger.LogError(ex, "Order by error.");
                return new QueryResultResource<RequestHistoryResource>(ex.Message, ex.StackTrace);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new QueryResultResource<RequestHistoryResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new QueryResultResource<RequestHistoryResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new QueryResultResource<RequestHistoryResource>(ex);
            }
            catch (Exception ex)
            {
                var msg = string.Format(Resources.ListRequestHistoryError, ex.Message);
                _logger.LogError(ex, msg);
                return new QueryResultResource<RequestHistoryResource>(msg, ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates a request in this order: load and check the offering, check permission, load the
        /// service, and build and validate the field data. It then saves the request and its
        /// dependent rows in one transaction. The response echoes the data without secure values.
        /// </summary>
        public async Task<ResultResource<RequestDetailsResource>> CreateRequestAsync(NewRequestResource requestResource)
        {
            try
            {
                EnsureArg.IsNotNull(requestResource, nameof(requestResource));
                EnsureArg.IsGt(requestResource.OfferingId, 0, nameof(requestResource.OfferingId));

                var offeringResult = await _offeringRepository.GetOfferingAsync(requestResource.OfferingId);
                var offering = offeringResult.Resource;
                // A soft-deleted offering is treated as missing, so the caller gets a not-found
                // result, not a forbidden or validation error.
                if (offering.Deleted)
                {
                    throw new ResourceNotFoundException(string.Format(Resources.OfferingIsDeleted, offering.Id));
                }

                // permission check
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    // Users who are neither administrators nor developers need access to at least
                    // one active offering in the same service. Access to the requested offering
                    // alone is not what is checked.
                    var isAuthorized = await IsServiceAuthorized(offering.ServiceId);
                    if (!isAuthorized)
                    {
                        throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Service", offering.ServiceId));
                    }
                }

                var serviceResult = await _serviceRepository.GetServiceAsync(offering.ServiceId);
                var service = serviceResult.Resource;

                // Deleted fields are dropped before building, validating and storing data, so
                // values sent for them take no part in the new request.
                var offeringFields = offering.Fields.Where(f => !f.Deleted).ToList();
                // Throws if the field data fails validation, which ends up in the generic
                // create-error branch before anything is written.
                var requestData = BuildRequestDataInput(requestResource, offeringFields);

                // The request entity is only built in memory here; nothing is persisted until the
                // transaction below.
                var newRequest = BuildRequest(service, offering, requestResource, requestData);
                var request = await AddRequestTransactionAsync(requestResource, newRequest, offeringFields);

                // The output is built from the JSON just created, with no secure rows, so secure
                // values the caller sent are not returned in the response.
                var requestDataOutput = BuildRequestDataOutput(requestData, null, offeringFields);
                var requestResourceOut = _mapper.Map<Result<Common.Domain.Model.Request>, ResultResource<RequestDetailsResource>>(
                    request,
                    opt => MapConfig(opt.Items));
                requestResourceOut.Resource.Data = requestDataOutput;

                return requestResourceOut;
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<RequestDetailsResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<RequestDetailsResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<RequestDetailsResource>(ex);
            }
            catch (Exception ex)
            {
                var msg = string.Format(Resources.CreateRequestError, ex.Message);
                _logger.LogError(ex, msg);
                return new ResultResource<RequestDetailsResource>(msg, ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a filter for the service's active, non-deleted offerings of type `Offering`, and
        /// asks the permission service which of them the user reaches through AD security groups.
        /// One authorized offering is enough to return true; an empty list from either step gives
        /// false.
        /// </summary>
        private async Task<bool> IsServiceAuthorized(int serviceId)
        {
            var authFilter = new OfferingFilter
            {
                ServiceId = new IdFilter { Eq = serviceId },
                OfferingType = new OfferingTypeFilter { Eq = OfferingType.Offering },
                Active = new BoolFilter { Eq = true },
                Deleted = new BoolFilter { Eq = false }
            };

            var offeringsToAuth = await _offeringRepository.GetOfferingsForAuthorizationCheck(authFilter);
            var offeringsAuthorized = await _permissionSvc.GetAuthorizedOfferingsAsync(offeringsToAuth, OfferingGroupType.AdSecurityGroup, true);
            return offeringsAuthorized.Any();
        }

        /// <summary>
        /// Adds a user-written history entry to an existing request and returns it mapped. The
        /// request is loaded first, so a missing Id ends as a not-found result. This single insert
        /// is saved outside any transaction.
        /// </summary>
        public async Task<ResultResource<RequestHistoryResource>> CreateRequestHistoryAsync(NewRequestHistoryResource requestHistoryResource)
        {
            try
            {
                EnsureArg.IsNotNull(requestHistoryResource, nameof(requestHistoryResource));
                EnsureArg.IsGt(requestHistoryResource.RequestId, 0, nameof(requestHistoryResource.RequestId));

                var requestResult = await _requestRepository.GetRequestAsync(requestHistoryResource.RequestId);
                var request = requestResult.Resource;

                // Actions added by users are recorded as ActionType.RequestHistory, while rows written by
                // the service itself use ActionType.Request.
                var result = await AddRequestHistoryAsync(request, requestHistoryResource.Action, ActionType.RequestHistory);

                return _mapper.Map<Result<RequestHistory>, ResultResource<RequestHistoryResource>>(result);
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<RequestHistoryResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<RequestHistoryResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<RequestHistoryResource>(ex);
            }
            catch (Exception ex)
            {
                var msg = string.Format(Resources.CreateRequestHistoryError, ex.Message);
                _logger.LogError(ex, msg);
                return new ResultResource<RequestHistoryResource>(msg, ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the field data from the resource with an attachment builder that reads limits
        /// from the config cache. It validates the data against the offering's fields and returns
        /// it serialized as JSON. Validation comes before serialization, so only data that passed
        /// is ever stored in `Request.Data`.
        /// </summary>
        private string BuildRequestDataInput(NewRequestResource requestResource, IList<Field> fields)
        {
            var attachmentBuilder = new RequestInputAttachmentBuilder(fields, _configCache);
            var dataBuilder = new RequestInputDataBuilder(fields, attachmentBuilder);
            var requestData = dataBuilder.BuildRequestData(requestResource);

            var validator = new RequestDataValidator(fields);
            validator.Validate(requestData);

            var serializer = new RequestDataSerializer();
            return serializer.SerializeToJson(requestData);
        }

        /// <summary>
        /// Reverses the input path: it deserializes the stored JSON and pairs each value with its
        /// offering field, merging in secure rows when the list is not null.
        /// </summary>
        private static IList<FieldValueResource> BuildRequestDataOutput(string strRequestData,
                                                                        List<SecureRequestData> requestSecureData,
                                                                        IList<Field> offeringFields)
        {
            var serializer = new RequestDataSerializer();
            var requestData = serializer.Deserialize(strRequestData);
            var outputDataBuilder = new RequestOutputDataBuilder(offeringFields);

            return outputDataBuilder.BuildFieldData(requestData, requestSecureData);
        }

        /// <summary>
        /// The request row, its "Created" history row, its secure data rows and its attachments are
        /// saved as one unit. If any step throws, everything is rolled back and the original
        /// exception is rethrown to the caller.
        /// </summary>
        private async Task<Result<Common.Domain.Model.Request>> AddRequestTransactionAsync(
            NewRequestResource requestResource,
            Common.Domain.Model.Request request,
            IList<Field> offeringFields)
        {
            await using var transaction = await _unitOfWork.BeginTransactionAsync();
            try
            {
                // Must run first, because the insert and save assign the Id that every later step
                // writes as a foreign key.
                var newRequest = await AddRequestAsync(request);

                var newRequestId = newRequest.Resource.Id;
                // Service-written history uses `ActionType.Request`, unlike the `RequestHistory`
                // type used for user actions.
                await AddRequestHistoryAsync(newRequest.Resource, "Created", ActionType.Request);
                await AddRequestSecureDataAsync(newRequestId, requestResource, offeringFields);
                await AddRequestAttachments(newRequestId, requestResource, offeringFields);

                await transaction.CommitAsync();

                return newRequest;
            }
            catch (Exception)
            {
                try
                {
                    // A failed rollback is only logged, so the error that started the rollback,
                    // not the rollback error, is the one that reaches `CreateRequestAsync`.
                    await transaction.RollbackAsync();
                }
                catch (Exception inner)
                {
                    _logger.LogError(inner, "AddRequestTransactionAsync transaction rollback error.");
                }

                // Bare `throw` keeps the original exception and stack trace, so the caller's catch
                // blocks still see specific types such as `ResourceNotFoundException`.
                throw;
            }
        }

        /// <summary>
        /// Saves right after adding so the database-generated Id is set, then reloads the entity so
        /// the returned result holds the row as stored.
        /// </summary>
        private async Task<Result<Common.Domain.Model.Request>> AddRequestAsync(Common.Domain.Model.Request request)
        {
            var newRequest = await _requestRepository.AddAsync(request);
            await _unitOfWork.CompleteAsync();
            await _requestRepository.ReloadAsync(newRequest.Resource);

            return newRequest;
        }

        /// <summary>
        /// Writes one history row that records the request's current state, the user and the
        /// action, then saves it immediately. The user name and action pass through
        /// `RequestHistoryValidator` before they are stored.
        /// </summary>
        private async Task<Result<RequestHistory>> AddRequestHistoryAsync(
            Common.Domain.Model.Request request,
            string action,
            ActionType actionType)
        {
            EnsureArg.IsNotNull(request, nameof(request));
            EnsureArg.IsGt(request.Id, 0, nameof(request.Id));
            // A null or empty action is rejected, so callers always pass a label such as
            // "Created", "Deleted" or the request state.
            EnsureArg.IsNotNullOrEmpty(action, nameof(action));

            var now = DateTime.UtcNow;
            var validator = new RequestHistoryValidator();
            var newHistory = new RequestHistory
            {
                Created = now,
                RequestId = request.Id,
                RequestState = request.State,
                User = validator.ValidateUser(_permissionSvc.GetUserName()),
                Action = validator.ValidateAction(action),
                ActionType = actionType,
            };

            var newRequestHistory = await _requestRepository.AddHistoryAsync(newHistory);
            await _unitOfWork.CompleteAsync();

            return newRequestHistory;
        }

        /// <summary>
        /// Builds secure rows from the submitted field data for the given request Id. They are
        /// added one by one and saved with a single `CompleteAsync`, which still runs when the list
        /// is empty.
        /// </summary>
        private async Task AddRequestSecureDataAsync(int requestId, NewRequestResource requestResource, IList<Field> fields)
        {
            EnsureArg.IsGt(requestId, 0, nameof(requestId));

            var builder = new RequestInputSecureDataBuilder(fields);
            var secureDataList = builder.BuildSecureRequestData(requestResource.Data, requestId);
            foreach (var secureData in secureDataList)
            {
                await _requestRepository.AddSecureRequestDataAsync(secureData);
            }

            await _unitOfWork.CompleteAsync();
        }

        /// <summary>
        /// Uses a new attachment builder over the same fields and config cache to turn submitted
        /// files into attachment rows for the new request Id. All of them are saved in one
        /// `CompleteAsync` at the end.
        /// </summary>
        private async Task AddRequestAttachments(int requestId, NewRequestResource requestResource, IList<Field> fields)
        {
            EnsureArg.IsGt(requestId, 0, nameof(requestId));

            var attachmentBuilder = new RequestInputAttachmentBuilder(fields, _configCache);
            var attachments = attachmentBuilder.BuildRequestAttachments(requestResource.Data, requestId);
            foreach (var attachment in attachments)
            {
                await _requestAttachmentRepository.AddRequestAttachmentAsync(attachment);
            }

            await _unitOfWork.CompleteAsync();
        }

        /// <summary>
        /// Starts from the AutoMapper copy of the resource and then sets the server-side values.
        /// These come from the offering (cost and time saved, name, tag, approval), the service (Id
        /// and name) and the current user.
        /// </summary>
        private Common.Domain.Model.Request BuildRequest(Common.Domain.Model.Service service,
                                                         Common.Domain.Model.Offering offering,
                                                         NewRequestResource requestResource,
                                                         string requestData)
        {
            // One timestamp is used for both `Created` and `Updated`, so a new request has equal
            // values in the two.
            var now = DateTime.UtcNow;
            var validator = new RequestValidator();

            var request = _mapper.Map<NewRequestResource, Common.Domain.Model.Request>(requestResource);
            request.Created = now;
            request.CostSaved = offering.CostSaved;
            request.Deleted = false;
            // The external Id is validated and trimmed only when the offering requires it;
            // otherwise the mapped value stays as the caller sent it.
            if (offering.RequiresExternalId)
            {
                request.ExternalId = validator.ValidateExternalId(request.ExternalId).Trim();
            }
            request.OfferingName = offering.Name;
            request.RequestedBy = validator.ValidateRequestedBy(_permissionSvc.GetUserName());
            request.Data = requestData;
            request.ServiceId = service.Id;
            request.ServiceName = service.Name;
            // The starting state depends on the offering: with `RequiresApproval` the request
            // starts as "Pending Approval", otherwise as "New". Both lookups are waited on
            // synchronously through `.Result`.
            request.RequestState = offering.RequiresApproval
                ? _requestRepository.GetRequestState("Pending Approval").Result.Resource
                : _requestRepository.GetRequestState("New").Result.Resource;
            request.Tag = validator.ValidateTag(offering.Tag);
            request.TimeSaved = offering.TimeSaved;
            request.Updated = now;

            return request;
        }

        /// <summary>
        /// Applies a partial update. State changes are checked against approver and role rules
        /// first, and the setter then copies only changed fields onto the loaded request. The
        /// method saves and writes a history row only when something actually changed.
        /// </summary>
        public async Task<ResultResource<RequestResource>> UpdateRequestAsync(int requestId, UpdateRequestResource requestResource)
        {
            try
            {
                EnsureArg.IsGt(requestId, 0, nameof(requestId));
                EnsureArg.IsNotNull(requestResource, nameof(requestResource));

                var request = (await _requestRepository.GetRequestAsync(requestId)).Resource;

                // The approver and role rules for a new state.
                if (!string.IsNullOrEmpty(requestResource.State))
                {
                    await new UpdateRequestValidator(request, _permissionSvc).ValidateRequestState(requestResource);
                }

                // update fields
                var updateSetter = new UpdateRequestSetter(request, _requestRepository, _configCache);
                // Returns false when no field differs; the request is then returned as loaded,
                // with no save and no history row.
                var hasAnyModifiedFields = updateSetter.SetModifiedRequestFields(requestResource);
                if (hasAnyModifiedFields)
                {
                    // save changes
                    var updatedRequest = await UpdateRequestTransaction(request);
                    return _mapper.Map<Result<Common.Domain.Model.Request>, ResultResource<RequestResource>>(
                        new Result<Common.Domain.Model.Request>(updatedRequest),
                        opt => MapConfig(opt.Items));
                }

                // no update
                return _mapper.Map<Result<Common.Domain.Model.Request>, ResultResource<RequestResource>>(
                    new Result<Common.Domain.Model.Request>(request),
                    opt => MapConfig(opt.Items));
            }
            catch (ResourceNotFoundException ex)
            {
                _logger.LogError(ex, "Resource not found.");
                return new ResultResource<RequestResource>(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new ResultResource<RequestResource>(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new ResultResource<RequestResource>(ex);
            }
            catch (Exception ex)
            {
                var msg = string.Format(Resources.UpdateRequestError, ex.Message);
                _logger.LogError(ex, msg);
                return new ResultResource<RequestResource>(msg, ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves an updated request and adds a `Request`-type history row in one transaction. The
        /// history action defaults to the request's state, so an approval recorded here carries the
        /// new state name. Rollback works the same way as in `AddRequestTransactionAsync`.
        /// </summary>
        private async Task<Common.Domain.Model.Request> UpdateRequestTransaction(Common.Domain.Model.Request request,
                                                                                 string? historyAction = null)
        {
            await using var transaction = await _unitOfWork.BeginTransactionAsync();
            try
            {
                var updatedRequest = await UpdateRequestAsync(request);
                await AddRequestHistoryAsync(request, historyAction ?? request.State, ActionType.Request);

                await transaction.CommitAsync();

                return updatedRequest;
            }
            catch (Exception)
            {
                try
                {
                    await transaction.RollbackAsync();
                }
                catch (Exception inner)
                {
                    _logger.LogError(inner, "UpdateRequestTransaction transaction rollback error.");
                }

                throw;
            }
        }

        /// <summary>
        /// Marks the entity as updated, saves it, and reloads it so the returned object holds the
        /// values as stored.
        /// </summary>
        private async Task<Common.Domain.Model.Request> UpdateRequestAsync(Common.Domain.Model.Request request)
        {
            var updatedRequest = _requestRepository.Update(request);
            await _unitOfWork.CompleteAsync();
            await _requestRepository.ReloadAsync(updatedRequest);

            return updatedRequest;
        }

        /// <summary>
        /// Deletes a request in one of two ways. With `Purge` set, the row is removed outright and
        /// no history is written. Otherwise the request is only flagged `Deleted`, and the change
        /// and a "Deleted" history row go through the update transaction. The request is loaded
        /// first in both cases, so an unknown Id becomes a not-found result.
        /// </summary>
        public async Task<DeleteResultResource> DeleteRequestAsync(int requestId, DeleteResource deleteResource)
        {
            try
            {
                EnsureArg.IsGt(requestId, 0, nameof(requestId));
                EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));

                var request = (await _requestRepository.GetRequestAsync(requestId)).Resource;

                // The Id is set before branching, so a success result always carries it with
                // exactly one of `Purged` or `Deleted` set.
                var result = new DeleteResultResource
                {
                    Id = requestId
                };

                if (deleteResource.Purge)
                {
                    await RemoveRequestAsync(request);
                    result.Purged = true;
                }
                else
                {
                    request.Deleted = true;
                    request.Updated = DateTime.UtcNow;

                    // Passes "Deleted" as the history action, overriding the default of using the
                    // request's state name.
                    await UpdateRequestTransaction(request, "Deleted");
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
                var msg = string.Format(Resources.DeleteRequestError, ex.Message);
                _logger.LogError(ex, msg);
                return new DeleteResultResource(msg, ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the request row with a single save and no explicit transaction; no history row
        /// is written for a purge.
        /// </summary>
        private async Task RemoveRequestAsync(Common.Domain.Model.Request request)
        {
            _requestRepository.Remove(request);
            await _unitOfWork.CompleteAsync();
        }

        /// <summary>
        /// Places the currency symbol and the reject-reason flag from the cached config into the
        /// AutoMapper context items. Mapping code reads them from there during the same `Map` call.
        /// </summary>
        private void MapConfig(System.Collections.Generic.IDictionary<string, object?> items)
        {
            items[nameof(ConfigSettings.CurrencySymbol)] = _configCache.ConfigSettings.CurrencySymbol;
            // The key "CanSetRejectReason" differs from the setting name `EnableRejectReason`, so
            // anything reading this item must use this literal key.
            items["CanSetRejectReason"] = _configCache.ConfigSettings.EnableRejectReason;
        }
    }
}
