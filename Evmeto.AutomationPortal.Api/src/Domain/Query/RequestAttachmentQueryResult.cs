/*
 * Unpaginated result that holds request attachments in its inherited Items list.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

public class RequestAttachmentQueryResult : NonPaginatedQueryResult<RequestAttachment>
{
}
