/*
 * Serves request attachments to callers: downloading one attachment, listing a request's
 * attachments with a mapped query, and deleting one attachment. Each public method passes a
 * private worker to the base class Invoke together with its own error message resource. Every
 * worker first checks that its id is positive. Then, unless the permission service reports an
 * administrator, it loads the parent request through GetRequestForAuthorizationCheckAsync and
 * throws ResourceForbiddenException when IsRequestAuthorizedAsync denies access. Results are
 * converted to API resources with AutoMapper; only deletion writes, staging the removal and
 * committing it through the unit of work.
 */
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.Request;

public class RequestAttachmentSvc : SvcBase<RequestAttachmentSvc>, IRequestAttachmentSvc
{
    private readonly IPermissionSvc _permissionSvc;
    private readonly IRequestRepository _requestRepository;
    private readonly IRequestAttachmentRepository _requestAttachmentRepository;
    private readonly IMapper _mapper;
    private readonly IUnitOfWork _unitOfWork;

    public RequestAttachmentSvc(IPermissionSvc permissionSvc,
        IRequestRepository requestRepository,
        IRequestAttachmentRepository requestAttachmentRepository,
        IMapper mapper,
        IUnitOfWork unitOfWork,
        ILogger<RequestAttachmentSvc> logger) 
        : base(logger)
    {
        EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
        EnsureArg.IsNotNull(requestRepository, nameof(requestRepository));
        EnsureArg.IsNotNull(requestAttachmentRepository, nameof(requestAttachmentRepository));
        EnsureArg.IsNotNull(mapper, nameof(mapper));
        EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
        EnsureArg.IsNotNull(logger, nameof(logger));

        _permissionSvc = permissionSvc;
        _requestRepository = requestRepository;
        _requestAttachmentRepository = requestAttachmentRepository;
        _mapper = mapper;
        _unitOfWork = unitOfWork;
    }

    public async Task<ResultResource<RequestAttachmentResource>> DownloadRequestAttachmentAsync(int requestAttachmentId)
    {
        return await Invoke(async () =>
        {
            var result = await DownloadAsync(requestAttachmentId);
            return result;
        }, Resources.DownloadRequestAttachmentError);
    }

    /// <summary>
    /// Ids must be positive, so an id of 0 fails the guard before any lookup. Administrators go
    /// straight to the download, so for them the attachment record is never loaded just to find its
    /// request.
    /// </summary>
    private async Task<ResultResource<RequestAttachmentResource>> DownloadAsync(int requestAttachmentId)
    {
        EnsureArg.IsGt(requestAttachmentId, 0, nameof(requestAttachmentId));

        if (_permissionSvc.IsAdministrator() == false)
        {
            // The attachment's metadata is read only to learn its RequestId, because authorization
            // is decided for the parent request, not for the attachment.
            var attachmentInfo = (await _requestAttachmentRepository.GetRequestAttachmentAsync(requestAttachmentId)).Resource;

            var request = (await _requestRepository.GetRequestForAuthorizationCheckAsync(attachmentInfo.RequestId)).Resource;

            var authorized = await _permissionSvc.IsRequestAuthorizedAsync(request);

            if (authorized == false)
            {
                // nameof(Request) yields the text "Request", so an attachment on request 42
                // formats Resources.ResourceForbidden with "Request" and 42.
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Request), attachmentInfo.RequestId));
            }
        }

        var result = await _requestAttachmentRepository.DownloadRequestAttachmentAsync(requestAttachmentId);

        return _mapper.Map<Domain.Repository.Result<Common.Domain.Model.RequestAttachment>, ResultResource<RequestAttachmentResource>>(result);
    }

    public async Task<RequestAttachmentQueryResultResource> GetRequestAttachmentsAsync (int requestId, RequestAttachmentQueryResource queryResource)
    {
        return await Invoke(async () =>
        {
            var result = await GetAsync(requestId, queryResource);
            return result;
        }, Resources.RequestAttachmentsError);
    }
        
    private async Task<RequestAttachmentQueryResultResource> GetAsync(int requestId, RequestAttachmentQueryResource queryResource)
    {
        EnsureArg.IsGt(requestId, 0, nameof(requestId));
        EnsureArg.IsNotNull(queryResource, nameof(queryResource));

        // Check the request exists (exception if not found)
        await _requestRepository.GetRequestAsync(requestId);

        if (_permissionSvc.IsAdministrator() == false)
        {
            var request = (await _requestRepository.GetRequestForAuthorizationCheckAsync(requestId)).Resource;

            var authorized = await _permissionSvc.IsRequestAuthorizedAsync(request);

            if (authorized == false)
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Request), requestId));
            }
        }

        // The API query resource is translated to the repository's RequestAttachmentQuery; the
        // repository then limits the results to attachments of requestId.
        var query = _mapper.Map<RequestAttachmentQueryResource, RequestAttachmentQuery>(queryResource);
        var queryResult = await _requestAttachmentRepository.GetRequestAttachmentsAsync(requestId, query);
           
        return _mapper.Map<RequestAttachmentQueryResult, RequestAttachmentQueryResultResource>(queryResult);
    }

    public async Task<DeleteResultResource> DeleteRequestAttachmentsAsync (int requestAttachmentId)
    {
        return await Invoke(async () =>
        {
            var result = await DeleteAsync(requestAttachmentId);
            return result;
        }, Resources.DeleteRequestAttachmentError);
    }
        
    private async Task<DeleteResultResource> DeleteAsync(int requestAttachmentId)
    {
        EnsureArg.IsGt(requestAttachmentId, 0, nameof(requestAttachmentId));
        // Unlike download, the attachment is loaded for every caller, administrators included,
        // because RemoveRequestAttachmentAsync needs the entity itself.
        var attachment = (await _requestAttachmentRepository.GetRequestAttachmentAsync(requestAttachmentId)).Resource;

        if (_permissionSvc.IsAdministrator() == false)
        {
            var request = (await _requestRepository.GetRequestForAuthorizationCheckAsync(attachment.RequestId)).Resource;

            var authorized = await _permissionSvc.IsRequestAuthorizedAsync(request);

            if (authorized == false)
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Request), attachment.RequestId));
            }
        }

        await RemoveRequestAttachmentAsync(attachment);

        // Deleted and Purged are both reported true once the commit below has been awaited without
        // error.
        return new DeleteResultResource
        {
            Id = requestAttachmentId,
            Deleted = true,
            Purged = true
        };
    }

    /// <summary>
    /// The repository call only stages the removal; awaiting CompleteAsync on the unit of work
    /// afterwards is what persists it, so the two calls must stay in this order.
    /// </summary>
    private async Task RemoveRequestAttachmentAsync (Common.Domain.Model.RequestAttachment requestAttachment)
    {
        _requestAttachmentRepository.RemoveRequestAttachment(requestAttachment);
        await _unitOfWork.CompleteAsync();
    }
}
