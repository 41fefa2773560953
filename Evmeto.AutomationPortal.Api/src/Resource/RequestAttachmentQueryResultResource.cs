/*
 * Wraps RequestAttachmentInfoResource items in BaseResponse, with constructors for an empty
 * success result and for failures from a message, a message list, an HttpException or a
 * TokenExpiredException.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestAttachmentQueryResultResource : BaseResponse
    {
        public IReadOnlyList<RequestAttachmentInfoResource> Items { get; set; } = new List<RequestAttachmentInfoResource>();

        public RequestAttachmentQueryResultResource() : base() { }

        public RequestAttachmentQueryResultResource(string errorMessage, string stackTrace) : base(errorMessage, stackTrace) { }

        public RequestAttachmentQueryResultResource(IEnumerable<string> errorMessages, string stackTrace) : base(errorMessages, stackTrace) { }

        /// <summary>
        /// Takes the single Message of the exception, whereas the TokenExpiredException overload
        /// below passes its ErrorMessages collection.
        /// </summary>
        public RequestAttachmentQueryResultResource(HttpException exception) : base(exception.Message, exception.StackTrace, exception.HttpErrorCode) { }

        public RequestAttachmentQueryResultResource(TokenExpiredException exception) : base(exception.ErrorMessages, exception.StackTrace, exception.HttpErrorCode) => TokenExpired = true;
    }
}
