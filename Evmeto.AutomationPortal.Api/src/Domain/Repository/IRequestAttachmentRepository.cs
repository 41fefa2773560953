/*
 * Declares attachment storage for requests: add, get, download and remove by attachment, and a
 * query listing the attachments under one request id.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IRequestAttachmentRepository
{
    Task<Result<RequestAttachment>> AddRequestAttachmentAsync(RequestAttachment requestAttachment);
    /// <summary>
    /// Download and Get take the same attachment id and return the same Result type but are
    /// separate calls.
    /// </summary>
    Task<Result<RequestAttachment>> DownloadRequestAttachmentAsync(int requestAttachmentId);
    Task<Result<RequestAttachment>> GetRequestAttachmentAsync(int requestAttachmentId);
    Task<RequestAttachmentQueryResult> GetRequestAttachmentsAsync(int requestId, RequestAttachmentQuery query);
    /// <summary>
    /// Remove is synchronous and returns nothing.
    /// </summary>
    void RemoveRequestAttachment(RequestAttachment requestAttachment);
}
