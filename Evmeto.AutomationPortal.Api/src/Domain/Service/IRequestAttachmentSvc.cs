/*
 * Downloads or deletes one request attachment by its id, and lists the attachments of a request
 * given the requestId and a query resource.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IRequestAttachmentSvc
{
    Task<ResultResource<RequestAttachmentResource>> DownloadRequestAttachmentAsync(int requestAttachmentId);

    Task<RequestAttachmentQueryResultResource>
        GetRequestAttachmentsAsync(int requestId, RequestAttachmentQueryResource queryResource);

    Task<DeleteResultResource> DeleteRequestAttachmentsAsync(int requestAttachmentId);
}
