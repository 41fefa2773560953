/*
 * Checks an attachment's content type only against the RequestAttachment.ContentType length rule
 * applied by the base validator.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Request;

public class RequestAttachmentValidator : ValidatorBase
{
    public string ValidateContentType (string contentType)
    {
        return ValidateStringFieldMaxLength<RequestAttachment>(nameof(RequestAttachment.ContentType), contentType);
    }
}
